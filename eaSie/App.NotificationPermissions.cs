/*
 * Part of the App class that requests local-notification permission only when notifications are
 * disabled.
 */
using System;
using Plugin.LocalNotifications;
using eaSie.Services;
using eaSie.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace eaSie
{
    public partial class App : Application, IDisposable
    {
        private async System.Threading.Tasks.Task RequestNotificationPermissionsAsync()
        {
            // When the plugin reports notifications already enabled, the permission request is
            // skipped.
            if (await CrossLocalNotifications.Current.AreNotificationsEnabledAsync() == false)
            {
                await CrossLocalNotifications.Current.RequestPermissionAsync();
            }
        }
    }
}
