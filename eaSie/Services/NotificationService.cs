/*
 * Shows a local notification titled with the app name. When the notification plugin throws
 * NotImplementedException or NullReferenceException, an alert on the main page is shown instead.
 */
using eaSie.Resources;
using eaSieAppPlatforms.Interfaces;
using Plugin.LocalNotifications;
using System;
using System.Globalization;
using Xamarin.Forms;

namespace eaSie.Services
{
    public class NotificationService : INotificationService
    {
        public NotificationService()
        {

        }

        /// <inheritdoc />
        public void Notify(string sender, string message)
        {
            // The text joins sender and message, followed on a new line by the current local time
            // in invariant format. The fallback alert shows only the message.
            var naiveMessage = $"{sender}: {message}{Environment.NewLine}{DateTime.Now.ToString(CultureInfo.InvariantCulture)}";
            try
            {
                CrossLocalNotifications.Current.Show("eaSie App", naiveMessage);
            }
            catch (Exception nex) when (nex is NotImplementedException || nex is NullReferenceException)
            {
                // this is happening when run from a desktop
                Application.Current?.MainPage?.DisplayAlert(AppResources.InfoHeader, message, "Ok");
            }
        }
    }
}
