using eaSieAppPlatforms.Interfaces;
using Plugin.Media;

namespace briteTor
{
    /// <summary>
    /// Class implementing the ICameraService interface for mobile application.
    /// </summary>
    /// <remarks>Use <c>MediaAccess.OnActivate()</c> before.</remarks>
    public class CameraServiceMob : ICameraService
    {
        /// <summary>
        /// Check whether there is a camera for Xamarin.Forms mobile application.
        /// </summary>
        /// <returns><c>true</c> if there is a camera, <c>false</c> if not.
        /// </returns>
        public bool IsCameraAvailable()
        {
            // Relies on CrossMedia having been initialized first, as the class remarks require,
            // through MediaAccess.OnActivate().
            return CrossMedia.Current.IsCameraAvailable;
        }
    }
}
