/*
 * Builds user settings from an id, password, language and locale, or from an id alone.
 */
namespace eaSieAppPlatforms.Interfaces
{
    public interface IUserSettingsFactory
    {
        IUserSettings CreateUserSettings(string id, string password, string language, string locale);

        IUserSettings ReadUserSettings(string id, bool isAutoLogin);
    }
}
