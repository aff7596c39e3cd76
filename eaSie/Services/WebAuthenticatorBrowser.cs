/*
 * Adapts the platform web authenticator to the OIDC client's browser abstraction. InvokeAsync
 * opens the start URL and waits for the callback, then rebuilds the returned properties into a
 * redirect string the OIDC client can parse. Cancellation yields a UserCancel result rather than
 * an exception.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using IdentityModel.OidcClient.Browser;

namespace eaSie.Services
{
    /// <summary>
    /// Implementation of IBrowser interface for using the platform web authenticator as the user agent.
    /// </summary>
    /// <seealso cref="T:IdentityModel.OidcClient.Browser.IBrowser" />
    public class WebAuthenticatorBrowser : IBrowser
    {
        public async Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = default(CancellationToken))
        {
            var url = new Uri(options?.StartUrl);
            var callbackUrl = new Uri(options?.EndUrl);
            try
            {
                // Runs the authenticator through Device.InvokeOnMainThreadAsync and awaits its
                // properties.
                var authResult = await Device.InvokeOnMainThreadAsync(async () =>
                                 await WebAuthenticator.AuthenticateAsync(url, callbackUrl));

                return new BrowserResult
                {
                    Response = ToRawIdentityResponse(options?.EndUrl, authResult),
                };
            }
            catch (Exception ex) when (ex is TaskCanceledException || ex is OperationCanceledException)
            {
                // Only cancellation is caught here; any other exception reaches the caller.
                return new BrowserResult
                {
                    ResultType = BrowserResultType.UserCancel,
                    Error = ex.ToString()
                };
            }
        }

        private string ToRawIdentityResponse(string redirectPath, WebAuthenticatorResult result)
        {
            // Values are escaped, keys are not; properties code "a b" and state "x" give
            // EndUrl#code=a%20b&state=x.
            var parameters = result.Properties.Select(pair => pair.Key + "=" + Uri.EscapeDataString(pair.Value));
            string parameterStr = string.Join("&", parameters);

            return redirectPath + "#" + parameterStr;
        }
    }
}
