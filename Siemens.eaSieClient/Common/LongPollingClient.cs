/*
 * Opens a long-lived GET with a bearer token and feeds the streamed body to an SSE context built
 * by the caller, forwarding received objects and keep-alives to the caller's handlers. The
 * constructor only wires the reading step into a LongPollingAction; SendAsync opens the
 * connection, wraps the body in a StreamReader and runs that step until the stream ends or the
 * constructor's cancellation token fires. One HttpClientHandler, created in the constructor and
 * replaceable through its property, serves every SendAsync call until Dispose releases it.
 */
using IdentityModel.Client;
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Net.Http;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Siemens.eaSieClient.Interfaces;

namespace Siemens.eaSieClient.Common
{
    public class LongPollingClient<T> : ILongPollingClient, IDisposable
    {
        private readonly string _accessToken;
        private readonly ILogger _logger;

        /// <summary>
        /// Reading step run by SendAsync on each response; it captures the handlers, log text and
        /// cancellation token given to the constructor.
        /// </summary>
        private readonly LongPollingAction _longPollingAction;
        private bool _disposedValue;

        /// <summary>
        /// Reused across SendAsync calls because each HttpClient is created with disposeHandler
        /// false; Dispose releases whichever instance is set at that time.
        /// </summary>
        public HttpClientHandler HttpClientHandler { get; set; }

        public LongPollingClient(
         Action<T> receivedStreamObjectHandler, Action<T> receivedAliveNotificationHandler,
         Func<StreamReader, ILogger, global::eaSieClient.eaSieClient.Interfaces.ISseContext<T>> buildSseContext,
         string logMessageForReceivedStreamObj,
         string accessToken,
         CancellationToken cancellationToken,
         ILogger logger)
        {
            _accessToken = accessToken;
            _logger = logger;
            _longPollingAction = new LongPollingAction(
                async streamReader =>
                {
                    // A new SSE context per response, so the handlers subscribed below never pile
                    // up across calls.
                    var sseContext = buildSseContext(streamReader, _logger);
                    sseContext.SseObjectReceived += (sender, args) =>
                    {
                        if (receivedStreamObjectHandler != null)
                        {
                            // Objects equal to default(T), such as null for reference types, are
                            // logged as warnings instead of reaching the handler.
                            if (args != null && !Equals(args.SseObject, default(T)))
                            {
                                _logger?.LogInformation($"{logMessageForReceivedStreamObj} '{args.SseObject}'",
                                    new[] { args.SseObject });
                                receivedStreamObjectHandler(args.SseObject);
                            }
                            else
                            {
                                _logger?.LogWarning($"No content in received SSE object {typeof(T)}");
                            }
                        }
                    };

                    sseContext.SseStreamAlive += (sender, args) =>
                    {
                        if (receivedAliveNotificationHandler != null)
                        {
                            // Keep-alives without arguments still reach the handler, carrying
                            // default(T).
                            var tmp = default(T);
                            if (args != null)
                                tmp = args.SseObject;

                            receivedAliveNotificationHandler(tmp);
                        }
                    };

                    // Reading stops on the token captured at construction; the token source given
                    // to SendAsync governs only the request and the continuation.
                    await sseContext.Consume(cancellationToken).ConfigureAwait(false);
                    _logger?.LogInformation("Ended consuming SSE stream.");
                }
            );
            InitDefaultHttpClientHandler();
        }

        private void InitDefaultHttpClientHandler()
        {
            HttpClientHandler = new HttpClientHandler
            {
                // this property is true because i planed to use Windows Authentication
                UseDefaultCredentials = true
            };
            // Error-free certificates pass at once; any other case goes to
            // ServerCertificateCustomValidation, which logs details and returns false, so only
            // certificates without policy errors are accepted.
            HttpClientHandler.ServerCertificateCustomValidationCallback =
                (sender, certificate, chain, sslPolicyErrors) =>
                    sslPolicyErrors == SslPolicyErrors.None ||
                    ServerCertificateCustomValidation(sender as HttpRequestMessage, certificate, sslPolicyErrors);
        }

        public async Task SendAsync(Uri requestUri, CancellationTokenSource cancellationTokenSource)
        {
            using (var longPollClient = new HttpClient(HttpClientHandler, false))
            {
                longPollClient.SetBearerToken(_accessToken);

                // The request will hang for a LONG TIME.
                longPollClient.Timeout = TimeSpan.FromMilliseconds(Timeout.Infinite);

                var request = new HttpRequestMessage(HttpMethod.Get, requestUri);
                // ResponseHeadersRead returns once headers arrive, so the body is read as it
                // streams instead of being buffered to its end.
                using var response = await longPollClient
                    .SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationTokenSource.Token)
                    .ConfigureAwait(false);
                using var responseContentStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
                using var reader = new StreamReader(responseContentStream);
                // A faulted read rethrows its AggregateException from the continuation; if the
                // token source is cancelled before the continuation starts, awaiting throws
                // TaskCanceledException instead.
                await _longPollingAction.Invoke(reader)
                    .ContinueWith(r =>
                    {
                        if (r.IsFaulted)
                        {
                            throw r.Exception;
                        }
                    }, cancellationTokenSource.Token)
                    .ConfigureAwait(false);
            }
        }

        private bool ServerCertificateCustomValidation(
            HttpRequestMessage requestMessage,
            X509Certificate certificate,
            SslPolicyErrors sslErrors)
        {
            if (sslErrors != SslPolicyErrors.None)
            {
                // Log all SSL errors to be able to trace them properly as depending on the server certificate the
                // SSL validation may continue if not errors are present (please check return value at the method end).
                _logger?.LogDebug($@"SSL Problems: Requested URI: {requestMessage?.RequestUri}");
                _logger?.LogDebug(@"SSL Problems: Effective date: " + certificate?.GetEffectiveDateString());
                _logger?.LogDebug(@"SSL Problems: Exp date: " + certificate?.GetExpirationDateString());
                _logger?.LogDebug(@"SSL Problems: Issuer: " + certificate?.Issuer);
                _logger?.LogDebug(@"SSL Problems: Subject: " + certificate?.Subject);
                _logger?.LogError($@"SSL Errors: {sslErrors}");
            }

            // Returns false whenever errors exist, so this method only adds logging to the default
            // decision.
            return sslErrors == SslPolicyErrors.None;
        }

        #region IDisposable Support

        /// <summary>
        /// The flag makes repeated Dispose calls harmless; the handler is released only when
        /// disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    HttpClientHandler?.Dispose();
                }

                _disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
