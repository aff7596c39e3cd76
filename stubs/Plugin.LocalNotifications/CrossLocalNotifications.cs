// Stand-in for Xam.Plugins.Notifier: CrossLocalNotifications.Current shows local notifications through the phone's
// notification manager (printed on the terminal and kept by Android.StandIn.Phone). The project imports its
// abstractions as Xam.Plugin.LocalNotifications.Abstractions; AreNotificationsEnabledAsync and RequestPermissionAsync
// are the calls of the app's lib App.xaml.cs.
namespace Xam.Plugin.LocalNotifications.Abstractions
{
    using System.Threading.Tasks;

    public interface ILocalNotifications
    {
        void Show(string title, string body, int id = 0);

        void Cancel(int id);

        Task<bool> AreNotificationsEnabledAsync();

        Task RequestPermissionAsync();
    }
}

namespace Plugin.LocalNotifications
{
    using System.Threading.Tasks;
    using Android.App;
    using Android.Content;
    using AndroidX.Core.App;
    using Xam.Plugin.LocalNotifications.Abstractions;

    public static class CrossLocalNotifications
    {
        public static ILocalNotifications Current { get; } = new LocalNotificationsImplementation();

        private sealed class LocalNotificationsImplementation : ILocalNotifications
        {
            private const string ChannelId = "plugin_local_notifications";
            private bool channelCreated;

            public void Show(string title, string body, int id = 0)
            {
                var context = Application.Context;
                if (!channelCreated)
                {
                    (context?.GetSystemService(Context.NotificationService) as NotificationManager)?.CreateNotificationChannel(new NotificationChannel(ChannelId, "Notifications", NotificationImportance.Default));
                    channelCreated = true;
                }

                var notification = new NotificationCompat.Builder(context, ChannelId)
                    .SetContentTitle(title)
                    .SetContentText(body)
                    .SetAutoCancel(true)
                    .Build();
                NotificationManagerCompat.From(context).Notify(id, notification);
            }

            public void Cancel(int id) => NotificationManagerCompat.From(Application.Context).Cancel(id);

            public Task<bool> AreNotificationsEnabledAsync() => Task.FromResult(NotificationManagerCompat.From(Application.Context).AreNotificationsEnabled());

            /// <summary>The phone (Android 11) asks no permission for notifications: the user's switch decides.</summary>
            public Task RequestPermissionAsync() => Task.CompletedTask;
        }
    }
}
