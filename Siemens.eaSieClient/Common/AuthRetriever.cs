/*
 * Supplies a client-credential access token, caching it on the ConnectionOptions instance and
 * fetching a new one only when none is stored or its expiry has passed. The constructor
 * initialises the static AuthHelper, which RetrieveAuthTokenAsync later relies on to fetch tokens.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Siemens.eaSieClient.Interfaces;
using Siemens.Welrator.eaSie.Core;
using Siemens.Welrator.eaSie.Core.Contracts;

namespace Siemens.eaSieClient.Common
{
    public class AuthRetriever : IAuthTokenProvider
    {
        private readonly ConnectionOptions config;
        private readonly SecretsConfiguration secrets;
        private readonly ILogger logger;

        public AuthRetriever(IEasieHttpClientFactory clientFac, IOptions<ConnectionOptions> config, SecretsConfiguration secConf, ILogger logger)
        {
            // config.Value is dereferenced right after, so a null wrapper or a null value is
            // rejected up front.
            if (config == null || config.Value == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            this.config = config.Value;
            secrets = secConf;
            this.logger = logger;
            eaSieBackendAdminClient.CompManagement.AuthHelper.InitAuthHelper(clientFac, config, logger);
        }

        public async Task<string> RetrieveAuthTokenAsync()
        {
            if (NeedsUpdatedToken())
            {
                (string tokenValue, DateTimeOffset validUntil) = await eaSieBackendAdminClient.CompManagement.AuthHelper.GetClientCredentialAuthTokenAsync(config, secrets, logger).ConfigureAwait(false);
                // Token and expiry are written into the options object itself, so anyone holding
                // this same ConnectionOptions instance sees the refreshed token.
                config.AccessToken = tokenValue;
                config.AccessTokenValidTill = validUntil;
            }
            return config.AccessToken;
        }

        private bool NeedsUpdatedToken()
        {
            // An empty token forces a fetch before the expiry is consulted, so the default
            // AccessTokenValidTill never decides alone.
            if (string.IsNullOrEmpty(config.AccessToken))
            {
                return true;
            }
            // The test is strictly greater, so a token whose expiry equals the current instant is
            // still reused.
            var needsUpdate = DateTimeOffset.Now > config.AccessTokenValidTill;
            logger?.LogDebug($"{nameof(NeedsUpdatedToken)} returns {needsUpdate}. ValidUntil is {config.AccessTokenValidTill}");
            return needsUpdate;
        }
    }
}
