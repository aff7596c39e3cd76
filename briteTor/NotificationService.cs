using System;
using System.Globalization;
using eaSieAppPlatforms.Interfaces;
using Plugin.LocalNotifications;

namespace briteTor
{
    /// <inheritdoc />>
    /// <summary>
    /// Concrete implementation of INotificationService interface, platform for Mobile device
    /// XF appplication.
    /// </summary>
    public class NotificationService : INotificationService
    {
        /// <summary>
        /// Notify the user of an error with a banner.
        /// </summary>
        /// <param name="sender">Sender of the information.</param>
        /// <param name="message">Specific message of the notification.</param>
        public void Notify(string sender, string message)
        {
            // The timestamp uses the invariant culture, so its format does not depend on the
            // device locale.
            var messageText = sender + ": " + message + Environment.NewLine + DateTime.Now.ToString(CultureInfo.InvariantCulture);
            // Every notification is shown with id 0.
            CrossLocalNotifications.Current.Show("evviMex App", messageText, 0);
        }
    }
}
