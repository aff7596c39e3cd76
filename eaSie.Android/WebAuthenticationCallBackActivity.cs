/*
 * Receives browser redirects that use the xamarinformsclients scheme and leaves it to the
 * Xamarin.Essentials base class to complete the pending web authentication; NoHistory keeps this
 * activity off the back stack.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Xamarin.Essentials;

namespace eaSie.Droid
{
    [Activity(NoHistory = true, LaunchMode = LaunchMode.SingleTop, Exported = true)]
    [IntentFilter(new[] { Android.Content.Intent.ActionView },
              Categories = new[] { Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable },
              DataScheme = "xamarinformsclients")]
    public class WebAuthenticationCallbackActivity : WebAuthenticatorCallbackActivity
    {
        public WebAuthenticationCallbackActivity()
        {

        }
    }
}
