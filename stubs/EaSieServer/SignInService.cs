// The stand-in for the eaSie backend: the sign-in service's state: its signing key, the authorization codes and the
// access tokens it issued, and the clients allowed the client-credentials grant (setting EaSieServer:Clients:<id>=<secret>).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Configuration;

namespace EaSieServer
{
    /// <summary>
    /// A code handed to the browser at authorize and exchanged once for tokens.
    /// </summary>
    public class AuthorizationCode
    {
        public string ClientId { get; set; }
        public string RedirectUri { get; set; }
        public string Nonce { get; set; }
        public string Scope { get; set; }
        public string CodeChallenge { get; set; }
        public string CodeChallengeMethod { get; set; }
        public string UserName { get; set; }
        public DateTimeOffset Expires { get; set; }
    }

    /// <summary>
    /// An access token this server issued: to a user (Subject set) or to a client by its credentials.
    /// </summary>
    public class IssuedToken
    {
        public string Token { get; set; }
        public string ClientId { get; set; }
        public string Subject { get; set; }
        public string UserName { get; set; }
        public string Scope { get; set; }
        public DateTimeOffset Expires { get; set; }
    }

    public class SignInService
    {
        public const int TokenLifetimeSeconds = 3600;

        private readonly RSA signingKey = RSA.Create(2048);
        private readonly ConcurrentDictionary<string, AuthorizationCode> codes = new ConcurrentDictionary<string, AuthorizationCode>();
        private readonly ConcurrentDictionary<string, IssuedToken> tokens = new ConcurrentDictionary<string, IssuedToken>();
        private readonly IConfiguration configuration;

        public SignInService(IConfiguration configuration)
        {
            this.configuration = configuration;
            KeyId = WebEncoders.Base64UrlEncode(SHA256.HashData(signingKey.ExportRSAPublicKey())).Substring(0, 16);
        }

        public string KeyId { get; }

        /// <summary>
        /// The user signed in at authorize: the login hint, else the setting EaSieServer:UserName, else the account's name.
        /// </summary>
        public string UserFor(string loginHint)
        {
            return !string.IsNullOrWhiteSpace(loginHint) ? loginHint : configuration["EaSieServer:UserName"] ?? Environment.UserName;
        }

        public static string SubjectOf(string userName)
        {
            return new Guid(MD5.HashData(Encoding.UTF8.GetBytes(userName))).ToString();
        }

        public bool IsClient(string clientId, string clientSecret)
        {
            var secret = string.IsNullOrEmpty(clientId) ? null : configuration[$"EaSieServer:Clients:{clientId}"];
            return secret != null && CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(secret), Encoding.UTF8.GetBytes(clientSecret ?? string.Empty));
        }

        public string AddCode(AuthorizationCode code)
        {
            var value = RandomValue();
            codes[value] = code;
            return value;
        }

        /// <summary>
        /// Takes out a code that is unexpired and whose client, redirect address and PKCE verifier match (none while the
        /// setting EaSieServer:RefuseSignIn is true: the server refuses every sign-in).
        /// </summary>
        public AuthorizationCode RedeemCode(string value, string clientId, string redirectUri, string codeVerifier)
        {
            if (value == null || !codes.TryRemove(value, out var code) || code.Expires < DateTimeOffset.UtcNow ||
                configuration.GetValue<bool>("EaSieServer:RefuseSignIn") ||
                code.ClientId != clientId || code.RedirectUri != redirectUri)
            {
                return null;
            }

            if (!string.IsNullOrEmpty(code.CodeChallenge))
            {
                var expected = code.CodeChallengeMethod == "S256"
                    ? WebEncoders.Base64UrlEncode(SHA256.HashData(Encoding.ASCII.GetBytes(codeVerifier ?? string.Empty)))
                    : codeVerifier;
                if (expected != code.CodeChallenge)
                {
                    return null;
                }
            }

            return code;
        }

        public IssuedToken IssueAccessToken(string clientId, string userName, string scope)
        {
            var token = new IssuedToken
            {
                Token = RandomValue(),
                ClientId = clientId,
                Subject = userName == null ? null : SubjectOf(userName),
                UserName = userName,
                Scope = scope,
                Expires = DateTimeOffset.UtcNow.AddSeconds(TokenLifetimeSeconds)
            };
            tokens[token.Token] = token;
            return token;
        }

        /// <summary>
        /// The unexpired token this server issued that the request carries as bearer token, else null.
        /// </summary>
        public IssuedToken Authenticate(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();
            if (!header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            return tokens.TryGetValue(header.Substring(7).Trim(), out var token) && token.Expires > DateTimeOffset.UtcNow ? token : null;
        }

        /// <summary>
        /// Ends a user's sign-in: the access tokens issued to the subject of a valid identity token are withdrawn.
        /// </summary>
        public void EndSession(string identityToken)
        {
            var claims = ReadJwt(identityToken);
            if (claims != null && claims.TryGetValue("sub", out var subject))
            {
                foreach (var token in tokens.Values.Where(t => t.Subject == subject.GetString()))
                {
                    tokens.TryRemove(token.Token, out _);
                }
            }
        }

        public string CreateIdentityToken(string issuer, AuthorizationCode code, IssuedToken accessToken)
        {
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            var claims = new Dictionary<string, object>
            {
                ["iss"] = issuer,
                ["sub"] = accessToken.Subject,
                ["aud"] = code.ClientId,
                ["iat"] = now,
                ["nbf"] = now,
                ["exp"] = now + TokenLifetimeSeconds,
                ["auth_time"] = now,
                ["name"] = code.UserName,
                ["preferred_username"] = code.UserName,
                ["at_hash"] = WebEncoders.Base64UrlEncode(SHA256.HashData(Encoding.ASCII.GetBytes(accessToken.Token)).Take(16).ToArray())
            };
            if (!string.IsNullOrEmpty(code.Nonce))
            {
                claims["nonce"] = code.Nonce;
            }

            var header = new Dictionary<string, object> { ["alg"] = "RS256", ["typ"] = "JWT", ["kid"] = KeyId };
            var unsigned = WebEncoders.Base64UrlEncode(JsonSerializer.SerializeToUtf8Bytes(header)) + "." + WebEncoders.Base64UrlEncode(JsonSerializer.SerializeToUtf8Bytes(claims));
            var signature = signingKey.SignData(Encoding.ASCII.GetBytes(unsigned), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return unsigned + "." + WebEncoders.Base64UrlEncode(signature);
        }

        public object JsonWebKeySet()
        {
            var parameters = signingKey.ExportParameters(false);
            return new
            {
                keys = new[]
                {
                    new { kty = "RSA", use = "sig", alg = "RS256", kid = KeyId, n = WebEncoders.Base64UrlEncode(parameters.Modulus), e = WebEncoders.Base64UrlEncode(parameters.Exponent) }
                }
            };
        }

        private Dictionary<string, JsonElement> ReadJwt(string jwt)
        {
            var parts = jwt?.Split('.');
            if (parts == null || parts.Length != 3)
            {
                return null;
            }

            try
            {
                var valid = signingKey.VerifyData(Encoding.ASCII.GetBytes(parts[0] + "." + parts[1]), FromBase64Url(parts[2]), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                return valid ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(FromBase64Url(parts[1])) : null;
            }
            catch (Exception ex) when (ex is FormatException or JsonException)
            {
                return null;
            }
        }

        private static string RandomValue()
        {
            return WebEncoders.Base64UrlEncode(RandomNumberGenerator.GetBytes(32));
        }

        // Not WebEncoders.Base64UrlDecode: it skips white space and refuses set unused bits in the last character, so it
        // would read a token altered that way differently.
        private static byte[] FromBase64Url(string value)
        {
            var base64 = value.Replace('-', '+').Replace('_', '/');
            return Convert.FromBase64String(base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '='));
        }
    }
}
