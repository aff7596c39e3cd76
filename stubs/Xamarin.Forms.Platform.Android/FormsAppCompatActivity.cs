// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity and Xamarin.Forms.Forms (Init): the activity
// that hosts a Forms application. Its lifecycle drives the application's start, sleep and resume, its back key the
// application's navigation, and the pages it shows get their renderers.
namespace Xamarin.Forms.Platform.Android
{
    using System;
    using global::Android.OS;
    using AppCompatActivity = global::AndroidX.AppCompat.App.AppCompatActivity;

    public class FormsAppCompatActivity : AppCompatActivity
    {
        private Application application;
        private LifecycleState currentState;

        private enum LifecycleState
        {
            None,
            Created,
            Started,
            Resumed,
            Paused,
            Stopped,
            Restarted,
            Destroyed,
        }

        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        /// <summary>Hosts the application: its pages are shown in this activity, its lifecycle follows the activity's.</summary>
        protected void LoadApplication(Application application)
        {
            this.application = application ?? throw new ArgumentNullException(nameof(application));
            Application.Current = application;
            SetContentView(new global::Android.Views.ViewGroup(this));
            Platform.Attach(this, application);
        }

        public override void OnBackPressed()
        {
            if (application?.MainPage?.SendBackButtonPressed() == true)
            {
                return;
            }

            base.OnBackPressed();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetState(LifecycleState.Created);
        }

        protected override void OnStart()
        {
            base.OnStart();
            SetState(LifecycleState.Started);
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            SetState(LifecycleState.Restarted);
        }

        protected override void OnResume()
        {
            base.OnResume();
            SetState(LifecycleState.Resumed);
        }

        protected override void OnPause()
        {
            base.OnPause();
            SetState(LifecycleState.Paused);
        }

        protected override void OnStop()
        {
            base.OnStop();
            SetState(LifecycleState.Stopped);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            SetState(LifecycleState.Destroyed);
        }

        // The application starts when the activity first starts, sleeps when it is stopped and resumes when it restarts.
        private void SetState(LifecycleState state)
        {
            var previousState = currentState;
            currentState = state;
            if (application == null)
            {
                return;
            }

            if (previousState == LifecycleState.Created && currentState == LifecycleState.Started)
            {
                application.SendStart();
            }
            else if (previousState == LifecycleState.Restarted && currentState == LifecycleState.Started)
            {
                application.SendResume();
            }
            else if (previousState == LifecycleState.Paused && currentState == LifecycleState.Stopped)
            {
                application.SendSleep();
            }
        }
    }
}

namespace Xamarin.Forms
{
    using System;
    using global::Android.Content;
    using global::Android.OS;

    public static class Forms
    {
        /// <summary>
        /// Readies Forms on the activity: work for the main thread goes to the activity's (the main looper's) thread,
        /// and the renderers the loaded assemblies export are registered.
        /// </summary>
        public static void Init(Context activity, Bundle bundle)
        {
            Device.RuntimePlatform = Device.Android;
            Device.MainThreadContext = System.Threading.SynchronizationContext.Current;
            Platform.Android.Platform.RegisterRenderers(AppDomain.CurrentDomain.GetAssemblies());
        }
    }
}
