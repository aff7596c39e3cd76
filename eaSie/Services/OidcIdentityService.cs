using eaSieAppPlatforms;
using eaSieAppPlatforms.Extensions;
using eaSieAppPlatforms.Interfaces;
using eaSieAppPlatforms.Services;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.IO;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using System.Net.Security;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using Xamarin.Forms;

namespace eaSie.Services
{
    /// <summary>
    /// Provide the option to connect via OpenId connect to any server and verify the credentials of the
    /// user via token.
    /// </summary>
    /// <seealso cref="IdentityModel.OidcClient.OidcClient" />
    /// <remarks>
    /// The code of this class is based completely on IdentityModel.OidcClient.OidcClient.
    /// This class summarizes the functionality of the three classes
    /// IdentityModel.OidcClient.AuthorizeClient, IdentityModel.OidcClient.RefreshTokenClient
    /// and IdentityModel.OidcClient.EndSessionClient and provides one simple interface
    /// for all the steps required to verify the credentials of a user, refresh the credentials
    /// and logout the user.
    /// It is the responsability of the user of this class to call these operations in
    /// the correct order.
    /// All methods provide a cancellation token to allow an abortion of the operation.
    /// </remarks>
    public class OidcIdentityService : IOidcIdentityService
    {
        private readonly string _clientId;
        private readonly string _redirectUrl;
        private readonly string _postLogoutRedirectUrl;
        private readonly string _scope;
        private readonly IBrowser _browser;
        private readonly ILogger _logger;
        private readonly HttpMessageHandler _handler;
        /// <summary>
        /// Passed as LoginRequest.BrowserTimeout, used only in the non-manual login path.
        /// </summary>
        private const int OidcBrowserTimeout = 10;

        /// <summary>
        /// Option values are read once here; when options is null they all stay null. The one
        /// handler built here is shared by every OidcClient created later.
        /// </summary>
        public OidcIdentityService(IOptions<OidcIdentityConnectionOptions> options, IBrowser browser, ILogger logger)
        {
            Authority = options?.Value.AuthorityUrl;
            _clientId = options?.Value.ClientId;
            _redirectUrl = options?.Value.RedirectPath;
            _postLogoutRedirectUrl = options?.Value.PostLogoutRedirectPath;
            _scope = options?.Value.Scope;
            _browser = browser;
            _logger = logger;

            var clientHandler = new HttpClientHandler();
            // Every back-channel request through this handler is checked by
            // ServerCertificateCustomValidation.
            clientHandler.ServerCertificateCustomValidationCallback += ServerCertificateCustomValidation;
            _handler = clientHandler;
        }

        /// <summary>
        /// Gets or sets the authority where requests will be sent to.
        /// </summary>
        /// <value>The authority.</value>
        public Uri Authority { get; set; }

        /// <summary>
        /// Start the authentication process by opening a browser prompt.
        /// </summary>
        /// <remarks>
        /// Opens a browser and navigates to an "authorization URL".
        /// Reads the "code" returned by the call back URL and uses it
        /// to call the end point to retrieves the access and (if available) refresh token.
        /// </remarks>
        /// <param name="authorizeInitCallback"></param>
        /// <param name="authorizeStateCallback"></param>
        /// <param name="cancellationToken">The cancellation token, used to abort the running operation.</param>
        /// <returns>Credentials instance (null in case of problems)</returns>
        public async Task<Credentials> AuthenticateAsync(Action<Uri> authorizeInitCallback, Action<AuthorizeState, bool> authorizeStateCallback, CancellationToken cancellationToken)
        {
            try
            {
                // Called before any client is built, with the authority in use at that moment.
                authorizeInitCallback.Invoke(Authority);

                LoginResult result;
                // Resolved on every call, so the mode is decided per login.
                IAuthenticatorEngine authEngine = DependencyService.Resolve<IAuthenticatorEngine>();
                OidcClient oidcClient = CreateOidcClient(Authority, _clientId, _scope, _redirectUrl,
                    _postLogoutRedirectUrl, _browser, _handler);
                // Manual mode splits login into prepare, browser and process steps, so the caller
                // gets the AuthorizeState before the browser opens. The flag is passed as false
                // here.
                if (authEngine.UseManualOidcClientMode)
                {
                    var authState = await oidcClient.PrepareLoginAsync(cancellationToken: cancellationToken);

                    authorizeStateCallback.Invoke(authState, false);

                    var browser = DependencyService.Resolve<IBrowser>();
                    var browserResult = await browser.InvokeAsync(
                        new BrowserOptions(authState.StartUrl, authState.RedirectUri), cancellationToken
                    );
                    result = await oidcClient.ProcessResponseAsync(
                        browserResult.Response, authState, cancellationToken: cancellationToken);
                }
                else
                {
                    result = await oidcClient.LoginAsync(
                        new LoginRequest() { BrowserTimeout = OidcBrowserTimeout },
                        cancellationToken);

                    // Called only after login completes. The flag is true when no access token
                    // came back, and the state carries only the authority as its start URL.
                    authorizeStateCallback.Invoke(new AuthorizeState() { StartUrl = Authority.AbsoluteUri },
                        result.AccessToken == null);
                }

                return result.ToCredentials();
            }
            catch (Exception ex) when (ex is InvalidOperationException ||
                                       ex is OperationCanceledException ||
                                       ex is TaskCanceledException
                                       || ex is NullReferenceException || ex is IOException)
            {
                return new Credentials { Error = ex.ToString() };
            }
        }

        /// <summary>
        /// Logout the user by using the given identity token.
        /// </summary>
        /// <param name="identityToken">The token to be used to perform the logout from the service.</param>
        /// <param name="callback"></param>
        /// <param name="cancellationToken">The cancellation token, used to abort the running operation.</param>
        public async Task<LogoutResult> LogoutAsync(string identityToken, Action callback,
            CancellationToken cancellationToken)
        {
            // A new client is built per operation, sharing the back-channel handler.
            OidcClient oidcClient = CreateOidcClient(Authority, _clientId, _scope, _redirectUrl,
                _postLogoutRedirectUrl, _browser, _handler);
            var logoutReq = new LogoutRequest
            {
                IdTokenHint = identityToken,
                BrowserDisplayMode = DisplayMode.Hidden
            };

            // The callback runs before the logout request starts.
            callback.Invoke();

            return await oidcClient.LogoutAsync(logoutReq, cancellationToken);
        }

        /// <summary>
        /// Logout the user by using the given identity token.
        /// </summary>
        /// <param name="identityToken">The token to be used to perform the logout from the service.</param>
        /// <param name="callback">The callback for showing a custom web view in case of non available default browser</param>
        /// <param name="cancellationToken">The cancellation token, used to abort the running operation.</param>
        public async Task<LogoutResult> LogoutAsync(string identityToken, Action<string> callback,
            CancellationToken cancellationToken)
        {
            var logoutReq = new LogoutRequest
            {
                IdTokenHint = identityToken,
                BrowserDisplayMode = DisplayMode.Hidden
            };

            OidcClient oidcClient = CreateOidcClient(Authority, _clientId, _scope, _redirectUrl,
                _postLogoutRedirectUrl, _browser, _handler);

            // Only InvalidOperationException becomes a LogoutResult carrying its message. The
            // callback receives the end-session URL before LogoutAsync runs.
            try
            {
                var startUrl = await oidcClient.PrepareLogoutAsync(logoutReq, cancellationToken);
                callback(startUrl);
                return await oidcClient.LogoutAsync(logoutReq, cancellationToken);
            }
            catch (InvalidOperationException ex)
            {
                // when default browser is not available this is a workaround to provide a webview (using callback) and let it work
                return new LogoutResult(ex.Message);
            }
        }

        private static OidcClient CreateOidcClient(Uri authority, string id, string scope, string redirect,
            string postLogoutRedirect, IBrowser browser, HttpMessageHandler backChannelHandler)
        {
            var alteredAuthority = authority.ToString();
            if (alteredAuthority.EndsWith(@"/", StringComparison.InvariantCultureIgnoreCase))
            {
                alteredAuthority = alteredAuthority.Substring(0, alteredAuthority.Length - 1);
            }

            var options = new OidcClientOptions
            {
                Authority = alteredAuthority,
                ClientId = id,
                Scope = scope,
                RedirectUri = redirect,
                PostLogoutRedirectUri = postLogoutRedirect,
                Browser = browser,
                BackchannelHandler = backChannelHandler
            };

            // Discovery results are accepted even when their issuer name or endpoint URLs do not
            // match the authority.
            options.Policy.Discovery.ValidateIssuerName = false;
            options.Policy.Discovery.ValidateEndpoints = false;

            return new OidcClient(options);
        }

        /// <summary>
        /// Provide the opportunity to verify the SSL problems.
        /// </summary>
        /// <param name="requestMessage">The request message.</param>
        /// <param name="certificate">The certificate.</param>
        /// <param name="chain">The certificate chain.</param>
        /// <param name="sslErrors">The SSL polity errors.</param>
        /// <returns>True if no problems were detected.</returns>
        private bool ServerCertificateCustomValidation(HttpRequestMessage requestMessage, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslErrors)
        {
            // Any policy error rejects the certificate. Details go to debug and the errors to
            // error level, and the null-conditional calls keep a missing logger or certificate
            // from throwing.
            if (sslErrors != SslPolicyErrors.None)
            {
                _logger?.LogDebug($"SSL Problems: Requested URI: {requestMessage?.RequestUri}");
                _logger?.LogDebug("SSL Problems: Effective date: " + certificate?.GetEffectiveDateString());
                _logger?.LogDebug("SSL Problems: Exp date: " + certificate?.GetExpirationDateString());
                _logger?.LogDebug("SSL Problems: Issuer: " + certificate?.Issuer);
                _logger?.LogDebug("SSL Problems: Subject: " + certificate?.Subject);
                _logger?.LogError($"SSL Errors: {sslErrors}");
            }

            return sslErrors == SslPolicyErrors.None;
        }
    }
}
