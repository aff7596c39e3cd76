/*
 * Groups the factories for user and connection settings with the current settings and the current
 * backend context, which can be replaced.
 */
namespace eaSieAppPlatforms.Interfaces
{
    public interface IEaSieSettings
    {
        IUserSettingsFactory UserSettingsFactory { get; }

        IConnectionSettingsFactory ConnectionSettingsFactory { get; }

        IUserSettings CurUserSettings { get; }

        IConnectionSettings CurConnectionSettings { get; }

        IBackendContext CurBackendConnectionCtx { get; set; }
    }
}
