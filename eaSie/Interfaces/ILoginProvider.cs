/*
 * Declares the app's sign-in to the backend, which uses the user and connection settings and a
 * backend context. It also declares sign-out, and events for the steps and errors of both.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using eaSieAppPlatforms;
using eaSieAppPlatforms.Interfaces;

namespace eaSie.Interfaces
{
    /// <summary>
    ///     Signs the user in to the backend and out again.
    /// </summary>
    public interface ILoginProvider
    {
        event EventHandler<EventArgs> Authenticate;

        event EventHandler<SignInEventArgs> SignIn;

        event EventHandler<EventArgs> OnSignOutStart;

        event EventHandler<EventArgs> SignOut;

        event EventHandler<ReportAppStateEventArgs> SignInError;

        bool IsLoggedIn { get; }

        /// <summary>
        /// The token lets the caller cancel a sign-in that is under way.
        /// </summary>
        Task<bool> SignInAsync(IUserSettings userSettings, IConnectionSettings connectionSettings, IBackendContext ctx, CancellationToken token);

        Task LogOutAsync();
    }
}
