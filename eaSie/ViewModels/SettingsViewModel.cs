/*
 * Mirrors the user's settings as bindable flags for the settings page and writes them back. The
 * constructor records capability checks from the dependency service, starts an unawaited
 * background load of the stored settings, and builds the language list from a fixed table.
 * SettingsChanged copies every flag back, raises the NFC and analysis names that the menu view
 * model listens for, and saves. Other methods switch the language, delete stored messages and
 * start or stop NFC listening.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using eaSie.Interfaces;
using eaSie.Resources;
using eaSieAppPlatforms.Interfaces;
using eaSieAppPlatforms.Services;
using Xamarin.Forms;
using IConnectionService = eaSieAppPlatforms.Interfaces.IConnectionService;

namespace eaSie.ViewModels
{
    public class SettingsViewModel : BasicUserViewModel, INotifyPropertyChanged
    {
        private readonly IUserSettings eaSieUser;
        private readonly INfcService nfcService;
        private readonly IAppStateService stateService;
        private readonly IMessagesRepository messagesRepo;

        /// <summary>
        /// Delete invokes this without a null check, so it must be set before Delete is called with
        /// notification requested.
        /// </summary>
        public Action DeleteCompleted { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool NotificationEnabled { get; set; }
        public bool PushNotificationEnabled { get; set; }
        public bool SpeechEnabled { get; set; }
        public bool SpeechRecognitionEnabled { get; set; }
        public bool NfcEnabled { get; set; }
        public bool LocalCacheEnabled { get; set; }

        public bool IsTextToSpeechSupported { get; set; }
        public bool SendFeedbackEnabled { get; set; }

        public bool IsPushNotificationSupported { get; set; }
        public bool IsSpeechRecognitionSupported { get; set; }

        public bool AnalysisViewEnabled { get; set; }

        public bool IsNfcAvailable
        {
            get { return nfcService != null && nfcService.IsNfcAvailable; }
        }

        /// <summary>
        /// Stays true from construction until LoadUserSettingsAsync has finished copying the
        /// values.
        /// </summary>
        public bool OnAppearing { get; private set; }

        public IList<string> LanguagesList { get; private set; }

        public string SelectedLanguage { get; set; }

        /// <summary>
        /// Maps display keys to language codes. The keys feed LanguagesList, and the user settings
        /// store the codes.
        /// </summary>
        public Dictionary<string, string> LanguageCodes { get; } = new Dictionary<string, string>
        {
            { SettingsConverter.LangKeyEnglish, SettingsConverter.LangValEnglish },
            { SettingsConverter.LangKeyGerman, SettingsConverter.LangValGerman }
        };

        public SettingsViewModel(IUserSettings userSet, IAppStateService stateService, INfcService nfcService, IMessagesRepository messagesRepository)
            : base(userSet)
        {
            eaSieUser = userSet;
            this.stateService = stateService;
            this.nfcService = nfcService;
            messagesRepo = messagesRepository;
            var ttsSrv = DependencyService.Resolve<ISpeechSynthesis>();
            var speechRecognitionSrv = DependencyService.Resolve<ISpeechRecognition>();
            var permissionsSrv = DependencyService.Resolve<IPermissions>();
            IsTextToSpeechSupported = ttsSrv != null;
            IsSpeechRecognitionSupported = speechRecognitionSrv != null;
            // The permission is queried on the main thread, so this flag is filled in after
            // construction and announced with its own notification.
            Device.BeginInvokeOnMainThread(() =>
            {
                IsPushNotificationSupported = permissionsSrv != null && permissionsSrv.GetNotificationPermission();
                OnPropertyChanged(nameof(IsPushNotificationSupported));
            });

            OnAppearing = true;
            Title = AppResources.Settings;
            // Not awaited: the constructor returns before the values are copied, and they reach
            // bound views through the notifications raised inside the load.
            LoadUserSettingsAsync();

            LanguagesList = LanguageCodes.Keys.ToList();
            OnPropertyChanged(nameof(LanguagesList));
        }

        public async Task LoadUserSettingsAsync()
        {
            await Task.Run(() =>
            {
                var user = eaSieUser;
                // A reverse lookup from the stored code to its display key. An unknown code yields
                // the default pair, whose Key is null, so the language falls back to English.
                SelectedLanguage = LanguageCodes.FirstOrDefault(x => x.Value == user.Language).Key;
                if (string.IsNullOrEmpty(SelectedLanguage))
                {
                    SelectedLanguage = SettingsConverter.LangKeyEnglish;
                }

                NotificationEnabled = user.NotificationEnabled;
                PushNotificationEnabled = user.PushNotificationEnabled;

                SpeechEnabled = user.SpeechEnabled;
                SpeechRecognitionEnabled = user.SpeechRecognitionEnabled;
                LocalCacheEnabled = user.LocalCacheEnabled;
                SendFeedbackEnabled = user.SendFeedbackEnabled;
                NfcEnabled = user.NfcEnabled;
                AnalysisViewEnabled = user.AnalysisViewEnabled;

                // These notifications are raised on the thread-pool task that runs the load.
                OnPropertyChanged(nameof(SelectedLanguage));
                OnPropertyChanged(nameof(NotificationEnabled));
                OnPropertyChanged(nameof(PushNotificationEnabled));
                OnPropertyChanged(nameof(SpeechEnabled));
                OnPropertyChanged(nameof(SpeechRecognitionEnabled));
                OnPropertyChanged(nameof(LocalCacheEnabled));
                OnPropertyChanged(nameof(SendFeedbackEnabled));
                OnPropertyChanged(nameof(NfcEnabled));
                OnPropertyChanged(nameof(AnalysisViewEnabled));
            });

            OnAppearing = false;
        }

        public void Delete(bool sendCompletedNotification)
        {
            // Downloads are always deleted. Messages are deleted only when the state service
            // reports a count above zero; with zero messages, neither the label update nor the
            // callback happens.
            messagesRepo.DeleteDownloads();
            if (LoadDatabaseSize > 0)
            {
                messagesRepo.DeleteAllMessages();

                OnPropertyChanged(nameof(DatabaseSizeLabel));

                if (sendCompletedNotification)
                {
                    DeleteCompleted();
                }
            }
        }

        public void SettingsChanged()
        {
            var user = eaSieUser;
            if (user == null) return;
            user.NotificationEnabled = NotificationEnabled;
            user.PushNotificationEnabled = PushNotificationEnabled;
            user.SpeechEnabled = SpeechEnabled;
            user.SpeechRecognitionEnabled = SpeechRecognitionEnabled;
            user.LocalCacheEnabled = LocalCacheEnabled;
            user.SendFeedbackEnabled = SendFeedbackEnabled;
            user.NfcEnabled = NfcEnabled;
            user.AnalysisViewEnabled = AnalysisViewEnabled;
            user.SendNotificationChanged();
            // MenuPageViewModel listens on this object's PropertyChanged and reacts to exactly
            // these two names.
            OnPropertyChanged(UserSettings.NfcEnabledString);
            OnPropertyChanged(UserSettings.AnalysisViewEnabledString);
            // isLogout is false, so stored messages are kept. The returned task is not awaited.
            stateService.SaveUser(user, false);
        }

        public void UpdateLanguage()
        {
            if (string.IsNullOrEmpty(SelectedLanguage)) return;

            // Throws if SelectedLanguage is not one of the table keys.
            var language = LanguageCodes[SelectedLanguage];
            AppResources.Culture = new CultureInfo(language);
            var user = eaSieUser;
            user.Language = LanguageCodes[SelectedLanguage];
            user.Locale = SettingsConverter.ConvertToLocale(language);
            stateService.SaveUser(user, false);
        }

        public void UpdateNotificationSetting()
        {
            var conn = DependencyService.Resolve<IConnectionService>();
            conn?.UpdateNotificationPreference();
        }

        /// <summary>
        /// Each read queries the repository count. Invariant culture formats the number the same in
        /// every language.
        /// </summary>
        public string DatabaseSizeLabel => LoadDatabaseSize.ToString(CultureInfo.InvariantCulture);

        public int LoadDatabaseSize => stateService.MessageCount;

        public void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Reads the service's enabled state, not this view model's NfcEnabled flag. The service
        /// must be non-null.
        /// </summary>
        public void UpdateNfcSetting()
        {
            if (nfcService.IsNfcEnabled)
            {
                nfcService.StartServiceListeners();
            }
            else
            {
                nfcService.StopServiceListeners();
            }
        }
    }
}
