/*
 * Drives sign-in and sign-out through a connection service and turns its events into the
 * provider's own events. SignInAsync logs the target address and delegates to AttemptConnection,
 * which sets the login flag and raises SignIn only when ConnectAsync succeeds. LogOutAsync
 * disables reconnection before disconnecting, then clears the flag and raises SignOut.
 * Authentication requests, logout requests and login failures from the connection are forwarded.
 * An abort from the authenticator engine also clears the login flag.
 */
using eaSie.Interfaces;
using eaSieAppPlatforms.Interfaces;
using eaSieAppPlatforms;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;
using selnoVik;
using Xamarin.Forms;

namespace eaSie.Services
{
    /// <summary>
    ///     Handles all login specific aspects.
    /// </summary>
    public class LoginProvider : ILoginProvider
    {
        private bool hasValidLogin;

        private readonly IConnectionService connection;
        private readonly IAuthenticatorEngine authEngine;
        private readonly ILogger logger;

        /// <summary>
        /// A null connectSrv is rejected with ArgumentNullException. authEngine is used at once to
        /// subscribe to Aborted.
        /// </summary>
        public LoginProvider(IConnectionService connectSrv, IAuthenticatorEngine authEngine, ILogger log)
        {
            connection = connectSrv ?? throw new ArgumentNullException(nameof(connectSrv));
            this.authEngine = authEngine;
            this.authEngine.Aborted += AuthEngOnAborted;

            logger = log;

            // Login failures pass straight through as SignInError, keeping the original sender and
            // arguments.
            connection.LoginFailure += (sender, args) => SignInError?.Invoke(sender, args);
            connection.AuthenticationRequested += AuthenticationRequestedEvent;
            connection.LogoutRequested += LogoutRequestEvent;
        }

        /// <inheritdoc />
        public event EventHandler<EventArgs> Authenticate;

        /// <inheritdoc />
        public event EventHandler<SignInEventArgs> SignIn;

        /// <inheritdoc />
        public event EventHandler<EventArgs> OnSignOutStart;

        /// <inheritdoc />
        public event EventHandler<EventArgs> SignOut;

        /// <inheritdoc />
        public event EventHandler<ReportAppStateEventArgs> SignInError;

        /// <inheritdoc />
        public bool IsLoggedIn => hasValidLogin;

        /// <inheritdoc />
        public async Task<bool> SignInAsync(IUserSettings userSettings, IConnectionSettings connectionSettings, IBackendContext ctx, CancellationToken token)
        {
            logger?.LogInformation("LoginProvider Login to WELRATOR eaSie IP: {0}:{1}",
                                   connectionSettings?.ServerAddress,
                                   connectionSettings?.Port);

            return await AttemptConnection(userSettings, ctx, token);
        }

        /// <inheritdoc />
        public async Task LogOutAsync()
        {
            // don't try to reconnect after logout
            connection.DisableReconnect();
            // try to disconnect from server
            await connection.DisconnectAsync();

            logger?.LogInformation("LoginProvider Logout of WELRATOR eaSie");
            // The flag is cleared only after DisconnectAsync completes, so IsLoggedIn still
            // reports true while the disconnect is pending.
            hasValidLogin = false;

            OnSignOut();
        }

        /// <summary>
        /// Attempts the connection.
        /// </summary>
        /// <returns><c>true</c> if successfully connected, <c>false</c> otherwise .</returns>
        private async Task<bool> AttemptConnection(IUserSettings userSettings, IBackendContext ctx, CancellationToken token)
        {
            var success = await connection.ConnectAsync(token, ctx);

            // On failure nothing changes: the flag keeps its previous value and no event is
            // raised.
            if (success)
            {
                hasValidLogin = true;
                SignIn?.Invoke(this, new SignInEventArgs(userSettings.Name));
            }

            return success;
        }

        private void OnSignOut()
        {
            SignOut?.Invoke(this, EventArgs.Empty);
        }

        private void AuthenticationRequestedEvent(object sender, ReportAppStateEventArgs e)
        {
            // The authenticator is initialised before subscribers are told to authenticate.
            authEngine.InitAuthentication();
            OnAuthenticate();
        }

        private void OnAuthenticate()
        {
            // BeginInvokeOnMainThread queues the handlers on the UI thread and returns at once, so
            // listeners can update views.
            Device.BeginInvokeOnMainThread(() => 
                Authenticate?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// An aborted authentication counts as a sign-out, but DisconnectAsync is not called.
        /// </summary>
        private void AuthEngOnAborted(object sender, EventArgs e)
        {
            hasValidLogin = false;
            OnSignOut();
        }

        /// <summary>
        /// A server logout request only announces OnSignOutStart. The login flag and SignOut are
        /// left to LogOutAsync.
        /// </summary>
        private void LogoutRequestEvent(object sender, EventArgs e)
        {
            OnSignOutStart?.Invoke(this, e);
        }
    }
}
