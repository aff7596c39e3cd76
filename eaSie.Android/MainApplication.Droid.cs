using Android.App;
using Android.OS;
using Android.Runtime;
using eaSieAppPlatforms;
using Plugin.CurrentActivity;
using System;

namespace eaSie.Droid
{
    [Application]
    /// <summary>
    /// This class provides the application wide android preconditions. In addition it notifies the
    /// CurrentActivity plugin about lifecycle changes
    /// </summary>
    public class MainApplication : Application, Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// Initializes a new instance of the class used to split platform specific functionalities
        /// from .NET core
        /// </summary>
        /// <param name="handle">Handle to resolve java-based functions in other java based libraries</param>
        /// <param name="transer">Transer object to transfer managed objects to unmanaged code and vice versa</param>
        public MainApplication(IntPtr handle, JniHandleOwnership transer)
          : base(handle, transer)
        {
            // Set in the constructor so the platform container exists before OnCreate and before
            // any activity starts.
            AppInitiator.PlatformContainer = new AndroidServiceContainer();
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // Subscribes process-wide, so unhandled exceptions from any thread reach the
            // diagnostics handler.
            AppDomain.CurrentDomain.UnhandledException += AppDiagnostics.CurrentDomain_UnhandledException;
            // Registering itself lets the callbacks below keep CrossCurrentActivity pointed at the
            // foreground activity.
            RegisterActivityLifecycleCallbacks(this);
        }

        public override void OnTerminate()
        {
            base.OnTerminate();
            // Android calls OnTerminate only in emulated processes, so this unregistration rarely
            // runs on devices.
            UnregisterActivityLifecycleCallbacks(this);
        }

        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            // Created, started and resumed all update the current activity, so it tracks whichever
            // activity changed state last.
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityDestroyed(Activity activity)
        {
            // do nothing
        }

        public void OnActivityPaused(Activity activity)
        {
            // do nothing
        }

        public void OnActivityResumed(Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
            // do nothing
        }

        public void OnActivityStarted(Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityStopped(Activity activity)
        {
            // do nothing
        }
    }
}
