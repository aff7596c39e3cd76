/*
 * Builds connection settings from given values, or reads the stored ones.
 */
namespace eaSieAppPlatforms.Interfaces
{
    public interface IConnectionSettingsFactory
    {
        IConnectionSettings CreateConnectionSettings(string clientId, string server, int port);

        IConnectionSettings ReadConnectionSettings();
    }
}
