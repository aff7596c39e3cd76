using System;
using System.IO;
using Microsoft.Extensions.Logging;
using eaSieAppPlatforms.Interfaces;
using eaSie.Models.SettingModels;
using eaSieAppPlatforms.Services;
using Xamarin.Forms;

namespace eaSie.Services
{
    /// <summary>
    /// Provides the current user settings with read and write functions.
    /// </summary>
    /// <seealso cref="IUserSettingsFactory" />
    public class UserSettingsFactory: IUserSettingsFactory
    {
        private readonly ILogger logger;

        /// <summary>
        /// Resolved on the first read of Value rather than at construction, and the same instance
        /// is reused for every later call.
        /// </summary>
        private readonly Lazy<ISettingsRepository> settingsStorage = new Lazy<ISettingsRepository>(() => DependencyService.Resolve<ISettingsRepository>());

        /// <summary>
        /// Initializes a new instance of the <see cref="UserSettingsFactory"/> class.
        /// </summary>
        /// <param name="log">The log instance for logging exceptions.</param>
        public UserSettingsFactory(ILogger log)
        {
            this.logger = log;
        }

        /// <summary>
        /// Creates a new user settings instance.
        /// </summary>
        /// <param name="id">The identification code for the setting file (username).</param>
        /// <param name="password">The login password.</param>
        /// <param name="language">The language.</param>
        /// <param name="locale">The locale.</param>
        /// <returns>user settings</returns>
        public IUserSettings CreateUserSettings(string id, string password, string language, string locale)
        {
            return new UserSettingsApp(id, password, language, locale);
        }

        /// <summary>
        /// Returns the current settings.
        /// If no user settings are available it returns the user read from disk.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="isAutoLogin">Flag for auto login</param>
        /// <returns>user settings object</returns>
        public IUserSettings ReadUserSettings(string id, bool  isAutoLogin)
        {
            try
            {
                // Only when the repository could not be resolved does this check fail; control
                // then falls through to the dependency-service fallback below.
                if (this.settingsStorage.Value != null)
                {
                    var userSettings = this.settingsStorage.Value.ReadUserSettings(id, this);
                    if (userSettings != null)
                    {
                        // The auto-login flag is applied only to settings that came from the
                        // repository. The UserSettingsApp.ReadSettings fallback is returned
                        // unchanged.
                        userSettings.AutoLogInEnabled = isAutoLogin;
                        return userSettings;
                    }

                    return UserSettingsApp.ReadSettings();
                }
            }
            catch (Exception e) when (e is IOException || e is NullReferenceException)
            {
                // The logger may be null, in which case the failure passes silently.
                this.logger?.LogError(e, "Failed to load current user settings");
            }
            
            // Reached when the repository is unavailable or a caught exception occurred.
            return DependencyService.Resolve<IUserSettings>();
        }
    }
}
