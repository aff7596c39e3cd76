/*
 * Writes a user's settings and reads them back by name, given a settings factory.
 */
namespace eaSieAppPlatforms.Interfaces
{
    public interface ISettingsRepository
    {
        void AddOrUpdateUserSettings(IUserSettings userSettings);

        IUserSettings ReadUserSettings(string name, IUserSettingsFactory userFac);
    }
}
