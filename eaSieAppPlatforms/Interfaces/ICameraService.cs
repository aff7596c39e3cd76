/*
 * Tells whether the device has a camera the app can use.
 */
namespace eaSieAppPlatforms.Interfaces
{
    public interface ICameraService
    {
        bool IsCameraAvailable();
    }
}
