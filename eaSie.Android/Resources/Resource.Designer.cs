#pragma warning disable 1591

namespace eaSie.Droid {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.1.0.5")]
    public partial class Resource {
        static Resource() {
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }

        // The ids below are those that Debian's aapt gives the resources beside this file (R.java).
        public partial class Drawable {
            public const int DefaultButton = 0x7f020000;
            public const int DisabledButton = 0x7f020001;
            public const int icon = 0x7f020002;
            public const int notify_logo = 0x7f020003;
        }
        public partial class Id {
            public const int sliding_tabs = 0x7f050000;
            public const int toolbar = 0x7f050001;
        }
        public partial class Layout {
            public const int FreeFormButtonDefault = 0x7f030000;
            public const int MicrophoneButton = 0x7f030001;
            public const int QrCodeButton = 0x7f030002;
            public const int SendButton = 0x7f030003;
            public const int SplashScreen = 0x7f030004;
            public const int Tabbar = 0x7f030005;
            public const int Toolbar = 0x7f030006;
        }
        public partial class Style {
            public const int MainTheme = 0x7f040000;
            public const int SplashScreen = 0x7f040001;
        }
    }
}
#pragma warning restore 1591
