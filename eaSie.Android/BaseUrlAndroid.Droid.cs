using eaSie.Interfaces;
using Xamarin.Forms;

[assembly: Dependency(typeof(eaSie.Droid.BaseUrlAndroid))]
namespace eaSie.Droid
{
    /// <summary>
    /// This class is used to get the base url for android
    /// </summary>
    public class BaseUrlAndroid : IBaseUrl
    {
        public string Get()
        {
            // Bundled APK assets folder; the trailing slash lets relative file names be appended.
            return "file:///android_asset/";
        }
    }
}
