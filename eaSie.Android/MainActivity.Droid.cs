using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using briteTor;
using eaSie.Interfaces;
using ZXing.Net.Mobile.Forms.Android;
using Android.Speech;
using System.Collections.Generic;
using eaSieAppPlatforms.Interfaces;
using IntentFlags = Android.Content.ActivityFlags;
using Xamarin.Essentials;
using Xamarin.Forms;
using Plugin.NFC;
using ZXing.Net.Mobile.Android;
using System.Diagnostics;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using eaSie.Resources;
using Microsoft.Extensions.Logging;
using selnoVik;

namespace eaSie.Droid
{
    /// <summary>
    /// With SingleInstance, NFC intents reach the running activity through OnNewIntent. The listed
    /// configuration changes do not recreate it.
    /// </summary>
    [Activity(Label = "eaSie", Icon = "@drawable/icon", MainLauncher = false, Theme = "@style/MainTheme", LaunchMode = LaunchMode.SingleInstance, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize, Exported = true)]
    [IntentFilter(new string[] { "android.nfc.action.NDEF_DISCOVERED" }, DataMimeType = "application/com.siemens.easie", Categories = new string[] { "android.intent.category.DEFAULT" })]
    [IntentFilter(new string[] { "android.nfc.action.TAG_DISCOVERED" }, DataMimeType = "application/com.siemens.easie", Categories = new string[] { "android.intent.category.DEFAULT" })]

    /// <summary>
    /// This Android view is the main activity, where the core of the application can be found
    /// </summary>
    public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity, IMessageSender
    {
        /// <summary>
        /// Gets or sets the Instance of the Main Acitivity
        /// </summary>
        internal static MainActivity Instance { get; private set; }

        // Request code for speech recognition. OnActivityResult acts only on results carrying this
        // code.
        internal const int VOICE = 10;
        private readonly Lazy<ILogger> lazyLogger;

        public MainActivity()
        {
            // The logger is resolved on first use, not during construction. Lazy caches the first
            // result, so a lookup made before an ILoggerFactory is registered stays null for this
            // activity; hence every use is null-conditional.
            lazyLogger = new Lazy<ILogger>(() =>
            {
                var loggerFactory = DependencyService.Resolve<ILoggerFactory>();
                if (loggerFactory == null)
                    return null;

                return loggerFactory.CreateLogger("MainActivity");
            });
        }

        /// <summary>
        /// This function is started at the beginning of the Acitivity and sets different
        /// listeners and setting for the Android layout.
        /// </summary>
        /// <param name="savedInstanceState">android state of app</param>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            try
            {
                // Assign the tab bar and toolbar layouts
                TabLayoutResource = Resource.Layout.Tabbar;
                ToolbarResource = Resource.Layout.Toolbar;
                // The tab bar and toolbar layouts must be assigned before base.OnCreate inflates
                // them.
                base.OnCreate(savedInstanceState);

                Platform.Init(this, savedInstanceState);
                CrossNFC.Init(this);

                // Set before Forms.Init and LoadApplication, so helpers using
                // MainActivity.Instance work during app startup.
                Instance = this;
                NotificationManager notificationManager = (NotificationManager)GetSystemService(NotificationService);

                Forms.Init(this, savedInstanceState);

                // The channel must exist before NotifyAndroid posts to CHANNEL_ID on Android 8 and
                // later.
                CreateNotificationChannel();

                MessagingCenter.Subscribe<object, string>(this, "LocalNotification", (sender, message) =>
                {
                    var logger = lazyLogger.Value;
                    logger?.LogDebug("SUBSCRIPTION");
                    if (App.IsBackground) // Only notify when App is in background
                        NotifyAndroid(message);
                });
            
                MessagingCenter.Subscribe<object, string>(this, "ClearNotifications", (sender, args) => //Clear all notification
                {
                    // Uses the manager captured above and removes every notification the app has
                    // posted.
                    notificationManager.CancelAll();
                });

                MessagingCenter.Subscribe<object, string>(this, AppResources.CameraPermission, (sender, args) =>
                {
                    if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.Camera) != Permission.Granted)
                    {
                        // Both permission requests use request code 0.
                        ActivityCompat.RequestPermissions(this, new string[] { Android.Manifest.Permission.Camera }, 0);
                    }
                });

                MessagingCenter.Subscribe<object, string>(this, AppResources.StoragePermission, (sender, args) =>
                {
                    if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.WriteExternalStorage) != Permission.Granted)
                    {
                        ActivityCompat.RequestPermissions(this, new string[] { Android.Manifest.Permission.WriteExternalStorage }, 0);
                    }
                });

                // Runs last, so App starts with all subscriptions already in place.
                LoadApplication(new App());

            }
            catch (Exception ex) when (ex is NotSupportedException
                || ex is NullReferenceException
                || ex is System.IO.IOException
                || ex is InvalidOperationException)
            {
                var logger = lazyLogger.Value;
                logger?.LogError(ex, "OnCreate");
                // Listed exception types are logged and rethrown. Any other type propagates
                // without being logged here.
                throw;
            }
        }

        /// <summary>
        /// Handles android lifecycle method onStop
        /// </summary>
        protected override void OnStop()
        {
            base.OnStop();
            var logger = lazyLogger.Value;
            logger?.LogInformation("WELRATOR eaSie app-event 'onStop'");
        }

        /// <summary>
        /// Handles android lifecycle method onDestroy
        /// </summary>
        protected override async void OnDestroy()
        {
            base.OnDestroy();
            // These keys must match the Subscribe calls in OnCreate, or handlers stay registered
            // for this instance.
            MessagingCenter.Unsubscribe<object, string>(this, "LocalNotification");
            MessagingCenter.Unsubscribe<object, string>(this, "ClearNotifications");
            MessagingCenter.Unsubscribe<object, string>(this, AppResources.CameraPermission);
            MessagingCenter.Unsubscribe<object, string>(this, AppResources.StoragePermission);
            var logger = lazyLogger.Value;
            logger?.LogInformation("WELRATOR eaSie app-event 'onDestroy'");
            // OnDestroy is async void, so it returns before the disconnect completes, and failures
            // are not reported to the caller.
            await CloseConnection().ConfigureAwait(false);
        }

        /// <summary>
        /// Handles android lifecycle method onResume
        /// </summary>
        protected override void OnResume()
        {
            // The counter restarts at 1 on every resume, so numbering counts only notifications
            // shown since the app was last in the foreground.
            SetNotificationCounter(1);
            base.OnResume();
            CrossNFC.OnResume();
        }

        /// <summary>
        /// Handles android lifecycle method onNewIntent
        /// </summary>
        /// <param name="intent"><see cref="Intent" />The intent object</param>
        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            CrossNFC.OnNewIntent(intent);
        }

        /// <summary>
        /// Disconnects the network interface before the application gets terminated
        /// </summary>
        private async Task CloseConnection()
        {
            var connectionService = DependencyService.Resolve<IConnectionService>();
            if (connectionService is not null)
            {
                // Reconnection is disabled before disconnecting, so dropping the link does not
                // trigger a new connection.
                connectionService.DisableReconnect();
                await connectionService.DisconnectAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// This overwrites on what the app is doing when this method is called. For Speech.
        /// </summary>
        /// <param name="requestCode">Request code</param>
        /// <param name="resultCode">Result of requested operation</param>
        /// <param name="data">Returns text from speech recognition</param>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (requestCode == VOICE)
            {
                if (resultCode == Result.Ok)
                {
                    // The first match is used. A null or empty result sends "No input", while a
                    // cancelled recognition sends nothing.
                    IList<string> matches = data?.GetStringArrayListExtra(RecognizerIntent.ExtraResults);
                    if (matches is not null && matches.Count != 0)
                    {
                        string textInput = matches[0];
                        // If found then their will be multiple string returned
                        MessagingCenter.Send<IMessageSender, string>(this, "STT", textInput);
                    }
                    else
                    {
                        MessagingCenter.Send<IMessageSender, string>(this, "STT", "No input");
                    }
                }
            }

            base.OnActivityResult(requestCode, resultCode, data);
        }

        /// <summary>
        /// This function sends a message via local notification for android
        /// </summary>
        /// <param name="text">Text on notification</param>
        private void NotifyAndroid(string text)
        {
            var logger = lazyLogger.Value;
            logger?.LogDebug("NOTIFY; NOTIFICATION NUMBER #" + _count);
            Intent resultIntent = new Intent(this, typeof(MainActivity));
            // Immutable is required by recent Android targets. UpdateCurrent reuses the pending
            // intent with request code 0 and refreshes its extras.
            PendingIntentFlags flags = PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable;
            PendingIntent resultPendingIntent = PendingIntent.GetActivity(this, 0, resultIntent, flags);

            NotificationCompat.Builder builder = new NotificationCompat.Builder(this, CHANNEL_ID)
                .SetAutoCancel(true) //Dismiss the notification from the notification area when the user clicks on it
                .SetContentIntent(resultPendingIntent) //Start up this activity when the user clicks the intent.
                .SetContentTitle("eaSie") //Set the title
                .SetNumber(_count) //Display the count in the Content Info
                .SetSmallIcon(Resource.Drawable.notify_logo) //This is the icon to display
                .SetContentText(text); //The message to display.

            // Finally publish the notification
            NotificationManagerCompat notificationManager = NotificationManagerCompat.From(this);
            // NOTIFICATION_ID is always the same, so each notification replaces the previous one.
            // The number shows the count instead, e.g. 1, then 2 after a resume.
            notificationManager.Notify(NOTIFICATION_ID, builder.Build());
            IncreaseNotificationCounter();
        }

        /// <summary>
        /// Needed to create notification channel for Android 8+
        /// </summary>
        private void CreateNotificationChannel()
        {
            // Notification channels exist only from API 26, and older versions need none.
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)
                //Notification channels are new in API 26 (and not a part of the support library), so don't do anything.
                return;

            NotificationChannel channel = new NotificationChannel(CHANNEL_ID, "Local Notifications", NotificationImportance.Default)
            {
                Description = "eaSie"
            };
            NotificationManager notificationManager = (NotificationManager)GetSystemService(NotificationService);
            notificationManager.CreateNotificationChannel(channel);
        }

        /// <summary>
        /// For Android only. Sets the count once the app is started or resumed.
        /// </summary>
        static void SetNotificationCounter(int count)
        {
            _count = count;
        }

        /// <summary>
        /// Iterates notification count.
        /// </summary>
        static void IncreaseNotificationCounter()
        {
            _count++;
        }


        static readonly int NOTIFICATION_ID = 1000;
        static readonly string CHANNEL_ID = "local_notification";
        // Static, so the count is shared by every MainActivity instance.
        static int _count = 0;
    }
}
