/*
 * SQLite row for the "Settings" table, holding the user name, a GUID, feature flags, and language
 * and locale. Each setter stores its value and raises PropertyChanged under a hard-coded name,
 * whether or not the value changed. The class only carries values; nothing here validates them or
 * acts on the flags.
 */
using System.ComponentModel;
using SQLite;
// ReSharper disable InconsistentNaming ... names given by SQLite.net

namespace eaSie.Models
{
    [Table("Settings")]
    public class SettingsDB : INotifyPropertyChanged
    {
        #region privProportes

        /// <summary>
        /// Each field backs one property; _user backs Username, so the field and column names
        /// differ.
        /// </summary>
        private int _id;
        private string _user;
        private string _password;
        private string _guid;
        private bool _loggedIn;
        private bool _notificationEnabled;
        private bool _pushNotificationEnabled;
        private bool _speechEnabled;
        private bool _speechRecognitionEnabled;
        private bool _nfcEnabled;
        private bool _localCacheEnabled;
        private bool _sendFeedbackEnabled;

        private string _language;
        private string _locale;
        #endregion
        #region properties

        /// <summary>
        /// SQLite assigns this key on insert.
        /// </summary>
        [PrimaryKey]
        [AutoIncrement]
        public int Id
        {
            get => _id;
            set
            {
                _id = value;
                OnPropertyChanged("Id");
            }
        }

        /// <summary>
        /// SQLite's NotNull attribute, which makes the Username column NOT NULL.
        /// </summary>
        [NotNull]
        public string Username
        {
            get => _user;
            set
            {
                _user = value;
                OnPropertyChanged("Username");
            }
        }

        // the password is kept in the device's secure storage, not in the database
        [Ignore]
        public string Password
        {
            get => _password;
            set
            {
                _password = value;
                OnPropertyChanged("Password");
            }
        }

        /// <summary>
        /// Kept as text, and no format is checked here.
        /// </summary>
        public string Guid
        {
            get => _guid;
            set
            {
                _guid = value;
                OnPropertyChanged("Guid");
            }
        }
        /// <summary>
        /// Plain stored flag; nothing in this class sets it.
        /// </summary>
        public bool LoggedIn
        {
            get => _loggedIn;
            set
            {
                _loggedIn = value;
                OnPropertyChanged("LoggedIn");
            }
        }

        public bool NotificationEnabled
        {
            get => _notificationEnabled;
            set
            {
                _notificationEnabled = value;
                OnPropertyChanged("NotificationEnabled");
            }
        }

        public bool PushNotificationEnabled
        {
            get => _pushNotificationEnabled;
            set
            {
                _pushNotificationEnabled = value;
                OnPropertyChanged("PushNotificationEnabled");
            }
        }

        public bool SpeechEnabled
        {
            get => _speechEnabled;
            set
            {
                _speechEnabled = value;
                OnPropertyChanged("SpeechEnabled");
            }
        }

        public bool SpeechRecognitionEnabled
        {
            get => _speechRecognitionEnabled;
            set
            {
                _speechRecognitionEnabled = value;
                OnPropertyChanged("SpeechRecognitionEnabled");
            }
        }

        public bool NfcEnabled
        {
            get => _nfcEnabled;
            set
            {
                _nfcEnabled = value;
                OnPropertyChanged("NfcEnabled");
            }
        }

        public bool LocalCacheEnabled
        {
            get => _localCacheEnabled;
            set
            {
                _localCacheEnabled = value;
                OnPropertyChanged("LocalCacheEnabled");
            }
        }

        public bool SendFeedbackEnabled
        {
            get => _sendFeedbackEnabled;
            set
            {
                _sendFeedbackEnabled = value;
                OnPropertyChanged("SendFeedbackEnabled");
            }
        }

        /// <summary>
        /// Free-form text, not checked against any culture here.
        /// </summary>
        public string Language
        {
            get => _language;
            set
            {
                _language = value;
                OnPropertyChanged("Language");
            }
        }

        /// <summary>
        /// Stored alongside Language as its own column.
        /// </summary>
        public string Locale
        {
            get => _locale;
            set
            {
                _locale = value;
                OnPropertyChanged("Locale");
            }
        }

        #endregion
        /// <summary>
        /// Raised by every setter, including when the new value equals the old one.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // Property names are string literals, so renaming a property means updating its
            // string.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
