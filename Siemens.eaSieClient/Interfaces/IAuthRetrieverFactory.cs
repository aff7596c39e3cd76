using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Siemens.eaSieClient.Common;
using Siemens.Welrator.eaSie.Core.Contracts;

namespace Siemens.eaSieClient.Interfaces
{
    /// <summary>
    /// Interface for factory class implementation which returns an instance of an <see cref="IAuthTokenProvider">IAuthTokenProvider</see> 
    /// </summary>
    public interface IAuthRetrieverFactory
    {
        /// <summary>
        /// Factory method which returns an instance of an <see cref="IAuthTokenProvider">IAuthTokenProvider</see> 
        /// </summary>
        /// <param name="clientFac">an <see cref="IEasieHttpClientFactory">IEasieHttpClientFactory</see></param>
        /// <param name="conf">an <see cref="ConnectionOptions">IOptions&lt;ConnectionOptions&gt;</see></param>
        /// <param name="secConf">an <see cref="SecretsConfiguration">SecretsConfiguration</see></param>
        /// <param name="logger">an <see cref="ILogger">ILogger</see> </param>
        /// <returns>instance of an <see cref="IAuthTokenProvider">IAuthTokenProvider</see> </returns>
        IAuthTokenProvider GetAuthRetriever(IEasieHttpClientFactory clientFac, IOptions<ConnectionOptions> conf, SecretsConfiguration secConf, ILogger logger);
    }
}
