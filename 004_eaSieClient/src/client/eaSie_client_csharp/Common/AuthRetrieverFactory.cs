using System;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Siemens.eaSieClient.Interfaces;
using Siemens.Welrator.eaSie.Core.Contracts;

namespace Siemens.eaSieClient.Common
{
    public class AuthRetrieverFactory : IAuthRetrieverFactory
    {
        public AuthRetrieverFactory(Func<IEasieHttpClientFactory, IOptions<ConnectionOptions>, SecretsConfiguration, ILogger, IAuthTokenProvider> createTokenProviderFn)
        {
        }
        public IAuthTokenProvider GetAuthRetriever(IEasieHttpClientFactory clientFac, IOptions<ConnectionOptions> conf, SecretsConfiguration secConf, ILogger logger)
        {
            return new AuthRetriever(clientFac, conf, secConf, logger);
        }
    }
}
