/*
 * Collects the user settings, connection settings and backend context needed to start a client
 * session. The constructor reads saved settings through the supplied factories and creates
 * defaults when nothing was read.
 */
using eaSie.Models.SettingModels;
using eaSieAppPlatforms.Interfaces;
using eaSieAppPlatforms.Services;
using System;

namespace eaSie.Services
{
    /// <summary>
    /// Bundles all necessary information for create an eaSieClient instance.
    /// Support app specific EaSie settings.
    /// Use DI and singleton for encapsulate this settings instance.
    /// </summary>
    public class EaSieSettings : IEaSieSettings
    {
        public EaSieSettings(string lastKnownUser, bool isAutoLogin, IUserSettingsFactory userSettingsFactory, IConnectionSettingsFactory connectionSettingsFactory, IBackendContext ctx)
        {
            UserSettingsFactory = userSettingsFactory;
            ConnectionSettingsFactory = connectionSettingsFactory;
            // When ReadUserSettings returns null, new settings are created with the default user
            // name, an empty second argument, and English as both language and locale.
            CurUserSettings = UserSettingsFactory.ReadUserSettings(lastKnownUser, isAutoLogin) ?? userSettingsFactory?.CreateUserSettings(UserSettingsApp.DefaultUserName, string.Empty, SettingsConverter.LangValEnglish, SettingsConverter.LangValLocaleEnglish);
            // Without stored connection settings, a new client id of the form UI_ plus a fresh
            // GUID is paired with the default server address and HTTPS port.
            CurConnectionSettings = ConnectionSettingsFactory.ReadConnectionSettings() ?? connectionSettingsFactory?.CreateConnectionSettings($"UI_{Guid.NewGuid()}", ConnectionSettings.DefaultServerAddress, ConnectionSettings.DefaultHttpsPort);
            CurBackendConnectionCtx = ctx;
        }

        public IUserSettingsFactory UserSettingsFactory { get; private set; }
        public IConnectionSettingsFactory ConnectionSettingsFactory { get; private set; }
        public IUserSettings CurUserSettings { get; }
        public IConnectionSettings CurConnectionSettings { get; }
        public IBackendContext CurBackendConnectionCtx { get; set; }
    }
}
