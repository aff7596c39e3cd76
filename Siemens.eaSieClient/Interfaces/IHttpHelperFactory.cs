using System;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Siemens.Welrator.eaSie.Core.Contracts;

namespace Siemens.eaSieClient.Interfaces
{
    /// <summary>
    /// Interface for the the factory class implementation which returns an instance of <see cref="HttpHelper">HttpHelper</see>.
    /// </summary>
    public interface IHttpHelperFactory
    {
        /// <summary>
        /// Getter which returns an <see cref="IEasieHttpClientFactory">IEasieHttpClientFactory</see>.
        /// </summary>
        IEasieHttpClientFactory GetHttpClientFactory { get; }

        /// <summary>
        /// Getter which returns an IAuthTokenProvider.
        /// </summary>
        IAuthTokenProvider GetAuthTokenProvider { get; }

        /// <summary>
        /// Getter which returns an <see cref="IEasieHttpRetryInvoker">IEasieHttpRetryInvoker</see>.
        /// </summary>
        IEasieHttpRetryInvoker GetHttpRetryInvoker { get; }

        /// <summary>
        /// Creates the correct base address uri.
        /// </summary>
        /// <returns>the base address uri as string.</returns>
        string CreateBaseAddress();

        /// <summary>
        /// Creates the correct base address uri.
        /// </summary>
        /// <returns>the base address as <see cref="Uri">Uri</see> type. </returns>
        Uri CreateBaseAddressUri();

        /// <summary>
        /// Retrieves an auth token.
        /// </summary>
        /// <returns> the auth token as string.</returns>
        Task<string> RetrieveAuthTokenAsync();

        /// <summary>
        /// Returns a long polling client respecting the type T of the object to receive.
        /// </summary>
        /// <typeparam name="T">the type to receive.</typeparam>
        /// <param name="receivedStreamObjectHandler">an action which handles objects of type T.</param>
        /// <param name="receivedAliveNotificationHandler">an action which handles alive messages.</param>
        /// <param name="buildSseContext">an inline function parameter map to an <see cref="global::eaSieClient.eaSieClient.Interfaces.ISseContext{T}">Context Object</see> </param>
        /// <param name="logMessageForReceivedStreamObj">the log message for received objects.</param>
        /// <param name="accessToken">the authentication token.</param>
        /// <param name="cancellationToken">an instance of <see cref="CancellationToken">CancellationToken</see>.</param>
        /// <returns>an instance of a LongPolling client implementation.</returns>
        ILongPollingClient GetLongPollingClient<T>(
            Action<T> receivedStreamObjectHandler,
            Action<T> receivedAliveNotificationHandler,
            Func<StreamReader, ILogger, global::eaSieClient.eaSieClient.Interfaces.ISseContext<T>> buildSseContext,
            string logMessageForReceivedStreamObj,
            string accessToken,
            CancellationToken cancellationToken);

        /// <summary>
        /// Converts a HttpResponseMessage of type T to its representation type e.g. string.
        /// </summary>
        /// <typeparam name="T">The type to convert.</typeparam>
        /// <param name="httpResponseMessage">a HttpResponseMessage.</param>
        /// <returns>the converted object</returns>
        Task<T> ConvertAsync<T>(HttpResponseMessage httpResponseMessage);

        /// <summary>
        /// Converts a HttpResponseMessage of type T to its representation type e.g. string.
        /// </summary>
        /// <typeparam name="T">the type to convert.</typeparam>
        /// <param name="httpResponseMessage">a HttpResponseMessage.</param>
        /// <param name="jsonSerializerOptions">a JsonSerializerOptions</param>
        Task<T> ConvertAsync<T>(HttpResponseMessage httpResponseMessage, JsonSerializerOptions jsonSerializerOptions);
    }
}
