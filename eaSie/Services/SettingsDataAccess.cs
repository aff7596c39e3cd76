using eaSie.Models;
using eaSie.Models.SettingModels;
using eaSieAppPlatforms.Interfaces;
using eaSieAppPlatforms.Services;
using SQLite;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace eaSie.Services
{
    /// <summary>
    /// Description of the data access class for the settings.
    /// This class implements the <see cref="ISettingsRepository"/> interface.
    /// </summary>
    /// <seealso cref="T:eaSieAppPlatforms.Interfaces.ISettingsRepository" />
    public class SettingsDataAccess : ISettingsRepository
    {
        /// <summary>
        /// The database access object.
        /// </summary>
        private SQLiteConnection _database;

        /// <summary>
        /// The lazy reference to the DB connection interface implementation.
        /// </summary>
        private readonly Lazy<IDatabaseConnection> dbConnection;

        /// <summary>
        /// Gets the settings.
        /// </summary>
        /// <value>The settings.</value>
        public ObservableCollection<SettingsDB> Settings { get; private set; }

        /// <summary>
        ///     The object lock for changing object local DB.
        /// </summary>
        private static readonly object CollisionLock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsDataAccess" /> class.
        /// </summary>
        /// <param name="connection">The connection interface</param>
        public SettingsDataAccess(IDatabaseConnection connection)
        {
            // The connection is taken only on the first InitDbAccess call.
            this.dbConnection = new Lazy<IDatabaseConnection>(() => connection);
        }

        /// <summary>
        /// Add or update an existing user settings instance in the database.
        /// </summary>
        /// <param name="userSettings">The user settings.</param>
        public void AddOrUpdateUserSettings(IUserSettings userSettings)
        {
            // A null argument is ignored without error.
            if (userSettings == null)
            {
                return;
            }

            InitDbAccess();
            // An existing row keeps its Id, so SaveSettingsInDb updates it instead of inserting.
            var dbUserSettings = UserSetting(userSettings.Name);
            if (dbUserSettings == null)
            {
                AddNewUserSettings(userSettings);
                return;
            }

            // Unlike AddNewUserSettings, the language is written as given, without being checked
            // against English or German.
            dbUserSettings.Username = userSettings.Name;
            dbUserSettings.Password = userSettings.Password;
            dbUserSettings.Guid = userSettings.ClientGuid;
            dbUserSettings.LoggedIn = userSettings.LoggedIn;
            dbUserSettings.NotificationEnabled = userSettings.NotificationEnabled;
            dbUserSettings.PushNotificationEnabled = userSettings.PushNotificationEnabled;
            dbUserSettings.SpeechEnabled = userSettings.SpeechEnabled;
            dbUserSettings.SpeechRecognitionEnabled = userSettings.SpeechRecognitionEnabled;
            dbUserSettings.NfcEnabled = userSettings.NfcEnabled;
            dbUserSettings.LocalCacheEnabled = userSettings.LocalCacheEnabled;
            dbUserSettings.SendFeedbackEnabled = userSettings.SendFeedbackEnabled;
            dbUserSettings.Language = userSettings.Language;
            dbUserSettings.Locale = userSettings.Locale;

            this.SaveSettingsInDb(dbUserSettings);
        }

        /// <summary>
        /// Read the user settings for a specified username.
        /// </summary>
        /// <param name="name">The name of the user that is required to read the settings.</param>
        /// <param name="userFac">The user factory</param>
        /// <returns>user settings instance.</returns>
        public IUserSettings ReadUserSettings(string name, IUserSettingsFactory userFac)
        {
            // With a null factory, null is returned even when a row exists.
            this.InitDbAccess();
            var dbUserSettings = this.UserSetting(name);
            if (dbUserSettings == null || userFac == null)
            {
                return null;
            }

            // The password comes from UserSettingsApp.StoredPassword, not from the stored row.
            var userSettings = userFac.CreateUserSettings(dbUserSettings.Username, UserSettingsApp.StoredPassword, dbUserSettings.Language, dbUserSettings.Locale);
            userSettings.ClientGuid = dbUserSettings.Guid;
            userSettings.LoggedIn = dbUserSettings.LoggedIn;
            userSettings.NotificationEnabled = dbUserSettings.NotificationEnabled;
            userSettings.PushNotificationEnabled = dbUserSettings.PushNotificationEnabled;
            userSettings.SpeechEnabled = dbUserSettings.SpeechEnabled;
            userSettings.SpeechRecognitionEnabled = dbUserSettings.SpeechRecognitionEnabled;
            userSettings.NfcEnabled = dbUserSettings.NfcEnabled;
            userSettings.LocalCacheEnabled = dbUserSettings.LocalCacheEnabled;
            userSettings.Locale = dbUserSettings.Locale;
            userSettings.SendFeedbackEnabled = dbUserSettings.SendFeedbackEnabled;

            return userSettings;
        }

        /// <summary>
        /// Returns the settings for the given user.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The settings instance or null if not available.</returns>
        public SettingsDB UserSetting(string name)
        {
            InitDbAccess();
            lock (CollisionLock)
            {
                // Only the first row with a matching name is returned. An empty Language is
                // replaced with English in the returned object only; it reaches the table on the
                // next save.
                var setting = _database.Table<SettingsDB>().FirstOrDefault(setts => setts.Username == name);

                if (setting != null && string.IsNullOrEmpty(setting.Language))
                {
                    setting.Language = SettingsConverter.LangValEnglish;
                }

                return setting;
            }
        }

        /// <summary>
        /// Adds a new user settings instance to the database.
        /// </summary>
        /// <param name="set">The user settings.</param>
        private void AddNewUserSettings(IUserSettings set)
        {
            var actualLang = set.Language;
            // Only the English and German values are kept; anything else, including empty, is
            // stored as English.
            if (string.IsNullOrEmpty(actualLang) || (actualLang != SettingsConverter.LangValEnglish && actualLang != SettingsConverter.LangValGerman))
            {
                actualLang = SettingsConverter.LangValEnglish;
            }

            var setting = new SettingsDB
            {
                Username = set.Name,
                Password = set.Password,
                Guid = set.ClientGuid,
                LoggedIn = set.LoggedIn,
                NotificationEnabled = set.NotificationEnabled,
                PushNotificationEnabled = set.PushNotificationEnabled,
                SpeechEnabled = set.SpeechEnabled,
                SpeechRecognitionEnabled = set.SpeechRecognitionEnabled,
                NfcEnabled = set.NfcEnabled,
                LocalCacheEnabled = set.LocalCacheEnabled,
                SendFeedbackEnabled = set.SendFeedbackEnabled,
                Language = actualLang,
                Locale = set.Locale,
            };

            // A new row has Id 0, so SaveSettingsInDb inserts it.
            this.Settings.Add(setting);
            this.SaveSettingsInDb(setting);
        }

        /// <summary>
        /// Saves the current user settings in the database.
        /// </summary>
        private void SaveSettingsInDb(SettingsDB stg)
        {
            lock (CollisionLock)
            {
                // Id 0 marks a row that was never inserted.
                if (stg.Id != 0)
                {
                    this._database.Update(stg);
                }
                else
                {
                    this._database.Insert(stg);
                }
            }
        }

        /// <summary>
        ///     Initialization of the database access if not already done.
        /// </summary>
        private void InitDbAccess()
        {
            // Runs once per instance; later calls reuse the same connection and collection.
            if (_database != null)
            {
                return;
            }

            _database = this.dbConnection.Value.DbConnection();
            // Creates the table if it does not exist yet.
            _database.CreateTable<SettingsDB>();
            // Snapshot of all rows at first access; afterwards it grows only through
            // AddNewUserSettings.
            Settings = new ObservableCollection<SettingsDB>(_database.Table<SettingsDB>());
        }
    }
}
