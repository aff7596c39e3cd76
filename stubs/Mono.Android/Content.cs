// Stand-in for Android.Content, Android.Content.PM, Android.Content.Res, Android.Net, Android.Provider,
// Android.Manifest and Android.Util of Mono.Android: Context (the app's folders, system services, starting
// activities), Intent and its extras, the package manager and permissions, as eaSie calls them.
namespace Android.Content
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Android.OS;
    using Android.StandIn;

    /// <summary>
    /// A plain class here that can be created directly; Android's Context is abstract.
    /// </summary>
    public class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string InputMethodService = "input_method";

        public string PackageName => Phone.PackageName;

        public PM.PackageManager PackageManager => PM.PackageManager.Instance;

        public Res.Resources Resources => Res.Resources.Instance;

        /// <summary>The app's private files: &lt;app folder&gt;/files.</summary>
        public Java.IO.File FilesDir => Folder("files");

        /// <summary>The app's folder on the shared storage: &lt;app folder&gt;/external/files[/type].</summary>
        public Java.IO.File GetExternalFilesDir(string type) => Folder(string.IsNullOrEmpty(type) ? Path.Combine("external", "files") : Path.Combine("external", "files", type));

        public Java.Lang.Object GetSystemService(string name) => Phone.GetSystemService(name);

        public virtual void StartActivity(Intent intent) => Phone.StartActivity(this, intent, -1);

        public void StartActivity(Type type) => StartActivity(new Intent(this, type));

        internal static Java.IO.File Folder(string relative)
        {
            var path = Path.Combine(Phone.AppFolder, relative);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        NewTask = 0x10000000,
        ClearTop = 0x04000000,
        SingleTop = 0x20000000,
        NoHistory = 0x40000000,
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        private readonly List<string> categories = new List<string>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public Intent(Context packageContext, Type type)
        {
            Component = type;
        }

        public string Action { get; set; }

        /// <summary>The activity class an explicit intent names.</summary>
        public Type Component { get; set; }

        public Android.Net.Uri Data { get; set; }

        public string Type { get; set; }

        public ActivityFlags Flags { get; set; }

        public ICollection<string> Categories => categories;

        public Bundle Extras { get; } = new Bundle();

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        /// <summary>
        /// A category added twice is kept twice here; Android keeps categories in a set, so
        /// duplicates collapse.
        /// </summary>
        public Intent AddCategory(string category)
        {
            categories.Add(category);
            return this;
        }

        /// <summary>
        /// Leaves Type as it was, unlike Android's setData, which clears any type set before.
        /// </summary>
        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            Extras.PutString(name, value);
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            Extras.PutInt(name, value);
            return this;
        }

        public Intent PutExtra(string name, Java.Lang.Object value)
        {
            Extras.PutSerializable(name, value);
            return this;
        }

        public Intent PutStringArrayListExtra(string name, IList<string> value)
        {
            Extras.PutStringArrayList(name, value);
            return this;
        }

        public string GetStringExtra(string name) => Extras.GetString(name);

        public int GetIntExtra(string name, int defaultValue) => Extras.GetInt(name, defaultValue);

        public IList<string> GetStringArrayListExtra(string name) => Extras.GetStringArrayList(name);

        public Java.Lang.Object GetParcelableExtra(string name) => Extras.Get(name) as Java.Lang.Object;

        /// <summary>
        /// Gives just the class name, or the action and the data, where Android writes the intent's
        /// fields inside braces after the word Intent.
        /// </summary>
        public override string ToString() => Component != null ? Component.Name : Action + (Data != null ? " " + Data : string.Empty);
    }
}

namespace Android.Content.PM
{
    using System;
    using Android.StandIn;

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3,
    }

    [Flags]
    public enum ConfigChanges
    {
        Keyboard = 0x10,
        KeyboardHidden = 0x20,
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
    }

    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureMicrophone = "android.hardware.microphone";
        public const string FeatureCamera = "android.hardware.camera";
        public const string FeatureNfc = "android.hardware.nfc";

        internal static readonly PackageManager Instance = new PackageManager();

        public bool HasSystemFeature(string name) => Phone.Features.Contains(name);
    }
}

namespace Android.Content.Res
{
    using Android.StandIn;
    using Android.Util;

    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        public DisplayMetrics DisplayMetrics => Phone.Display;
    }
}

namespace Android.Util
{
    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }

        public float Density { get; set; }
    }
}

namespace Android.Net
{
    /// <summary>
    /// Has no Equals override, so two parsed copies of one address are different objects to Equals;
    /// Android's Uri compares their string forms.
    /// </summary>
    public class Uri : Java.Lang.Object
    {
        private readonly string text;

        private Uri(string text, string scheme)
        {
            this.text = text;
            Scheme = scheme;
        }

        public string Scheme { get; }

        public static Uri Parse(string uriString)
        {
            var colon = uriString.IndexOf(':');
            return new Uri(uriString, colon > 0 ? uriString.Substring(0, colon) : null);
        }

        /// <summary>
        /// Joins the parts as given, while Android's fromParts percent-encodes the scheme-specific
        /// part and the fragment in the string form.
        /// </summary>
        public static Uri FromParts(string scheme, string ssp, string fragment) =>
            new Uri(scheme + ":" + ssp + (fragment != null ? "#" + fragment : string.Empty), scheme);

        public override string ToString() => text;
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionNfcSettings = "android.settings.NFC_SETTINGS";
    }
}

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string RecordAudio = "android.permission.RECORD_AUDIO";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string Nfc = "android.permission.NFC";
            public const string Internet = "android.permission.INTERNET";
        }
    }
}
