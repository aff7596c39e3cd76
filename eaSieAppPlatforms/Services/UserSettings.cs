/*
 * Keeps one user's settings in the keyed store inherited from SettingsBase, and each property uses
 * its own name as its key. A setter goes through SetValue, which stores the value and then raises
 * PropertyChanged under that same name. A getter reads the stored value through its text form, so
 * a value kept as a string and one kept in its native type read the same. SendNotificationChanged
 * raises the event once for each name in PropertyNames. The event's handlers are left out of
 * serialization, and the stored values are restored by the base class's serialization constructor.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using eaSieAppPlatforms.Interfaces;

namespace eaSieAppPlatforms.Services
{
    /// <summary>
    /// Settings of a user, each value stored under the name of its property; a change is notified under that name.
    /// </summary>
    [Serializable]
    public class UserSettings : SettingsBase, IUserSettings, INotifyPropertyChanged
    {
        /// <summary>
        /// Each of these equals the key its property is stored under, because every property uses
        /// nameof itself as its key. Renaming a property therefore changes its key, and values
        /// stored under the old name are no longer read.
        /// </summary>
        public static readonly string UsernameString = nameof(Name);
        public static readonly string PasswordString = nameof(Password);
        public static readonly string UserGuidString = nameof(ClientGuid);
        public static readonly string NfcEnabledString = nameof(NfcEnabled);
        public static readonly string AnalysisViewEnabledString = nameof(AnalysisViewEnabled);

        /// <summary>
        /// These are the names that SendNotificationChanged announces, one for each IUserSettings
        /// property. A property added without an entry here is left out of that announcement.
        /// </summary>
        private static readonly string[] PropertyNames =
        {
            nameof(Name), nameof(Password), nameof(ClientGuid), nameof(Language), nameof(Locale), nameof(LoggedIn),
            nameof(AutoLogInEnabled), nameof(NotificationEnabled), nameof(PushNotificationEnabled), nameof(SpeechEnabled),
            nameof(SpeechRecognitionEnabled), nameof(NfcEnabled), nameof(LocalCacheEnabled), nameof(SendFeedbackEnabled),
            nameof(AnalysisViewEnabled)
        };

        /// <summary>
        /// The handlers are kept out of serialization, so a deserialized instance starts with no
        /// subscribers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public UserSettings()
        {
        }

        /// <summary>
        /// Each assignment goes through a setter and so would raise PropertyChanged, but no handler
        /// can be attached before the constructor returns, so nothing is raised here.
        /// </summary>
        public UserSettings(string clientId, string name, string password, string language, string locale)
        {
            ClientGuid = clientId;
            Name = name;
            Password = password;
            Language = language;
            Locale = locale;
        }

        /// <summary>
        /// Called when deserializing. Restoring the stored values is left entirely to the base
        /// class.
        /// </summary>
        protected UserSettings(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public string Name { get => ReadString(nameof(Name)); set => SetValue(nameof(Name), value); }

        public string Password { get => ReadString(nameof(Password)); set => SetValue(nameof(Password), value); }

        public string ClientGuid { get => ReadString(nameof(ClientGuid)); set => SetValue(nameof(ClientGuid), value); }

        public string Language { get => ReadString(nameof(Language)); set => SetValue(nameof(Language), value); }

        public string Locale { get => ReadString(nameof(Locale)); set => SetValue(nameof(Locale), value); }

        /// <summary>
        /// This reads false unless the stored value's text parses as a boolean true. For example, a
        /// stored true or "True" gives true, while null, "yes" or "1" give false.
        /// </summary>
        public bool LoggedIn { get => ReadBool(nameof(LoggedIn)); set => SetValue(nameof(LoggedIn), value); }

        public bool AutoLogInEnabled { get => ReadBool(nameof(AutoLogInEnabled)); set => SetValue(nameof(AutoLogInEnabled), value); }

        public bool NotificationEnabled { get => ReadBool(nameof(NotificationEnabled)); set => SetValue(nameof(NotificationEnabled), value); }

        public bool PushNotificationEnabled { get => ReadBool(nameof(PushNotificationEnabled)); set => SetValue(nameof(PushNotificationEnabled), value); }

        public bool SpeechEnabled { get => ReadBool(nameof(SpeechEnabled)); set => SetValue(nameof(SpeechEnabled), value); }

        public bool SpeechRecognitionEnabled { get => ReadBool(nameof(SpeechRecognitionEnabled)); set => SetValue(nameof(SpeechRecognitionEnabled), value); }

        public bool NfcEnabled { get => ReadBool(nameof(NfcEnabled)); set => SetValue(nameof(NfcEnabled), value); }

        public bool LocalCacheEnabled { get => ReadBool(nameof(LocalCacheEnabled)); set => SetValue(nameof(LocalCacheEnabled), value); }

        public bool SendFeedbackEnabled { get => ReadBool(nameof(SendFeedbackEnabled)); set => SetValue(nameof(SendFeedbackEnabled), value); }

        public bool AnalysisViewEnabled { get => ReadBool(nameof(AnalysisViewEnabled)); set => SetValue(nameof(AnalysisViewEnabled), value); }

        /// <summary>
        /// Notifies each of the settings as changed.
        /// </summary>
        public void SendNotificationChanged()
        {
            // Raises one event per listed name, in the array's order, whether or not any value
            // actually changed.
            foreach (var propertyName in PropertyNames)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        // values read back from a store may come as text
        private string ReadString(string key) => this[key]?.ToString();

        /// <summary>
        /// TryParse fails on null and on any text other than true or false, and the &amp;&amp; then
        /// yields false. A value that parses as false also yields false.
        /// </summary>
        private bool ReadBool(string key) => bool.TryParse(this[key]?.ToString(), out bool value) && value;

        private void SetValue(string key, object value)
        {
            // The value is stored first and then announced, so a handler that reads the property
            // sees the new value. The event fires even when the value written equals the old one.
            this[key] = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(key));
        }
    }
}
