using System.Linq;
using System.Security.Claims;
using eaSieAppPlatforms.Services;
using IdentityModel.OidcClient;

namespace eaSieAppPlatforms.Extensions
{
    public static class LoginResultExtension
    {
        /// <summary>
        /// Credentials of a login: tokens and claims of the user, or the error.
        /// </summary>
        public static Credentials ToCredentials(this LoginResult loginResult)
        {
            // Null members become empty values, so callers need no null checks. A result without a
            // user gives no claims.
            return new Credentials
            {
                Claims = loginResult.User?.Claims ?? Enumerable.Empty<Claim>(),
                AccessToken = loginResult.AccessToken ?? string.Empty,
                IdentityToken = loginResult.IdentityToken ?? string.Empty,
                Error = loginResult.Error ?? string.Empty
            };
        }
    }
}
