/*
 * Code-behind for a settings page. It resolves a SettingsViewModel and a logger from
 * DependencyService, uses the view model as the binding context, and attaches handlers to the
 * page's picker, switches and delete button. Every switch handler first calls vm.SettingsChanged.
 * All but the analysis switch then ask the user to confirm a switch-on through AskForPermission,
 * unless the view model reports OnAppearing. Declining a switch-on turns the switch back off,
 * while switching off never shows a dialog.
 */
using eaSie.Interfaces;
using eaSie.Resources;
using eaSie.ViewModels;
using Microsoft.Extensions.Logging;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace eaSie.Views
{
    [ExcludeFromCodeCoverage]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : ContentPage
    {
        private readonly SettingsViewModel vm;
        private readonly ILogger _logger;

        public SettingsPage()
        {
            InitializeComponent();
            ILoggerFactory loggerFactory = DependencyService.Resolve<ILoggerFactory>();
            _logger = loggerFactory.CreateLogger(nameof(SettingsPage));
            // vm is assigned here before the next line reads LocalCacheEnabled and before any
            // handler that uses it is attached.
            BindingContext = vm = DependencyService.Resolve<SettingsViewModel>();
            // Sets the starting visibility of the cache options; the local cache handler updates
            // it after each toggle.
            CacheOptions.IsVisible = vm.LocalCacheEnabled;
            // Raised by the view model after a delete; the alert's task is not awaited.
            vm.DeleteCompleted += () => DisplayAlert(AppResources.InfoHeader, AppResources.LocalCacheDeletedMessage, AppResources.OK);

            SetSettingsPageBehavior();
        }

        private void SetSettingsPageBehavior()
        {
            LanguagePicker.SelectedIndexChanged += OnLangugagePickerSelectionIndexChanged;
            EnableAnalysisView.Toggled += OnEnableAnalysisViewToggled;
            EnableSpeechToggle.Toggled += OnEnableSpeechToggleToggled;
            EnableLocalCacheToggle.Toggled += OnEnableLocalCacheToggleToggled;
            DeleteDatabaseButton.Clicked += OnDeleteDatabaseButtonClicked;
            EnableSpeechRecognitionToggle.Toggled += OnEnableSpeechRecognitionToggleToggled;
            EnableNfcToggle.Toggled += OnEnableNfcToggleToggled;
            SendFeedbackEnabledToggle.Toggled += OnSendFeedbackEnabledToggleToggled;
            EnablePushNotificationToggle.Toggled += OnEnablePushNotificationToggleToggled;
        }

        private void OnLangugagePickerSelectionIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // While the view model reports OnAppearing, selection changes are ignored; index
                // -1 means nothing is selected.
                if (!vm.OnAppearing && LanguagePicker.SelectedIndex != -1)
                {
                    vm.UpdateLanguage();
                }
            }
            catch (Exception ex) when (ex is ArgumentNullException || ex is CultureNotFoundException)
            {
                _logger?.LogError("Failed to process Language selection. Details: {0}", ex);
            }
        }

        private void OnEnableAnalysisViewToggled(object sender, EventArgs e)
        {
            vm.SettingsChanged();
        }

        private async void OnEnableSpeechToggleToggled(object sender, ToggledEventArgs e)
        {
            vm.SettingsChanged();
            if (!vm.OnAppearing) { await AskForPermission(EnableSpeechToggle, AppResources.EnableSpeechQuestion, e.Value); }
        }

        private async void OnEnableLocalCacheToggleToggled(object sender, ToggledEventArgs e)
        {
            vm.SettingsChanged();
            if (!vm.OnAppearing) { await AskForPermission(EnableLocalCacheToggle, AppResources.EnableLocalCacheQuestion, e.Value); }
            // Runs after the prompt finishes, so visibility follows LocalCacheEnabled as it stands
            // once the user has answered.
            CacheOptions.IsVisible = vm.LocalCacheEnabled;
        }

        private async void OnDeleteDatabaseButtonClicked(object sender, EventArgs e)
        {
            bool answer = await DisplayAlert(AppResources.InfoHeader, AppResources.DeleteMessagesQuestion, AppResources.Yes, AppResources.No);

            if (answer)
            {
                // Deletion happens only after the user confirms; the view model's DeleteCompleted
                // event then triggers the information alert.
                vm.Delete(true);
            }
        }

        private async void OnEnableSpeechRecognitionToggleToggled(object sender, ToggledEventArgs e)
        {
            vm.SettingsChanged();
            if (!vm.OnAppearing) { await AskForPermission(EnableSpeechRecognitionToggle, AppResources.EnableSpeechRecognitionQuestion, e.Value); }
        }

        private async void OnEnableNfcToggleToggled(object sender, ToggledEventArgs e)
        {
            vm.SettingsChanged();
            if (!vm.OnAppearing)
            {
                if (e.Value == true)
                {
                    // Without available NFC, the user is offered the device NFC settings instead
                    // of the permission question, and the switch is left as it is.
                    if (!vm.IsNfcAvailable)
                    {
                        if (await DisplayAlert(AppResources.InfoHeader, AppResources.OpenNFCSettingsQuestion, AppResources.OpenSettings, AppResources.No))
                        {
                            DependencyService.Get<IPermissions>().OpenDeviceSettings("nfc");
                        }
                    }
                    else
                    {
                        await AskForPermission(EnableNfcToggle, AppResources.EnableNfcQuestion, e.Value);
                    }
                }

                _logger.LogDebug("e.value = " + e.Value + " NfcToggle.IsToggled = " + EnableNfcToggle.IsToggled);
                // If the user declines, AskForPermission sets the switch to false, which raises
                // Toggled again with false. The outer call then sees true against false and skips
                // the update, while the inner call matches and runs UpdateNfcSetting once.
                if (e.Value == EnableNfcToggle.IsToggled)
                {
                    vm.UpdateNfcSetting();
                }
            }
        }

        private async void OnSendFeedbackEnabledToggleToggled(object sender, ToggledEventArgs e)
        {
            vm.SettingsChanged();
            if (!vm.OnAppearing) { await AskForPermission(SendFeedbackEnabledToggle, AppResources.EnableSendFeedbackQuestion, e.Value); }
        }

        private async void OnEnablePushNotificationToggleToggled(object sender, ToggledEventArgs e)
        {
            vm.SettingsChanged();
            if (!vm.OnAppearing) { await AskForPermission(EnablePushNotificationToggle, AppResources.EnablePushNotificationQuestion, e.Value); }
            // Runs whatever the user answered, and also while the view model reports OnAppearing.
            vm.UpdateNotificationSetting();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Refreshes the database size binding each time the page is shown.
            vm.OnPropertyChanged("DatabaseSizeLabel");

            // desactivate NFC for devices having no NFC
            if (!vm.IsNfcAvailable)
            {
                // The switch is only disabled here and is never re-enabled in this page.
                EnableNfcToggle.IsEnabled = false;
            }
        }

        /// <summary>
        /// Asks for confirmation only when toggleValue is true. A "No" answer turns uISwitch off
        /// and returns without calling SettingsChanged. A "Yes" answer, or a false toggleValue,
        /// falls through to SettingsChanged.
        /// </summary>
        private async System.Threading.Tasks.Task AskForPermission(Switch uISwitch, string displayMessage, bool toggleValue)
        {
            if (toggleValue)
            {
                if (!await DisplayAlert(AppResources.InfoHeader, displayMessage, AppResources.Yes, AppResources.No))
                {
                    // Setting IsToggled raises the switch's Toggled handler again with false, so
                    // that call skips the dialog.
                    uISwitch.IsToggled = false;
                    return;
                }
            }
            vm.SettingsChanged();
        }
    }
}
