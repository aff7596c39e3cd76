using eaSieAppPlatforms.Interfaces;
using Xamarin.Essentials;

namespace briteTor
{
    /// <summary>
    /// Concrete implementation of IDisplayInfo interface for mobile devices using
    /// relevant Xamarin.Essentials static class.
    /// </summary>
    public class MobileDisplayInfo : IDisplayInfo
    {
        /// <summary>
        /// Main display width.
        /// </summary>
        public double Width => DeviceDisplay.MainDisplayInfo.Width;
        /// <summary>
        /// Main display height.
        /// </summary>
        public double Height => DeviceDisplay.MainDisplayInfo.Height;
        /// <summary>
        /// Main display density.
        /// </summary>
        public double Density => DeviceDisplay.MainDisplayInfo.Density;
    }
}
