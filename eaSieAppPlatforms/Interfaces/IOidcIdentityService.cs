/*
 * OpenID Connect sign-in and sign-out against the Authority. AuthenticateAsync reports the
 * authorize address and AuthorizeState through callbacks and returns Credentials. LogoutAsync
 * takes the identity token and a callback, with or without a string argument.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using eaSieAppPlatforms.Services;
using IdentityModel.OidcClient;

namespace eaSieAppPlatforms.Interfaces
{
    /// <summary>
    /// OpenID Connect client of the app.
    /// </summary>
    public interface IOidcIdentityService
    {
        Uri Authority { get; set; }

        Task<Credentials> AuthenticateAsync(Action<Uri> authorizeInitCallback, Action<AuthorizeState, bool> authorizeStateCallback, CancellationToken cancellationToken);

        Task<LogoutResult> LogoutAsync(string identityToken, Action callback, CancellationToken cancellationToken);

        Task<LogoutResult> LogoutAsync(string identityToken, Action<string> callback, CancellationToken cancellationToken);
    }
}
