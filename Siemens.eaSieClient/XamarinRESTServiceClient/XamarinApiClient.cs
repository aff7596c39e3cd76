/*
 * Sends the chat API's REST calls and listens to a session's message stream. Paths are relative
 * templates filled in by Api and resolved against the HTTP client's base address. Session
 * creation, messages and deletions go through the base class's PostAsync and DeleteAsync. A
 * document download builds its own request so that it can carry the bearer token and an ETag. A
 * stream's answers and keep-alives come back as this client's events, and the shared counter
 * decides whether a stream's end is still reported.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Polly.CircuitBreaker;
using Siemens.eaSieClient.Common;
using Siemens.eaSieClient.Exceptions;
using Siemens.eaSieClient.Interfaces;
using Siemens.evviMex.ClientServices.Contracts;
using Siemens.evviMex.ClientServices.EventArguments;
using Siemens.Welrator.eaSie.Rest;
using Siemens.Welrator.eaSie.XamarinRESTServiceClient.Contracts;

namespace Siemens.Welrator.eaSie.XamarinRESTServiceClient;

/// <summary>
/// The app's client of the eaSie backend's chat API, at the base address the <see cref="IHttpHelperFactory"/> builds.
/// </summary>
public class XamarinApiClient : BaseClient, IXamarinApiClient
{
    /// <summary>
    /// Every template starts with the session id as {0}; for example, MessagesApi with index 3
    /// gives api/chat/sessions/{id}/messages?messageIndex=3.
    /// </summary>
    private const string ChatSessionApi = "api/chat/sessions/{0}";
    private const string MessagesApi = ChatSessionApi + "/messages?messageIndex={1}";
    private const string StreamApi = ChatSessionApi + "/stream";
    private const string DocumentApi = ChatSessionApi + "/documents/{1}";

    public event EventHandler<ResponseReceivedEventArgs>? AliveNotificationReceived;
    public event EventHandler<ResponseReceivedEventArgs>? ResponseReceived;
    public event EventHandler<SSEConnectionClosedEventArgs>? SSEConnectionClosed;

    // Counts the streams listened to; only the newest one's end is reported.
    private int streams;

    public XamarinApiClient(IHttpHelperFactory httpHelperFactory, ILogger<IXamarinApiClient> log)
        : base(httpHelperFactory, log)
    {
        BaseApiAddress = httpHelperFactory.CreateBaseAddress();
    }

    public Task<HttpResponseMessage> CreateChatSessionIfNotPresentAsync(Guid chatSessionId, CancellationToken cancellationToken)
    {
        return PostAsync(Api(ChatSessionApi, chatSessionId));
    }

    public Task<HttpResponseMessage> SendMessageAsync(Guid chatSessionId, ChatCommand chatCommand, int messageIndex, CancellationToken cancellationToken)
    {
        return PostAsync(Api(MessagesApi, chatSessionId, messageIndex), chatCommand);
    }

    public async Task TerminateChatSessionAsync(Guid chatSessionId, CancellationToken cancellationToken)
    {
        await DeleteAsync(Api(ChatSessionApi, chatSessionId)).ConfigureAwait(false);
    }

    public async Task StopSseStream(Guid chatSessionId, CancellationToken cancellationToken)
    {
        await DeleteAsync(Api(StreamApi, chatSessionId)).ConfigureAwait(false);
    }

    public async Task<HttpResponseMessage> DownloadDocumentAsync(Guid chatSessionId, Guid documentId, string eTag)
    {
        var request = Api(DocumentApi, chatSessionId, documentId);
        try
        {
            HttpResponseMessage? result = null;

            await HttpHelperFactory.GetHttpRetryInvoker.ExecuteAsync(async () =>
            {
                // A new request is built on each attempt, since HttpClient cannot send the same
                // HttpRequestMessage twice.
                using var requestMessage = new HttpRequestMessage(HttpMethod.Get, new Uri(client.BaseAddress!, request));
                requestMessage.Headers.Authorization = new AuthenticationHeaderValue("Bearer", AccessToken);
                // The tag must be in header form: a quoted value parses, but a bare one fails. The
                // request then goes out without If-None-Match, so the full document comes back.
                if (!string.IsNullOrEmpty(eTag) && EntityTagHeaderValue.TryParse(eTag, out var entityTag))
                {
                    requestMessage.Headers.IfNoneMatch.Add(entityTag);
                }

                // SendAsync does not throw on error statuses, so a 304 or 404 reaches the caller
                // as a response.
                result = await client.SendAsync(requestMessage).ConfigureAwait(false);
                return result!;
            }).ConfigureAwait(false);

            return result!;
        }
        catch (BrokenCircuitException ex)
        {
            // An open circuit makes no call; the path is logged and the exception is rethrown to
            // the caller.
            _logger?.LogCritical(ex, string.Format(CultureInfo.InvariantCulture, "Circuit error while downloading: {0}", request));
            throw;
        }
    }

    public async Task ListenToIncomingMessages(Guid chatSessionId, CancellationTokenSource cancellationTokenSource)
    {
        // The number is taken before connecting. If a first call gets 1 and a second gets 2 before
        // the first ends, the first call's end finds 2 and stays silent.
        var stream = Interlocked.Increment(ref streams);
        using var longPollingClient = HttpHelperFactory.GetLongPollingClient<ChatCommandAnswer>(
            answer => ResponseReceived?.Invoke(this, new ResponseReceivedEventArgs(answer)),
            answer => AliveNotificationReceived?.Invoke(this, new ResponseReceivedEventArgs(answer)),
            (reader, logger) => new SseContext<ChatCommandAnswer>(reader, logger),
            "Received chat answer",
            AccessToken!,
            cancellationTokenSource.Token);
        try
        {
            // Waits until the stream ends or fails.
            await longPollingClient.SendAsync(new Uri(client.BaseAddress!, Api(StreamApi, chatSessionId)), cancellationTokenSource)
                .ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is HttpRequestException or IOException or OperationCanceledException or
                                       EaSieSseReadDataException or AggregateException)
        {
            // These exceptions count as a normal end of the stream; any other exception leaves the
            // method without raising SSEConnectionClosed.
            _logger?.LogDebug(ex, string.Format(CultureInfo.InvariantCulture, "Message stream of session {0} ended.", chatSessionId));
        }

        // A stream ended by the backend, by a fault or by the caller is reported; one a newer stream replaced is not.
        if (stream == Volatile.Read(ref streams))
        {
            SSEConnectionClosed?.Invoke(this, new SSEConnectionClosedEventArgs(chatSessionId));
        }
    }

    /// <summary>
    /// Invariant culture keeps the message index in plain digits on any device locale.
    /// </summary>
    private static string Api(string format, params object[] args)
    {
        return string.Format(CultureInfo.InvariantCulture, format, args);
    }
}
