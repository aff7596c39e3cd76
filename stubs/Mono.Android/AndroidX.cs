// Stand-in for the AndroidX (Core, AppCompat) and Google Material bindings that eaSie's Android head uses:
// NotificationCompat and NotificationManagerCompat (notifications go to the phone's status bar, printed on the
// terminal), the runtime permission calls, AppCompatActivity and ShapeableImageView.
namespace AndroidX.Core.App
{
    using Android.App;
    using Android.Content;
    using Android.StandIn;

    public static class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            private readonly Notification notification = new Notification();

            public Builder(Context context, string channelId)
            {
                notification.ChannelId = channelId;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                notification.AutoCancel = autoCancel;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                notification.ContentIntent = intent;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                notification.Text = text;
                return this;
            }

            public Builder SetNumber(int number)
            {
                notification.Number = number;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                notification.SmallIcon = icon;
                return this;
            }

            /// <summary>
            /// Build hands back the one Notification the builder edits, so setters called later
            /// also change notifications built before; AndroidX builds a new Notification on each
            /// call.
            /// </summary>
            public Notification Build() => notification;
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        private NotificationManagerCompat()
        {
        }

        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        public bool AreNotificationsEnabled() => Phone.NotificationsEnabled;

        public void Notify(int id, Notification notification) => Phone.ShowNotification(id, notification);

        public void Cancel(int id) => Phone.CancelNotification(id);

        public void CancelAll() => Phone.CancelAllNotifications();
    }

    public static class ActivityCompat
    {
        /// <summary>Shows the phone's permission prompt; the answer comes back through OnRequestPermissionsResult.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            Phone.RequestPermissions(activity, permissions, requestCode);
    }
}

namespace AndroidX.Core.Content
{
    using Android.Content;
    using Android.Content.PM;
    using Android.StandIn;

    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission) =>
            Phone.IsGranted(permission) ? Permission.Granted : Permission.Denied;
    }
}

namespace AndroidX.AppCompat.App
{
    /// <summary>
    /// Adds nothing to Activity here, unlike AndroidX, where it adds the support action bar and the
    /// AppCompat delegate.
    /// </summary>
    public class AppCompatActivity : Android.App.Activity
    {
    }
}

namespace Google.Android.Material.ImageView
{
    using global::Android.Content;

    public class ShapeableImageView : global::Android.Widget.ImageView
    {
        public ShapeableImageView(Context context)
            : base(context)
        {
        }
    }
}
