// Stand-in for Plugin.CurrentActivity: CrossCurrentActivity.Current.Activity, which the app's MainApplication sets
// from its activity lifecycle callbacks and its services read.
namespace Plugin.CurrentActivity
{
    using Android.App;

    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
    }

    public static class CrossCurrentActivity
    {
        public static ICurrentActivity Current { get; } = new CurrentActivityImplementation();

        private sealed class CurrentActivityImplementation : ICurrentActivity
        {
            public Activity Activity { get; set; }
        }
    }
}
