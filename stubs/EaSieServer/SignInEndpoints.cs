// The stand-in for the eaSie backend: its sign-in service (OpenID Connect, authorization code with PKCE, and client
// credentials): discovery, keys, authorize (no login form: it redirects at once with a code), token, userinfo, end session.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;

namespace EaSieServer
{
    public static class SignInEndpoints
    {
        public static void Map(WebApplication app)
        {
            app.MapGet("/.well-known/openid-configuration", (HttpRequest request) =>
            {
                var issuer = IssuerOf(request);
                return Results.Json(new Dictionary<string, object>
                {
                    ["issuer"] = issuer,
                    ["jwks_uri"] = issuer + "/.well-known/openid-configuration/jwks",
                    ["authorization_endpoint"] = issuer + "/connect/authorize",
                    ["token_endpoint"] = issuer + "/connect/token",
                    ["userinfo_endpoint"] = issuer + "/connect/userinfo",
                    ["end_session_endpoint"] = issuer + "/connect/endsession",
                    ["scopes_supported"] = new[] { "openid", "profile" },
                    ["claims_supported"] = new[] { "sub", "name", "preferred_username" },
                    ["grant_types_supported"] = new[] { "authorization_code", "client_credentials" },
                    ["response_types_supported"] = new[] { "code" },
                    ["response_modes_supported"] = new[] { "query" },
                    ["subject_types_supported"] = new[] { "public" },
                    ["id_token_signing_alg_values_supported"] = new[] { "RS256" },
                    ["code_challenge_methods_supported"] = new[] { "plain", "S256" },
                    ["token_endpoint_auth_methods_supported"] = new[] { "client_secret_basic", "client_secret_post" }
                });
            });

            app.MapGet("/.well-known/openid-configuration/jwks", (SignInService signIn) => Results.Json(signIn.JsonWebKeySet()));

            app.MapGet("/connect/authorize", (HttpRequest request, SignInService signIn) =>
            {
                var query = request.Query;
                string redirectUri = query["redirect_uri"], clientId = query["client_id"];
                if (string.IsNullOrEmpty(redirectUri) || string.IsNullOrEmpty(clientId) || query["response_type"] != "code")
                {
                    return Results.BadRequest(new { error = "invalid_request" });
                }

                var code = signIn.AddCode(new AuthorizationCode
                {
                    ClientId = clientId,
                    RedirectUri = redirectUri,
                    Nonce = query["nonce"],
                    Scope = query["scope"],
                    CodeChallenge = query["code_challenge"],
                    CodeChallengeMethod = query["code_challenge_method"],
                    UserName = signIn.UserFor(query["login_hint"]),
                    Expires = DateTimeOffset.UtcNow.AddMinutes(5)
                });
                var parameters = new Dictionary<string, string> { ["code"] = code, ["scope"] = query["scope"] };
                if (!string.IsNullOrEmpty(query["state"]))
                {
                    parameters["state"] = query["state"];
                }

                return Results.Redirect(QueryHelpers.AddQueryString(redirectUri, parameters));
            });

            app.MapPost("/connect/token", async (HttpRequest request, SignInService signIn) =>
            {
                var form = await request.ReadFormAsync();
                var (clientId, clientSecret) = ClientOf(request, form);
                switch (form["grant_type"].ToString())
                {
                    case "authorization_code":
                        var code = signIn.RedeemCode(form["code"], clientId, form["redirect_uri"], form["code_verifier"]);
                        if (code == null)
                        {
                            return Results.BadRequest(new { error = "invalid_grant" });
                        }

                        var userToken = signIn.IssueAccessToken(clientId, code.UserName, code.Scope);
                        return Results.Json(new Dictionary<string, object>
                        {
                            ["access_token"] = userToken.Token,
                            ["id_token"] = signIn.CreateIdentityToken(IssuerOf(request), code, userToken),
                            ["token_type"] = "Bearer",
                            ["expires_in"] = SignInService.TokenLifetimeSeconds,
                            ["scope"] = code.Scope
                        });
                    case "client_credentials":
                        if (!signIn.IsClient(clientId, clientSecret))
                        {
                            return Results.Json(new { error = "invalid_client" }, statusCode: StatusCodes.Status401Unauthorized);
                        }

                        var clientToken = signIn.IssueAccessToken(clientId, null, form["scope"]);
                        return Results.Json(new Dictionary<string, object>
                        {
                            ["access_token"] = clientToken.Token,
                            ["token_type"] = "Bearer",
                            ["expires_in"] = SignInService.TokenLifetimeSeconds,
                            ["scope"] = clientToken.Scope
                        });
                    default:
                        return Results.BadRequest(new { error = "unsupported_grant_type" });
                }
            });

            app.MapMethods("/connect/userinfo", new[] { "GET", "POST" }, (HttpRequest request, SignInService signIn) =>
            {
                var token = signIn.Authenticate(request);
                if (token?.Subject == null)
                {
                    // This answers 401 without the WWW-Authenticate header that RFC 6750 requires
                    // of a protected resource. The chat endpoints' filter does set that header.
                    return Results.Unauthorized();
                }

                return Results.Json(new { sub = token.Subject, name = token.UserName, preferred_username = token.UserName });
            });

            app.MapGet("/connect/endsession", (HttpRequest request, SignInService signIn) =>
            {
                signIn.EndSession(request.Query["id_token_hint"]);
                string redirectUri = request.Query["post_logout_redirect_uri"];
                if (string.IsNullOrEmpty(redirectUri))
                {
                    return Results.Text("Signed out.");
                }

                // The redirect goes to post_logout_redirect_uri as given, with no check against
                // URIs registered for the client. OpenID Connect RP-Initiated Logout requires such
                // a match before redirecting.
                return Results.Redirect(string.IsNullOrEmpty(request.Query["state"])
                    ? redirectUri
                    : QueryHelpers.AddQueryString(redirectUri, "state", request.Query["state"]));
            });
        }

        private static string IssuerOf(HttpRequest request)
        {
            return $"{request.Scheme}://{request.Host}";
        }

        /// <summary>
        /// The client's id and secret: from Basic authentication (form-encoded parts), else from the form.
        /// </summary>
        private static (string clientId, string clientSecret) ClientOf(HttpRequest request, IFormCollection form)
        {
            var header = request.Headers.Authorization.ToString();
            if (header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    var pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
                    var separator = pair.IndexOf(':');
                    if (separator > 0)
                    {
                        return (WebUtility.UrlDecode(pair.Substring(0, separator)), WebUtility.UrlDecode(pair.Substring(separator + 1)));
                    }
                }
                catch (FormatException)
                {
                    return (null, null);
                }
            }

            return (form["client_id"], form["client_secret"]);
        }
    }
}
