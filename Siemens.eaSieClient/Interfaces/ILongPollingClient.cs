using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Siemens.eaSieClient.Interfaces
{
    /// <summary>
    /// Defines an interface which provides access to <see cref="HttpClientHandler">clientHandler</see> for authorized request and a dedicated send method.
    /// </summary>
    public interface ILongPollingClient : IDisposable
    {
        /// <summary>
        /// The HttpClientHandler which holds authorized request information.
        /// </summary>
        HttpClientHandler HttpClientHandler { get; set; }

        /// <summary>
        /// Sends to the request URI and uses the authorization token given at HttpClientHandler.
        /// </summary>
        /// <param name="requestUri">the URI to send to.</param>
        /// <param name="cancellationTokenSource">the CancellationTokenSource</param>
        /// <returns>a Task which can be part of the continuation chain.</returns>
        Task SendAsync(Uri requestUri, CancellationTokenSource cancellationTokenSource);
    }
}
