// Stand-in for Xamarin.Essentials' Platform, AppInfo, DeviceDisplay, Launcher and Browser, as eaSie calls them: they
// read the phone (Android.StandIn.Phone) and report what they open on its terminal.
namespace Xamarin.Essentials
{
    using System;
    using System.Threading.Tasks;
    using Android.App;
    using Android.OS;
    using Android.StandIn;

    public static class Platform
    {
        public static Activity CurrentActivity => Phone.CurrentActivity;

        /// <summary>
        /// Init has an empty body here, and CurrentActivity is read from Phone instead;
        /// Xamarin.Essentials keeps the activity passed to Init and tracks the current one through
        /// lifecycle callbacks.
        /// </summary>
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }

    public static class AppInfo
    {
        public static string PackageName => Phone.PackageName;

        public static string VersionString => Phone.VersionName;

        public static string BuildString => Phone.VersionCode;
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        /// <summary>Width in pixels.</summary>
        public double Width { get; }

        /// <summary>Height in pixels.</summary>
        public double Height { get; }

        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo => new DisplayInfo(Phone.Display.WidthPixels, Phone.Display.HeightPixels, Phone.Display.Density);
    }

    public class ReadOnlyFile
    {
        public ReadOnlyFile(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public class OpenFileRequest
    {
        public string Title { get; set; }

        public ReadOnlyFile File { get; set; }
    }

    public static class Launcher
    {
        /// <summary>Opens the file in the app the phone has for it.</summary>
        public static Task OpenAsync(OpenFileRequest request)
        {
            if (request?.File == null || !System.IO.File.Exists(request.File.FullPath))
            {
                throw new System.IO.FileNotFoundException("There is no file to open.", request?.File?.FullPath);
            }

            Phone.Open(request.File.FullPath);
            return Task.CompletedTask;
        }

        public static Task OpenAsync(Uri uri)
        {
            Phone.Open(uri.ToString());
            return Task.CompletedTask;
        }

        public static Task OpenAsync(string uri) => OpenAsync(new Uri(uri));
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred = 0,
        External = 1,
    }

    public static class Browser
    {
        /// <summary>Opens the address in the phone's browser.</summary>
        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode = BrowserLaunchMode.SystemPreferred)
        {
            if (uri == null)
            {
                throw new ArgumentNullException(nameof(uri));
            }

            // The launch mode is ignored here, so every address goes straight to Phone.Open;
            // Xamarin.Essentials uses SystemPreferred to open a custom tab inside the app and
            // External to hand the address to the default browser.
            Phone.Open(uri.ToString());
            return Task.CompletedTask;
        }

        public static Task OpenAsync(string uri, BrowserLaunchMode launchMode = BrowserLaunchMode.SystemPreferred) => OpenAsync(new Uri(uri), launchMode);
    }
}
