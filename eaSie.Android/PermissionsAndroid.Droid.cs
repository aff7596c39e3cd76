using SD = System.Diagnostics;

using eaSie.Interfaces;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using AndroidX.Core.App;

[assembly: Xamarin.Forms.DependencyAttribute(typeof(eaSie.Droid.PermissionsAndroid))]
namespace eaSie.Droid
{
    /// <summary>
    /// Android implementation for opening the device settings.
    /// </summary>
    class PermissionsAndroid : IPermissions
    {
        /// <summary>
        /// Returns true if the app has notification permission
        /// </summary>
        /// <returns>Permission status</returns>
        public bool GetNotificationPermission()
        {
            // MainActivity.Instance is the context here, so this must run after that activity
            // exists.
            return NotificationManagerCompat.From(MainActivity.Instance).AreNotificationsEnabled();
        }

        /// <summary>
        /// Open the android device settings
        /// </summary>
        /// <param name="DeviceSetting">Tag of the settings to open</param>
        public void OpenDeviceSettings(string DeviceSetting)
        {
            Intent restartIntent = null;

            switch (DeviceSetting)
            {

                // Notifications open the app's details page, not a notification-specific screen.
                case "notification":
                    restartIntent = new Intent(Settings.ActionApplicationDetailsSettings);
                    // NewTask is needed because the intent is started from the application
                    // context, not an activity.
                    restartIntent.AddFlags(ActivityFlags.NewTask);
                    // The package name is fixed and must match the app's own package id.
                    Android.Net.Uri notificationsUri = Android.Net.Uri.FromParts("package", "com.siemens.easie", null);
                    restartIntent.SetData(notificationsUri);
                    break;

                case "nfc":
                    restartIntent = new Intent(Settings.ActionNfcSettings);
                    restartIntent.AddFlags(ActivityFlags.NewTask);
                    break;
            }

            // Unrecognised tags leave the intent null, so nothing is opened.
            if (restartIntent != null)
            {
                Android.App.Application.Context.StartActivity(restartIntent);
            }
        }
    }
}
