// Not part of Mono.Android: the phone itself, which the Android stand-in runs on and the launcher (stubs/Launcher)
// drives. It installs and starts an app as Android does (its Application, then its main launcher activity), runs the
// activities' lifecycle on the main thread, resolves intents, answers speech recognition with what the microphone
// hears, asks the user for permissions, and keeps what the app showed: notifications, spoken text, and the URIs,
// files and settings it opened. Everything is printed on the terminal as well.
namespace Android.StandIn
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Xml.Linq;
    using Android.App;
    using Android.Content;
    using Android.OS;
    using Android.Speech;
    using Android.Util;
    using Android.Views;
    using Java.Util;

    public static class Phone
    {
        private const string AndroidXmlNamespace = "http://schemas.android.com/apk/res/android";
        private static readonly string[] DangerousPermissions =
        {
            Manifest.Permission.Camera, Manifest.Permission.RecordAudio, Manifest.Permission.WriteExternalStorage,
            Manifest.Permission.ReadExternalStorage, "android.permission.POST_NOTIFICATIONS",
        };

        private static readonly object Gate = new object();
        private static readonly List<Activity> stack = new List<Activity>();
        private static readonly Dictionary<Activity, ActivityState> states = new Dictionary<Activity, ActivityState>();
        private static readonly Dictionary<Activity, (Activity Caller, int RequestCode)> resultTargets = new Dictionary<Activity, (Activity, int)>();
        private static readonly List<(Activity Activity, int RequestCode)> pendingRequests = new List<(Activity, int)>();
        private static readonly Queue<string> heardSpeech = new Queue<string>();
        private static readonly List<Notification> notifications = new List<Notification>();
        private static readonly List<(string Text, Locale Language)> spoken = new List<(string, Locale)>();
        private static readonly List<string> opened = new List<string>();
        private static readonly List<Exception> crashes = new List<Exception>();
        private static HashSet<string> declaredPermissions;
        private static string packageName;

        private enum ActivityState
        {
            Created,
            Started,
            Resumed,
            Paused,
            Stopped,
            Destroyed,
        }

        /// <summary>Where the phone prints what the user sees and hears (null: nowhere).</summary>
        public static TextWriter Terminal { get; set; } = Console.Out;

        /// <summary>The user's data folder that holds each app's folder (default ~/.local/share/eaSie-phone).</summary>
        public static string UserDataFolder { get; set; } = Path.Combine(
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.DoNotVerify),
            "eaSie-phone");

        /// <summary>The installed app's package name, from its manifest (else its assembly's name).</summary>
        public static string PackageName
        {
            get => packageName ?? (Assembly.GetEntryAssembly()?.GetName().Name ?? "app").ToLowerInvariant();
            private set => packageName = value;
        }

        public static string VersionName { get; private set; } = "1.0";

        public static string VersionCode { get; private set; } = "1";

        /// <summary>The app's folder: &lt;UserDataFolder&gt;/&lt;PackageName&gt;; Context.FilesDir, the cache folder and the external files lie in it.</summary>
        public static string AppFolder => Path.Combine(UserDataFolder, PackageName);

        /// <summary>The installed app's assembly.</summary>
        public static Assembly App { get; private set; }

        public static Application Application { get; private set; }

        /// <summary>The activity on top: the one the user sees.</summary>
        public static Activity CurrentActivity
        {
            get
            {
                lock (Gate)
                {
                    return stack.LastOrDefault();
                }
            }
        }

        /// <summary>The Android version the phone runs (default Android 11).</summary>
        public static BuildVersionCodes Version { get; set; } = BuildVersionCodes.R;

        /// <summary>What the phone has (PackageManager.HasSystemFeature).</summary>
        public static ISet<string> Features { get; } = new HashSet<string>
        {
            Content.PM.PackageManager.FeatureMicrophone, Content.PM.PackageManager.FeatureCamera, Content.PM.PackageManager.FeatureNfc,
        };

        public static DisplayMetrics Display { get; } = new DisplayMetrics { WidthPixels = 1080, HeightPixels = 2340, Density = 2.75f };

        /// <summary>The languages text to speech has voices for.</summary>
        public static List<Locale> Voices { get; } = new List<Locale>
        {
            new Locale("en", "US"), new Locale("en", "GB"), new Locale("de", "DE"), new Locale("fr", "FR"), new Locale("es", "ES"), new Locale("it", "IT"),
        };

        /// <summary>Whether the user lets the app show notifications.</summary>
        public static bool NotificationsEnabled { get; set; } = true;

        /// <summary>How the user answers the permission prompts.</summary>
        public static bool GrantPermissions { get; set; } = true;

        public static bool KeyboardShown { get; set; }

        /// <summary>The notifications in the status bar, in the order they came.</summary>
        public static IReadOnlyList<Notification> Notifications => Snapshot(notifications);

        /// <summary>What text to speech said, and in which language.</summary>
        public static IReadOnlyList<(string Text, Locale Language)> Spoken => Snapshot(spoken);

        /// <summary>What the phone opened for the app: URIs, files, settings screens.</summary>
        public static IReadOnlyList<string> Opened => Snapshot(opened);

        /// <summary>The exceptions that would have crashed the app.</summary>
        public static IReadOnlyList<Exception> Crashes => Snapshot(crashes);

        public static void Print(string line) => Terminal?.WriteLine("[phone] " + line);

        /// <summary>Runs the action on the main thread, later.</summary>
        public static void Post(Action action) => Looper.MainLooper.Post(action);

        /// <summary>Runs the action on the main thread and waits for it.</summary>
        public static void Run(Action action) => Run<object>(() =>
        {
            action();
            return null;
        });

        public static T Run<T>(Func<T> func)
        {
            if (Looper.MyLooper() != null)
            {
                return func();
            }

            T result = default;
            Exception error = null;
            using var done = new ManualResetEventSlim();
            Post(() =>
            {
                try
                {
                    result = func();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                finally
                {
                    done.Set();
                }
            });
            done.Wait();
            if (error != null)
            {
                throw new TargetInvocationException(error);
            }

            return result;
        }

        /// <summary>Waits until the main thread is idle and the condition holds; false on timeout.</summary>
        public static bool WaitUntil(Func<bool> condition, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (DateTime.UtcNow < end)
            {
                if (Looper.MainLooper.IsIdle)
                {
                    Thread.Sleep(10);
                    if (Looper.MainLooper.IsIdle && condition())
                    {
                        return true;
                    }
                }

                Thread.Sleep(10);
            }

            return false;
        }

        /// <summary>
        /// Installs and starts the app as Android does: reads its manifest (package, version, permissions), creates
        /// its [Application] class through the (IntPtr, JniHandleOwnership) constructor, calls OnCreate and starts the
        /// activity marked MainLauncher. The manifest is <paramref name="manifestPath"/>, else AndroidManifest.xml
        /// beside the program, else an embedded resource of the app named *AndroidManifest.xml.
        /// </summary>
        public static void Launch(Assembly app, string manifestPath = null)
        {
            App = app;
            ReadManifest(app, manifestPath);

            // As on Xamarin.Android: the app's documents folder (SpecialFolder.MyDocuments) is its files folder, its
            // temporary folder (Path.GetTempPath) its cache folder.
            System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Context.Folder("files").AbsolutePath);
            System.Environment.SetEnvironmentVariable("TMPDIR", Context.Folder("cache").AbsolutePath);

            // A phone always has a language: the machine's, else English (United States).
            if (CultureInfo.CurrentCulture.Equals(CultureInfo.InvariantCulture))
            {
                CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("en-US");
            }

            Run(() =>
            {
                Print($"starts {PackageName} {VersionName}");
                var applicationType = app.GetTypes().FirstOrDefault(type => typeof(Application).IsAssignableFrom(type) && type.GetCustomAttribute<ApplicationAttribute>() != null);
                Application = applicationType == null
                    ? new Application()
                    : (Application)Activator.CreateInstance(applicationType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { IntPtr.Zero, Runtime.JniHandleOwnership.DoNotTransfer }, null);
                Application.OnCreate();
                var mainActivity = app.GetTypes().FirstOrDefault(type => type.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                    ?? throw new InvalidOperationException("The app has no activity marked MainLauncher.");
                var intent = new Intent(Application, mainActivity) { Action = Intent.ActionMain };
                StartActivity(Application, intent.AddCategory(Intent.CategoryLauncher), -1);
            });
        }

        /// <summary>The user switches to another app: the current activity is paused and stopped.</summary>
        public static void GoToBackground() => Run(() =>
        {
            var top = CurrentActivity;
            if (top != null)
            {
                Stop(top);
            }
        });

        /// <summary>The user comes back to the app: the current activity is restarted and resumed.</summary>
        public static void BringToForeground() => Run(() =>
        {
            var top = CurrentActivity;
            if (top != null)
            {
                Resume(top);
            }
        });

        /// <summary>The back key.</summary>
        public static void PressBack() => Run(() => CurrentActivity?.OnBackPressed());

        /// <summary>
        /// The microphone hears the text: the oldest waiting speech recognition returns it to its activity
        /// (OnActivityResult, Result.Ok, RecognizerIntent.ExtraResults); with none waiting it is kept for the next one.
        /// </summary>
        public static void Hear(string text)
        {
            (Activity Activity, int RequestCode) request;
            lock (Gate)
            {
                if (pendingRequests.Count == 0)
                {
                    heardSpeech.Enqueue(text);
                    return;
                }

                request = pendingRequests[0];
                pendingRequests.RemoveAt(0);
            }

            Answer(request, text);
        }

        /// <summary>The phone opens something for the app (a browser, a file viewer, a settings screen).</summary>
        public static void Open(string what)
        {
            Add(opened, what);
            Print("opens " + what);
        }

        /// <summary>
        /// Hands the app an intent from outside (a tag held to the phone, a browser's redirect): the app's exported
        /// activity whose intent filter takes it gets it (a running single-instance activity through OnNewIntent).
        /// False when no exported activity of the app takes it.
        /// </summary>
        public static bool Dispatch(Intent intent)
        {
            var target = FindActivity(intent);
            if (target == null || target.GetCustomAttribute<ActivityAttribute>()?.Exported != true)
            {
                return false;
            }

            Post(() => LaunchActivity(target, intent, null, -1));
            return true;
        }

        /// <summary>Hands the intent to the activity on top through OnNewIntent, as NFC's foreground dispatch does.</summary>
        public static void DispatchToForeground(Intent intent) => Post(() => CurrentActivity?.PerformNewIntent(intent));

        /// <summary>
        /// Version is not consulted. A declared dangerous permission still needs a grant below
        /// Android 6, where Android grants it at install.
        /// </summary>
        public static bool IsGranted(string permission)
        {
            if (declaredPermissions != null && !declaredPermissions.Contains(permission))
            {
                return false;
            }

            return !DangerousPermissions.Contains(permission) || GrantedPermissions().Contains(permission);
        }

        internal static void StartActivity(Context caller, Intent intent, int requestCode)
        {
            var target = intent.Component ?? FindActivity(intent);
            if (target != null)
            {
                Post(() => LaunchActivity(target, intent, caller as Activity, requestCode));
            }
            else if (intent.Action == RecognizerIntent.ActionRecognizeSpeech && caller is Activity activity)
            {
                var request = (activity, requestCode);
                string heard = null;
                lock (Gate)
                {
                    if (heardSpeech.Count > 0)
                    {
                        heard = heardSpeech.Dequeue();
                    }
                    else
                    {
                        pendingRequests.Add(request);
                    }
                }

                Print("listens: " + (intent.GetStringExtra(RecognizerIntent.ExtraPrompt) ?? "speak now"));
                if (heard != null)
                {
                    Answer(request, heard);
                }
            }
            else
            {
                Open(intent.ToString());
            }
        }

        internal static void Finish(Activity activity) => Post(() =>
        {
            lock (Gate)
            {
                if (!stack.Contains(activity))
                {
                    return;
                }
            }

            activity.IsFinishing = true;
            var wasTop = CurrentActivity == activity;
            Pause(activity);
            lock (Gate)
            {
                stack.Remove(activity);
            }

            if (resultTargets.Remove(activity, out var target))
            {
                target.Caller.PerformActivityResult(target.RequestCode, activity.ResultCode, activity.ResultData);
            }

            var top = CurrentActivity;
            if (wasTop && top != null)
            {
                Resume(top);
            }

            Destroy(activity);
            if (top == null)
            {
                Print("the app has no activity left");
            }
        });

        /// <summary>
        /// Only these two names give a service. Any other name gives null, while Android also
        /// returns its other system services.
        /// </summary>
        internal static Java.Lang.Object GetSystemService(string name) => name switch
        {
            Context.NotificationService => NotificationManager.Instance,
            Context.InputMethodService => Views.InputMethods.InputMethodManager.Instance,
            _ => null,
        };

        internal static void ShowNotification(int id, Notification notification)
        {
            if (!NotificationsEnabled)
            {
                return;
            }

            notification.Id = id;
            lock (Gate)
            {
                notifications.RemoveAll(shown => shown.Id == id);
                notifications.Add(notification);
            }

            Print($"notification {notification.Title}: {notification.Text}" + (notification.Number > 1 ? $" ({notification.Number})" : string.Empty));
        }

        internal static void CancelNotification(int id)
        {
            lock (Gate)
            {
                notifications.RemoveAll(shown => shown.Id == id);
            }
        }

        internal static void CancelAllNotifications()
        {
            lock (Gate)
            {
                notifications.Clear();
            }
        }

        internal static void Speak(string text, Locale locale)
        {
            Add(spoken, (text, locale));
            Print($"says ({locale.ToLanguageTag()}): {text}");
        }

        internal static void ReportCrash(Exception ex)
        {
            Add(crashes, ex);
            Print("the app crashed: " + ex);
        }

        internal static void RequestPermissions(Activity activity, string[] permissions, int requestCode) => Post(() =>
        {
            var results = new Content.PM.Permission[permissions.Length];
            for (var i = 0; i < permissions.Length; i++)
            {
                if (!IsGranted(permissions[i]) && (declaredPermissions == null || declaredPermissions.Contains(permissions[i])))
                {
                    Print($"asks for {permissions[i]}: " + (GrantPermissions ? "allowed" : "denied"));
                    if (GrantPermissions)
                    {
                        var granted = GrantedPermissions();
                        granted.Add(permissions[i]);
                        Directory.CreateDirectory(AppFolder);
                        File.WriteAllLines(Path.Combine(AppFolder, "permissions"), granted);
                    }
                }

                results[i] = IsGranted(permissions[i]) ? Content.PM.Permission.Granted : Content.PM.Permission.Denied;
            }

            activity.OnRequestPermissionsResult(requestCode, permissions, results);
        });

        /// <summary>Makes the view of an app layout: the root element of its layout file names the view's class.</summary>
        internal static View InflateLayout(Context context, int id)
        {
            var name = App?.GetTypes()
                .Where(type => type.Name == "Resource")
                .Select(type => type.GetNestedType("Layout"))
                .Where(layout => layout != null)
                .SelectMany(layout => layout.GetFields(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(field => field.FieldType == typeof(int) && (int)field.GetValue(null) == id)?.Name
                ?? throw new InvalidOperationException($"No layout has the id {id}.");
            var root = ReadAppFile("layout", name + ".xml")?.Root
                ?? throw new InvalidOperationException($"The layout file {name}.xml is missing.");
            var className = root.Name.LocalName.Split('.').Last();
            var viewType = typeof(View).Assembly.GetTypes().FirstOrDefault(type => type.Name == className && typeof(View).IsAssignableFrom(type))
                ?? typeof(ViewGroup);
            // Only the root element becomes a view; its child elements and attributes are not
            // inflated, whereas Android builds the whole tree.
            return (View)Activator.CreateInstance(viewType, context);
        }

        private static void LaunchActivity(Type type, Intent intent, Activity caller, int requestCode)
        {
            var attribute = type.GetCustomAttribute<ActivityAttribute>();
            var previous = CurrentActivity;
            Activity existing;
            lock (Gate)
            {
                // Any launch mode but Multiple reuses the newest instance of the type on the stack
                // and moves it to the top, leaving the activities above it in place. On Android,
                // SingleTop reuses an instance only when it is already on top, and SingleTask
                // clears the activities above it.
                existing = attribute != null && attribute.LaunchMode != Content.PM.LaunchMode.Multiple ? stack.LastOrDefault(type.IsInstanceOfType) : null;
            }

            if (existing != null)
            {
                Pause(previous);
                if (previous != existing)
                {
                    lock (Gate)
                    {
                        stack.Remove(existing);
                        stack.Add(existing);
                    }
                }

                existing.PerformNewIntent(intent);
                Resume(existing);
            }
            else
            {
                var activity = (Activity)Activator.CreateInstance(type);
                activity.Intent = intent;
                if (caller != null && requestCode >= 0)
                {
                    resultTargets[activity] = (caller, requestCode);
                }

                Pause(previous);
                lock (Gate)
                {
                    stack.Add(activity);
                    states[activity] = ActivityState.Created;
                }

                activity.PerformCreate(null);
                Resume(activity);
            }

            if (previous != null && previous != CurrentActivity)
            {
                Stop(previous);
                if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                {
                    Finish(previous);
                }
            }
        }

        private static void Resume(Activity activity)
        {
            var state = StateOf(activity);
            if (state == ActivityState.Stopped)
            {
                activity.PerformRestart();
            }

            if (state == ActivityState.Created || state == ActivityState.Stopped)
            {
                activity.PerformStart();
            }

            if (state != ActivityState.Resumed && state != ActivityState.Destroyed)
            {
                activity.PerformResume();
                SetState(activity, ActivityState.Resumed);
            }
        }

        private static void Pause(Activity activity)
        {
            if (activity != null && StateOf(activity) == ActivityState.Resumed)
            {
                activity.PerformPause();
                SetState(activity, ActivityState.Paused);
            }
        }

        private static void Stop(Activity activity)
        {
            Pause(activity);
            var state = StateOf(activity);
            if (state == ActivityState.Paused || state == ActivityState.Started || state == ActivityState.Created)
            {
                activity.PerformStop();
                SetState(activity, ActivityState.Stopped);
            }
        }

        private static void Destroy(Activity activity)
        {
            Stop(activity);
            if (StateOf(activity) != ActivityState.Destroyed)
            {
                activity.PerformDestroy();
                SetState(activity, ActivityState.Destroyed);
            }
        }

        private static ActivityState StateOf(Activity activity)
        {
            lock (Gate)
            {
                return states.TryGetValue(activity, out var state) ? state : ActivityState.Destroyed;
            }
        }

        private static void SetState(Activity activity, ActivityState state)
        {
            lock (Gate)
            {
                states[activity] = state;
            }
        }

        private static Type FindActivity(Intent intent)
        {
            if (App == null || intent.Action == null)
            {
                return null;
            }

            // Only the action, data scheme and MIME type are matched. The intent's categories are
            // ignored, whereas Android requires an implicit intent's categories, including
            // Intent.CategoryDefault for StartActivity, to appear in the filter.
            return App.GetTypes().FirstOrDefault(type => typeof(Activity).IsAssignableFrom(type) && type.GetCustomAttributes<IntentFilterAttribute>().Any(filter =>
                filter.Actions.Contains(intent.Action)
                && (filter.DataScheme == null || filter.DataScheme == intent.Data?.Scheme)
                && (filter.DataMimeType == null || filter.DataMimeType == intent.Type)));
        }

        private static void Answer((Activity Activity, int RequestCode) request, string text)
        {
            Print("hears: " + text);
            var data = new Intent().PutStringArrayListExtra(RecognizerIntent.ExtraResults, string.IsNullOrEmpty(text) ? new List<string>() : new List<string> { text });
            Post(() => request.Activity.PerformActivityResult(request.RequestCode, Result.Ok, data));
        }

        private static HashSet<string> GrantedPermissions()
        {
            var file = Path.Combine(AppFolder, "permissions");
            return File.Exists(file) ? new HashSet<string>(File.ReadAllLines(file)) : new HashSet<string>();
        }

        private static void ReadManifest(Assembly app, string manifestPath)
        {
            XDocument manifest = null;
            manifestPath ??= Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
            if (File.Exists(manifestPath))
            {
                manifest = XDocument.Load(manifestPath);
            }
            else
            {
                var resource = app.GetManifestResourceNames().FirstOrDefault(name => name.EndsWith("AndroidManifest.xml", StringComparison.OrdinalIgnoreCase));
                if (resource != null)
                {
                    using var stream = app.GetManifestResourceStream(resource);
                    manifest = XDocument.Load(stream);
                }
            }

            XNamespace android = AndroidXmlNamespace;
            var root = manifest?.Root;
            PackageName = (string)root?.Attribute("package") ?? app.GetName().Name.ToLowerInvariant();
            VersionName = (string)root?.Attribute(android + "versionName") ?? app.GetName().Version?.ToString(3) ?? "1.0";
            VersionCode = (string)root?.Attribute(android + "versionCode") ?? (app.GetName().Version?.Build ?? 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
            declaredPermissions = root == null ? null : new HashSet<string>(root.Elements("uses-permission").Select(element => (string)element.Attribute(android + "name")));
        }

        /// <summary>Reads an app resource file (res/&lt;folder&gt;/&lt;file&gt;): an embedded resource of the app, else a file under Resources/ beside the program.</summary>
        private static XDocument ReadAppFile(string folder, string file)
        {
            var resource = App?.GetManifestResourceNames().FirstOrDefault(name =>
                name.EndsWith(folder + "." + file, StringComparison.OrdinalIgnoreCase) || name.EndsWith(folder + "/" + file, StringComparison.OrdinalIgnoreCase));
            if (resource != null)
            {
                using var stream = App.GetManifestResourceStream(resource);
                return XDocument.Load(stream);
            }

            var path = Path.Combine(AppContext.BaseDirectory, "Resources", folder, file);
            return File.Exists(path) ? XDocument.Load(path) : null;
        }

        private static void Add<T>(List<T> list, T item)
        {
            lock (Gate)
            {
                list.Add(item);
            }
        }

        private static IReadOnlyList<T> Snapshot<T>(List<T> list)
        {
            lock (Gate)
            {
                return list.ToArray();
            }
        }
    }
}
