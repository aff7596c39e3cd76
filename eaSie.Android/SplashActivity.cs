/*
 * Launcher activity that shows the splash layout for 1.5 seconds, then opens MainActivity and
 * closes itself.
 */
using Android.App;
using Android.OS;
using Timer = System.Timers.Timer;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;

namespace eaSie.Droid
{
    [Activity(Label = "eaSie", Icon = "@drawable/icon", Theme = "@style/SplashScreen", MainLauncher = true)]
    public class SplashActivity : Activity
    {
        private Timer timer;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.SplashScreen);
            timer = new System.Timers.Timer();
            timer.Interval = 1500;
            timer.Elapsed += Timer_Elapsed;
            timer.Start();
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stopped first so the interval fires only once; Finish removes the splash screen from
            // the back stack, so Back does not return to it.
            timer.Stop();
            this.StartActivity(typeof(MainActivity));
            Finish();
        }

    }
}
