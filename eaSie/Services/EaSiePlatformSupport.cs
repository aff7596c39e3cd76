using Xamarin.Forms;

namespace eaSie.Services
{
    /// <summary>
    /// Other platforms, such as macOS or GTK, count as neither desktop nor mobile, so both flags
    /// can be false at the same time.
    /// </summary>
    public static class EaSiePlatformSupport
    {
        /// <summary>
        ///     Gets a value indicating whether this app is desktop behavior. That means only UWP or WPF.
        /// </summary>
        public static bool IsDesktopAppBehavior => Device.RuntimePlatform == Device.UWP ||
                                                   Device.RuntimePlatform == Device.WPF;

        /// <summary>
        ///     Gets a value indicating whether this app is mobile behavior. That means only Android or iOS.
        /// </summary>
        public static bool IsMobileAppBehavior => Device.RuntimePlatform == Device.iOS ||
                                                  Device.RuntimePlatform == Device.Android;
    }
}
