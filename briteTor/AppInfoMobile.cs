using eaSieAppPlatforms.Interfaces;
using Xamarin.Essentials;

namespace briteTor
{
    /// <summary>
    /// Implementation of IAppInfo interface for XF mobile application.
    /// </summary>
    public class AppInfoMobile : IAppInfo
    {
        /// <summary>
        /// Version of the app from the <c>AppInfo</c> class.
        /// </summary>
        public string Version => AppInfo.VersionString;

        /// <summary>
        /// Build of the app from the <c>AppInfo</c> class.
        /// </summary>
        public string Build => AppInfo.BuildString;
    }
}
