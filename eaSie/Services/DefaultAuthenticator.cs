/*
 * Drives OIDC login and logout for the app: it points the identity service at an https authority
 * built from the current connection settings, runs the browser flow through callbacks, and turns
 * each stage into events, several of them raised on the main thread. While the browser step is
 * open, a named operation from the backend operation factory is started and waits on a semaphore
 * for up to 60 seconds; CompleteAuthentication or LogoutComplete later hands the browser result to
 * that operation. InitAuthentication must run before the start callback fires, since that callback
 * dereferences the stored operation without a null check. Credentials from a successful login are
 * kept until logout clears them.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using eaSieAppPlatforms;
using eaSieAppPlatforms.Interfaces;
using eaSieAppPlatforms.Services;
using IdentityModel.OidcClient;
using Microsoft.Extensions.Logging;
using Xamarin.Forms;
// ReSharper disable ExplicitCallerInfoArgument

namespace eaSie.Services
{
    public class DefaultAuthenticator : IAuthenticatorEngine
    {
        /// <summary>
        /// Key under which the login operation is registered in the factory; the same key removes
        /// it on failure, cancellation or logout.
        /// </summary>
        public static readonly string AuthenticationOperationName = "authenticationOp";
        public static readonly string LogoutOperationName = "logoutOp";
        private readonly IEaSieSettings _settings;
        private readonly IOidcIdentityService _oidcAuthService;
        private readonly ILogger logger;
        private readonly IBackendOperationFactory _backendOperationFac;

        /// <summary>
        /// Fetched by InitAuthentication; the browser callbacks start, cancel and complete it, and
        /// a failed login resets it to null.
        /// </summary>
        private IEaSieBackendAsyncOperation? _currAuthOperation;
        /// <summary>
        /// Set by InitLogout or by the manual-mode logout callback; LogoutComplete completes it and
        /// then removes it from the factory.
        /// </summary>
        private IEaSieBackendAsyncOperation? _currLogoutOperation;

        public event EventHandler<AuthenticationStartEventArgs>? AuthenticationInit;
        public event EventHandler<AuthenticationStartEventArgs>? AuthenticationStart;
        public event EventHandler<AuthBrowserResultDataEventArgs>? AuthenticationCompleted;
        public event EventHandler<LogoutStartEventArgs>? LogOutStart;
        public event EventHandler<EventArgs>? LoggedOut;
        public event EventHandler<EventArgs>? LogOutError;
        public event EventHandler<EventArgs>? Aborted;
        public event EventHandler<AuthenticationFeedbackEventArgs>? AuthenticationError;

        public DefaultAuthenticator(IEaSieSettings settings,
                                    IOidcIdentityService oidcAuthService,
                                    IBackendOperationFactory backendOperationFac,
                                    ILogger log)
        {
            this._settings = settings;
            this._oidcAuthService = oidcAuthService;
            this._backendOperationFac = backendOperationFac;
            this.logger = log;

        }

        public void InitAuthentication()
        {
            _currAuthOperation = _backendOperationFac.GetOrCreateOperation(AuthenticationOperationName);
        }

        public void InitLogout()
        {
            _currLogoutOperation = _backendOperationFac.GetOrCreateOperation(LogoutOperationName);
        }

        public async Task<bool> DoAuthenticationAsync(CancellationToken cancellationToken, IBackendContext? context)
        {
            if(Uri.TryCreate($"https://{_settings.CurConnectionSettings.ServerAddress}:{_settings.CurConnectionSettings.Port}",
                             UriKind.Absolute,
                             out var oidcAuthority))
            {
                _oidcAuthService.Authority = oidcAuthority;
            }

            // OnAuthenticationInit and OnAuthenticationStart are handed to the service as
            // callbacks; the start callback is where the backend operation begins waiting for the
            // browser result.
            AuthenticationCredentials = await _oidcAuthService.AuthenticateAsync(OnAuthenticationInit,
                                                                                 OnAuthenticationStart,
                                                                                 cancellationToken);

            // On failure the error text goes to the caller's context when one is given, listeners
            // get ConnectionNotEstablished, and the credentials and login operation are discarded,
            // so the next InitAuthentication creates a new operation.
            if(AuthenticationCredentials.IsError)
            {
                if(context is not null)
                {
                    context.LastBackendErrorMessage = AuthenticationCredentials.Error;
                }

                OnAuthenticationError(NetworkCodeEnum.ConnectionNotEstablished);
                logger.LogError("Failed to connect to IdentityServer. Details: " + AuthenticationCredentials.Error );
                AuthenticationCredentials = null;
                _backendOperationFac.RemoveOperation(AuthenticationOperationName);
                _currAuthOperation = null;
                return false;
            }

            return true;

        }

        /// <summary>
        /// Hands the browser's result data to the current login operation, then raises
        /// AuthenticationCompleted on the main thread.
        /// </summary>
        public void CompleteAuthentication(string resultData)
        {
            OnAuthenticationCompleted(resultData);
        }

        /// <summary>
        /// In manual mode the logout start callback sets the operation this completes; otherwise
        /// InitLogout must have set it.
        /// </summary>
        public void LogoutComplete(string resultData)
        {
            OnLoggedOut(resultData);
        }


        public async Task LogoutAsync()
        {
            // The login operation is dropped first, even when no credentials exist and nothing
            // else runs.
            _backendOperationFac.RemoveOperation(AuthenticationOperationName);

            if(_oidcAuthService != null && AuthenticationCredentials != null)
            {
                // On WPF the app opens the logout URL itself: the callback starts a logout
                // operation, and LoggedOut is raised later by LogoutComplete, not here.
                if(UseManualOidcClientMode)
                {
                    var logoutResult =
                        await _oidcAuthService.LogoutAsync(AuthenticationCredentials.IdentityToken,
                                                           OnLogoutStartManualOidcClientMode,
                                                           CancellationToken.None);
                    if(logoutResult.IsError)
                    {
                        logger?.LogError("Failed to connect to IdentityServer. Details: " + logoutResult.Error);
                        OnLogOutError();
                    }
                }
                else
                {
                    // Here the service handles the browser step itself, so success raises
                    // LoggedOut directly.
                    var logoutResult =
                        await _oidcAuthService.LogoutAsync(AuthenticationCredentials.IdentityToken,
                                                           OnLogoutStart,
                                                           CancellationToken.None);
                    if(logoutResult.IsError)
                    {
                        logger?.LogError("Failed to connect to IdentityServer. Details: " + logoutResult.Error);
                        OnLogOutError();
                    }
                    else
                    {
                        OnLoggedOut();
                    }
                }

                // Credentials are cleared whether logout succeeded or failed.
                AuthenticationCredentials = null;
            }
        }

        public Credentials? AuthenticationCredentials { get; set; }
        public Uri? AuthenticationUrl { get; set; }

        public bool UseManualOidcClientMode => (Device.RuntimePlatform == Device.WPF);

        public void Abort()
        {
            OnAborted();
        }

        private void OnAuthenticationInit(Uri? authority)
        {
            AuthenticationInit?.Invoke(this, new AuthenticationStartEventArgs(authority?.AbsoluteUri));
        }

        /// <summary>
        /// A cancelled browser step cancels and unregisters the operation and raises no start
        /// event; otherwise the operation starts waiting and AuthenticationStart fires on the main
        /// thread with the start URL.
        /// </summary>
        private void OnAuthenticationStart(AuthorizeState authState, bool isCancelled)
        {
            if(isCancelled)
            {
                _currAuthOperation!.CancelBackendOperation();
                _backendOperationFac.RemoveOperation(AuthenticationOperationName);
                return;
            }

            _currAuthOperation!
                .StartBackendOperation(AuthUiToBackendSyncOperation,
                                       CancellationToken.None);

            Device.BeginInvokeOnMainThread(() =>
                                           {
                                               AuthenticationUrl = new Uri(authState.StartUrl);
                                               AuthenticationStart?.Invoke(this, new AuthenticationStartEventArgs(authState.StartUrl, isCancelled));
                                           });
        }

        /// <summary>
        /// Body of the backend operation: it completes true when the signal is released, or false
        /// after 60 seconds.
        /// </summary>
        private Task AuthUiToBackendSyncOperation(SemaphoreSlim operationCompletedSignal)
        {
            return operationCompletedSignal.WaitAsync(TimeSpan.FromSeconds(60));
        }

        private void OnAuthenticationCompleted(string resultData)
        {
            _currAuthOperation!.CompleteBackendOperation(resultData);

            Device.BeginInvokeOnMainThread(() =>
                                           {
                                               AuthenticationCompleted?.Invoke(this, new AuthBrowserResultDataEventArgs()
                                                                                     {
                                                                                         BrowserResultData = resultData
                                                                                     });
                                           });
        }

        /// <summary>
        /// Non-manual logout has no URL for the UI to open, so listeners get the empty-URI
        /// argument.
        /// </summary>
        private void OnLogoutStart()
        {
            OnLogoutStart(LogoutStartEventArgs.EmptyUri);
        }

        /// <summary>
        /// Turns the end-session string into a Uri (which throws if it is not a valid absolute
        /// URI), starts the logout operation waiting, stores the URL in AuthenticationUrl and
        /// raises LogOutStart with it.
        /// </summary>
        private void OnLogoutStartManualOidcClientMode(string logoutArg)
        {
            var logoutUri = new Uri(logoutArg);
            _currLogoutOperation = _backendOperationFac.GetOrCreateOperation(LogoutOperationName);

            _currLogoutOperation
                .StartBackendOperation(AuthUiToBackendSyncOperation,
                                       CancellationToken.None);

            AuthenticationUrl = logoutUri;

            OnLogoutStart(new LogoutStartEventArgs(logoutUri));
        }

        private void OnLogoutStart(LogoutStartEventArgs logoutStartEvent)
        {
            Device.BeginInvokeOnMainThread(() =>
                                           {
                                               LogOutStart?.Invoke(this, logoutStartEvent);
                                           });
        }

        /// <summary>
        /// This overload touches no backend operation; it serves the non-manual path.
        /// </summary>
        private void OnLoggedOut()
        {
            LoggedOut?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Completes the logout operation with the browser result before unregistering it, then
        /// notifies listeners on the calling thread.
        /// </summary>
        private void OnLoggedOut(string resultData)
        {
            _currLogoutOperation!.CompleteBackendOperation(resultData);
            _backendOperationFac.RemoveOperation(LogoutOperationName);
            LoggedOut?.Invoke(this, EventArgs.Empty);
        }

        private void OnLogOutError()
        {
            LogOutError?.Invoke(this, EventArgs.Empty);
        }

        private void OnAuthenticationError(NetworkCodeEnum status)
        {
            AuthenticationError?.Invoke(this, new AuthenticationFeedbackEventArgs(status));
        }

        private void OnAborted()
        {
            Aborted?.Invoke(this, EventArgs.Empty);
        }
    }
}
