using System.Net.Http;

namespace Siemens.Welrator.eaSie.Core.Contracts
{
    /// <summary>
    /// Easie http client factory.
    /// </summary>
    public interface IEasieHttpClientFactory
    {
        /// <summary>
        /// Gets the client.
        /// </summary>
        /// <returns>The client.</returns>
        /// <param name="baseApiAddress">Base API address.</param>
        HttpClient GetClient(string baseApiAddress);

        /// <summary>
        /// Gets or sets a value indicating whether Https connection
        /// without correct certificate are possible.
        /// </summary>
        /// <value><c>true</c> if allow unsafe connections; otherwise, <c>false</c>.</value>
        bool AllowUnsafeConnections { get; set; }
    }
}
