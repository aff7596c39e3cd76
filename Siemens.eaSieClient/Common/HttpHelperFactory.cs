/*
 * Bundles what eaSie HTTP calls need: a client factory, a retry invoker, an optional auth token
 * provider and the connection options, plus helpers built on them. The constructor used decides
 * which helpers work: only the first creates a token provider, and only the first and third keep
 * the options that CreateBaseAddress reads. Callers build the base URI, fetch a bearer token, open
 * a long-polling stream with GetLongPollingClient and turn JSON responses into objects with
 * ConvertAsync.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Polly;
using Siemens.eaSieClient.Contracts;
using Siemens.eaSieClient.Interfaces;
using Siemens.Welrator.eaSie.Core.Contracts;

namespace Siemens.eaSieClient.Common
{
    /// <inheritdoc />
    public class HttpHelperFactory : IHttpHelperFactory
    {

        /// <summary>
        /// Set only by the first and third constructors; CreateBaseAddress reads its Value, so it
        /// needs a factory built by one of those.
        /// </summary>
        private readonly IOptions<ConnectionOptions> _httpConnectionConfig;
        private readonly ILogger _logger;

        /// <inheritdoc />
        public IEasieHttpClientFactory GetHttpClientFactory { get; }

        /// <inheritdoc />
        public IAuthTokenProvider? GetAuthTokenProvider { get; }

        /// <inheritdoc />
        public IEasieHttpRetryInvoker GetHttpRetryInvoker { get; }

        /// <summary>
        /// Initializes an instance of <see cref="HttpHelperFactory"/>.
        /// </summary>
        /// <param name="httpClientFactory">An instance of an <see cref="IEasieHttpClientFactory"/>.</param>
        /// <param name="authRetrieverFactory">An instance of an <see cref="IAuthRetrieverFactory"/>.</param>
        /// <param name="httpRetryInvoker">An instance of an<see cref="EasieHttpRetryInvoker" /> </param>
        /// <param name="httpConnectionConfig">An instance implementing <see cref="IOptions{ConnectionOptions}"/>, e.g. made up from config file.</param>
        /// <param name="apiDetailConfig">An instance of <see cref="SecretsConfiguration" />.</param>
        /// <param name="logger">The application's configured ILogger <see cref="ILogger" />.</param>
        /// <exception cref="ArgumentNullException">Thrown, if either of the parameters is null.</exception>
        public HttpHelperFactory(IEasieHttpClientFactory httpClientFactory,
            IAuthRetrieverFactory authRetrieverFactory,
            IEasieHttpRetryInvoker httpRetryInvoker,
            IOptions<ConnectionOptions> httpConnectionConfig, SecretsConfiguration apiDetailConfig,
            ILogger<IHttpHelperFactory> logger)
        {

            // Checked first so a missing options object fails at construction rather than when
            // CreateBaseAddress runs.
            if (httpConnectionConfig == null)
                throw new ArgumentNullException(nameof(httpConnectionConfig));

            GetHttpClientFactory = httpClientFactory;
            // A null retriever factory leaves GetAuthTokenProvider null, which makes
            // RetrieveAuthTokenAsync throw InvalidOperationException; otherwise the provider gets
            // the same client factory, options, secrets and logger.
            GetAuthTokenProvider = authRetrieverFactory?.GetAuthRetriever
                (httpClientFactory, httpConnectionConfig, apiDetailConfig, logger);

            GetHttpRetryInvoker = httpRetryInvoker;
            _httpConnectionConfig = httpConnectionConfig;
            _logger = logger;
        }

        /// <summary>
        /// Keeps neither connection options nor a token provider, so CreateBaseAddress and
        /// RetrieveAuthTokenAsync cannot succeed on it, while ConvertAsync and GetLongPollingClient
        /// need neither.
        /// </summary>
        public HttpHelperFactory(IEasieHttpClientFactory httpClientFactory,
            IEasieHttpRetryInvoker httpRetryInvoker,
            ILogger logger) // pure health status request
        {
            GetHttpClientFactory = httpClientFactory;
            GetHttpRetryInvoker = httpRetryInvoker;
            _logger = logger;
        }
        /// <summary>
        /// Keeps options but no token provider, so base addresses can be built while
        /// RetrieveAuthTokenAsync throws.
        /// </summary>
        public HttpHelperFactory(IEasieHttpClientFactory httpClientFactory,
            IEasieHttpRetryInvoker httpRetryInvoker,
            IOptions<ConnectionOptions> httpConnectionConfig, ILogger logger)
        {

            GetHttpClientFactory = httpClientFactory;
            GetHttpRetryInvoker = httpRetryInvoker;
            _httpConnectionConfig = httpConnectionConfig ??
                                    throw new ArgumentNullException(nameof(httpConnectionConfig));
            _logger = logger;
        }


        public string CreateBaseAddress()
        {
            var cfg = _httpConnectionConfig.Value;
            return cfg.InfrastructureScheme + "://"
                   + cfg.InfrastructureIp
                   + string.Format(":{0}/{1}", cfg.InfrastructurePort, cfg.InfrastructurePathPrefix);
        }

        /// <summary>
        /// Throws UriFormatException when the joined string is not a valid absolute URI, for
        /// example when the scheme or ip is empty.
        /// </summary>
        public Uri CreateBaseAddressUri()
        {
            return new Uri(CreateBaseAddress());
        }

        /// <summary>
        /// Creates a new client on each call, sharing this factory's logger; the returned object
        /// releases its HttpClientHandler in Dispose, so callers dispose it after polling ends.
        /// </summary>
        public ILongPollingClient GetLongPollingClient<T>(Action<T> receivedStreamObjectHandler, Action<T> receivedAliveNotificationHandler, Func<StreamReader, ILogger, global::eaSieClient.eaSieClient.Interfaces.ISseContext<T>> buildSseContext, string logMessageForReceivedStreamObj, string accessToken, CancellationToken cancellationToken)
        {
            return new LongPollingClient<T>(
                receivedStreamObjectHandler,
                receivedAliveNotificationHandler,
                buildSseContext,
                logMessageForReceivedStreamObj,
                accessToken,
                cancellationToken,
                _logger
            );
        }

        public async Task<string> RetrieveAuthTokenAsync()
        {
            // The null-coalescing throw is captured by the async method, so a missing provider
            // surfaces as a faulted task.
            return await (GetAuthTokenProvider?.RetrieveAuthTokenAsync()
                ?? throw new InvalidOperationException("No auth token provider: this factory was built without an auth retriever factory."));
        }

        public async Task<T> ConvertAsync<T>(HttpResponseMessage httpResponseMessage)
        {
            // Fresh options that match property names case-insensitively, so a JSON key text fills
            // a property named Text.
            return await ConvertAsync<T>(httpResponseMessage, new JsonSerializerOptions()
            {
                PropertyNameCaseInsensitive = true
            });
        }

        public async Task<T> ConvertAsync<T>(HttpResponseMessage httpResponseMessage, JsonSerializerOptions jsonSerializerOptions)
        {
            // A non-success status throws HttpRequestException before the body is read.
            httpResponseMessage?.EnsureSuccessStatusCode();
            return await JsonSerializer.DeserializeAsync<T>(
                await httpResponseMessage?.Content.ReadAsStreamAsync(),
                jsonSerializerOptions);
        }
    }
}
