/*
 * Version and build strings of the app as the platform reports them.
 */
namespace eaSieAppPlatforms.Interfaces
{
    public interface IAppInfo
    {
        string Version { get; }

        string Build { get; }
    }
}
