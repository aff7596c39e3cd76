/*
 * Declares the sign-in and sign-out flow at the identity provider as calls and events. Init calls
 * open each flow, and CompleteAuthentication and LogoutComplete take the data handed back at its
 * end as a string. Events report the start, completion, abort and errors of each flow, and the
 * resulting tokens and claims are kept in AuthenticationCredentials.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using eaSieAppPlatforms.Services;

namespace eaSieAppPlatforms.Interfaces
{
    /// <summary>
    /// Sign-in and sign-out of the user at the identity provider.
    /// </summary>
    public interface IAuthenticatorEngine
    {
        event EventHandler<AuthenticationStartEventArgs> AuthenticationInit;
        event EventHandler<AuthenticationStartEventArgs> AuthenticationStart;
        event EventHandler<AuthBrowserResultDataEventArgs> AuthenticationCompleted;
        event EventHandler<LogoutStartEventArgs> LogOutStart;
        event EventHandler<EventArgs> LoggedOut;
        event EventHandler<EventArgs> LogOutError;
        event EventHandler<EventArgs> Aborted;
        event EventHandler<AuthenticationFeedbackEventArgs> AuthenticationError;

        /// <summary>
        /// Credentials hold the tokens, claims and error of a login, as ToCredentials builds them.
        /// </summary>
        Credentials AuthenticationCredentials { get; set; }

        Uri AuthenticationUrl { get; set; }

        bool UseManualOidcClientMode { get; }

        void InitAuthentication();

        void InitLogout();

        Task<bool> DoAuthenticationAsync(CancellationToken cancellationToken, IBackendContext context);

        void CompleteAuthentication(string resultData);

        void LogoutComplete(string resultData);

        Task LogoutAsync();

        void Abort();
    }
}
