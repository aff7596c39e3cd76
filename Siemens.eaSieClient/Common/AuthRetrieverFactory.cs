/*
 * Creates IAuthTokenProvider instances, either through an injected creation delegate or, when that
 * delegate is null, by constructing an AuthRetriever with the same four arguments.
 */
using System;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Siemens.eaSieClient.Interfaces;
using Siemens.Welrator.eaSie.Core.Contracts;

namespace Siemens.eaSieClient.Common
{
    public class AuthRetrieverFactory : IAuthRetrieverFactory
    {
        /// <summary>
        /// A null delegate is allowed and selects the default AuthRetriever path, letting callers
        /// substitute another provider without changing call sites.
        /// </summary>
        private readonly Func<IEasieHttpClientFactory, IOptions<ConnectionOptions>, SecretsConfiguration, ILogger, IAuthTokenProvider> createTokenProviderFn;

        public AuthRetrieverFactory(Func<IEasieHttpClientFactory, IOptions<ConnectionOptions>, SecretsConfiguration, ILogger, IAuthTokenProvider> createTokenProviderFn)
        {
            this.createTokenProviderFn = createTokenProviderFn;
        }
        public IAuthTokenProvider GetAuthRetriever(IEasieHttpClientFactory clientFac, IOptions<ConnectionOptions> conf, SecretsConfiguration secConf, ILogger logger)
        {
            return createTokenProviderFn != null
                ? createTokenProviderFn(clientFac, conf, secConf, logger)
                : new AuthRetriever(clientFac, conf, secConf, logger);
        }
    }
}
