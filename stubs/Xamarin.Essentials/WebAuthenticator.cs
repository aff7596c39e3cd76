// Stand-in for Xamarin.Essentials' WebAuthenticator, WebAuthenticatorResult and WebAuthenticatorCallbackActivity:
// the device's browser. It follows the sign-in server's redirects until one leads to the callback URL, hands that
// URL to the app's callback activity (whose intent filter takes its scheme), and returns its parameters.
namespace Xamarin.Essentials
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Android.App;
    using Android.Content;
    using Android.OS;
    using Android.StandIn;

    public static class WebAuthenticator
    {
        private const int MaxRedirects = 30;
        private static TaskCompletionSource<Uri> pendingCallback;
        private static Uri pendingCallbackUrl;

        public static async Task<WebAuthenticatorResult> AuthenticateAsync(Uri url, Uri callbackUrl)
        {
            Phone.Print("browser opens " + url);
            var callback = await FollowRedirects(url, callbackUrl).ConfigureAwait(false);
            Phone.Print("browser returns to " + callbackUrl.OriginalString);

            var completion = new TaskCompletionSource<Uri>(TaskCreationOptions.RunContinuationsAsynchronously);
            pendingCallback = completion;
            pendingCallbackUrl = callbackUrl;
            var intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(callback.OriginalString));
            intent.AddCategory(Intent.CategoryBrowsable);
            if (!Phone.Dispatch(intent))
            {
                // No app runs on the phone (or none takes the scheme): the browser's result is handed back as it is.
                completion.TrySetResult(callback);
            }

            return new WebAuthenticatorResult(await completion.Task.ConfigureAwait(false));
        }

        /// <summary>Called by the callback activity with the URI the browser opened it with.</summary>
        internal static bool OnResume(Intent intent)
        {
            var completion = pendingCallback;
            var data = intent?.Data?.ToString();
            if (completion == null || data == null || !data.StartsWith(pendingCallbackUrl.OriginalString, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            pendingCallback = null;
            return completion.TrySetResult(new Uri(data));
        }

        private static async Task<Uri> FollowRedirects(Uri url, Uri callbackUrl)
        {
            using var handler = new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() };
            using var client = new HttpClient(handler);
            var current = url;
            for (var hop = 0; hop < MaxRedirects; hop++)
            {
                HttpResponseMessage response;
                try
                {
                    response = await client.GetAsync(current).ConfigureAwait(false);
                }
                catch (HttpRequestException ex)
                {
                    // The browser shows its error page and the user closes it.
                    throw new TaskCanceledException($"The browser could not load {current}: {ex.Message}", ex);
                }

                using (response)
                {
                    var location = response.Headers.Location;
                    if (location == null)
                    {
                        // The page wants the user; there is no one to sign in in this browser, so it gets closed.
                        throw new TaskCanceledException($"The browser stopped at {current} ({(int)response.StatusCode} {response.StatusCode}).");
                    }

                    current = location.IsAbsoluteUri ? location : new Uri(current, location);
                    if (current.OriginalString.StartsWith(callbackUrl.OriginalString, StringComparison.OrdinalIgnoreCase))
                    {
                        return current;
                    }
                }
            }

            throw new TaskCanceledException($"The browser gave up after {MaxRedirects} redirects.");
        }
    }

    public class WebAuthenticatorResult
    {
        public WebAuthenticatorResult(Uri uri)
        {
            // The parameters of the query, then of the fragment.
            var text = uri.OriginalString;
            var query = text.IndexOf('?');
            var fragment = text.IndexOf('#');
            if (query >= 0)
            {
                Add(fragment > query ? text.Substring(query + 1, fragment - query - 1) : text.Substring(query + 1));
            }

            if (fragment >= 0)
            {
                Add(text.Substring(fragment + 1));
            }
        }

        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();

        public string AccessToken => Get("access_token");

        public string RefreshToken => Get("refresh_token");

        public string IdToken => Get("id_token");

        public string Get(string key) => Properties.TryGetValue(key, out var value) ? value : null;

        private void Add(string parameters)
        {
            foreach (var pair in parameters.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                var equals = pair.IndexOf('=');
                var key = Uri.UnescapeDataString(equals < 0 ? pair : pair.Substring(0, equals));
                Properties[key] = equals < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(equals + 1));
            }
        }
    }

    /// <summary>The activity the browser's redirect to the callback URL opens: it completes the authentication and closes.</summary>
    public abstract class WebAuthenticatorCallbackActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            WebAuthenticator.OnResume(Intent);
            Finish();
        }
    }
}
