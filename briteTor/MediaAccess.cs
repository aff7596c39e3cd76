using eaSieAppPlatforms.Interfaces;
using Plugin.Media;

namespace briteTor
{
    /// <summary>
    /// IMediaAccess implementation.
    /// </summary>
    public class MediaAccess : IMediaAccess
    {
        /// <summary>
        /// When the app goes into the foreground, make sure we are ready
        /// to use its Media.Init functionality.
        /// </summary>
        public void OnActivate()
        {
            // Must run before CameraServiceMob checks for a camera. It is called each time the app
            // comes to the foreground.
            CrossMedia.Current.Initialize();
        }
    }
}
