/*
 * Requests OAuth client-credentials access tokens from an identity server and returns each token
 * with its absolute expiry time. InitAuthHelper must run first. It stores a lazily created
 * HttpClient for the configured authority, and every later token request reuses that client.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using IdentityModel.Client;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Siemens.eaSieClient.Common;
using Siemens.Welrator.eaSie.Core.Contracts;

namespace eaSieBackendAdminClient.CompManagement;

static class AuthHelper
{

    private const string GetTokenAPI = "connect/token";

    private static Lazy<HttpClient>? _sHttpClientFac;

    internal static void InitAuthHelper(IEasieHttpClientFactory clientFac, IOptions<ConnectionOptions> conf,
        ILogger logger)
    {
        // The factory is not called here. The client is created on the first token request.
        _sHttpClientFac = new Lazy<HttpClient>(() => clientFac.GetClient(conf.Value.Authority.ToString()));
    }

    public static async Task<(string token, DateTimeOffset expiresIn)> GetClientCredentialAuthTokenAsync
        (ConnectionOptions conf, SecretsConfiguration secConf, ILogger log)
    {
        if (conf is null)
        {
            throw new ArgumentNullException(nameof(conf));
        }

        if (secConf is null)
        {
            throw new ArgumentNullException(nameof(secConf));
        }

        var defaultRet = (token: string.Empty, expiresIn: DateTimeOffset.MinValue);

        try
        {
            log.LogDebug($"connecting to identity server {conf.Authority}");

            var httpClient = _sHttpClientFac!.Value;

            // The endpoint is built by plain string concatenation, so Authority must end with a
            // slash for connect/token to form its own path segment. The secret goes through
            // NetworkCredential and is read back from its Password property as a plain string.
            var tokenClient = new ClientCredentialsTokenRequest
            {
                Address = $"{conf.Authority}{GetTokenAPI}",
                ClientId = secConf.ApiName,
                ClientSecret = new System.Net.NetworkCredential(string.Empty, secConf.ApiClientSecret).Password,
                Scope = secConf.ApiScope
            };

            var tokenResponse = await httpClient.RequestClientCredentialsTokenAsync(tokenClient).ConfigureAwait(false);

            // An error response is logged and mapped to an empty token with
            // DateTimeOffset.MinValue. The catch below returns the same pair.
            if (tokenResponse.IsError)
            {
                log.LogError(tokenResponse.Error);
                return defaultRet;
            }

            // ExpiresIn is in seconds, so a value of 3600 gives an expiry one hour after now.
            var ret = DateTimeOffset.Now + TimeSpan.FromSeconds(tokenResponse.ExpiresIn);

            return (token: tokenResponse.AccessToken, expiresIn: ret);
        }
        catch (Exception ex) when (
        ex is MemberAccessException or
               MissingMemberException or
               InvalidOperationException or
               NotSupportedException)
        {
            log.LogError(@"AuthHelper::GetClientCredentialAuthTokenAsync failed to contact {authority}. Details: {ex}", conf.Authority, ex);
            return defaultRet;
        }
    }
}
