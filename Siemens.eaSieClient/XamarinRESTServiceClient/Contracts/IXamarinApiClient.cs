using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Siemens.eaSieClient.Interfaces;
using Siemens.evviMex.ClientServices.Contracts;
using Siemens.evviMex.ClientServices.EventArguments;

namespace Siemens.Welrator.eaSie.XamarinRESTServiceClient.Contracts;

/// <summary>
/// The app's client of the eaSie backend's chat API.
/// </summary>
public interface IXamarinApiClient
{
    /// <summary>
    /// Raised for each keep-alive of the message stream.
    /// </summary>
    event EventHandler<ResponseReceivedEventArgs> AliveNotificationReceived;

    /// <summary>
    /// Raised for each answer received on the message stream.
    /// </summary>
    event EventHandler<ResponseReceivedEventArgs> ResponseReceived;

    /// <summary>
    /// Raised when the message stream was ended by the backend or failed.
    /// </summary>
    event EventHandler<SSEConnectionClosedEventArgs> SSEConnectionClosed;

    /// <summary>
    /// The user's access token, sent as bearer token with each call.
    /// </summary>
    string AccessToken { set; }

    /// <summary>
    /// The base address of the chat API, which the calls go to.
    /// </summary>
    string? BaseApiAddress { get; set; }

    /// <summary>
    /// Factory for the HTTP clients, the retry invoker and the long polling client used by the
    /// calls.
    /// </summary>
    IHttpHelperFactory HttpHelperFactory { get; }

    /// <summary>
    /// Creates a chat session unless the backend holds one with this id (Guid.Empty asks for a new one); the response holds a <see cref="ChatCommandResult"/>.
    /// </summary>
    Task<HttpResponseMessage> CreateChatSessionIfNotPresentAsync(Guid chatSessionId, CancellationToken cancellationToken);

    /// <summary>
    /// Posts a chat command to the session; the response holds a <see cref="ChatCommandResult"/> with the message id.
    /// </summary>
    Task<HttpResponseMessage> SendMessageAsync(Guid chatSessionId, ChatCommand chatCommand, int messageIndex, CancellationToken cancellationToken);

    /// <summary>
    /// Deletes the session at the backend. The response is not returned, so the outcome is unknown
    /// to the caller.
    /// </summary>
    Task TerminateChatSessionAsync(Guid chatSessionId, CancellationToken cancellationToken);

    /// <summary>
    /// Downloads a document of the session; with the ETag of a stored copy, an unchanged document gives 304 (Not Modified).
    /// </summary>
    Task<HttpResponseMessage> DownloadDocumentAsync(Guid chatSessionId, Guid documentId, string eTag);

    /// <summary>
    /// Listens to the session's message stream until it ends or is cancelled.
    /// </summary>
    Task ListenToIncomingMessages(Guid chatSessionId, CancellationTokenSource cancellationTokenSource);

    /// <summary>
    /// Sends a DELETE to the session's stream address to end the message stream. The response is
    /// not returned.
    /// </summary>
    Task StopSseStream(Guid chatSessionId, CancellationToken cancellationToken);
}
