/*
 * Declares the app's side of the backend connection: calls to connect, send messages, download
 * documents and manage the message stream. Its events report messages, keep-alives, login
 * failures, state changes and requests to authenticate or log out.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace eaSieAppPlatforms.Interfaces
{
    /// <summary>
    /// Connection of the app to the eaSie backend: sign-in, chat messages, documents and the message stream.
    /// </summary>
    public interface IConnectionService
    {
        event EventHandler<MessageEventArgs> MessageReceived;
        event EventHandler<EventArgs> AliveNotificationReceived;
        event EventHandler<ReportAppStateEventArgs> LoginFailure;
        event EventHandler<ReportAppStateEventArgs> ConnectionStateChanged;
        event EventHandler<ReportAppStateEventArgs> AuthenticationRequested;
        event EventHandler<EventArgs> LogoutRequested;

        /// <summary>
        /// The user settings, connection settings and backend context are reached through
        /// EaSieSettings.
        /// </summary>
        IEaSieSettings EaSieSettings { get; set; }

        /// <summary>
        /// The context can take the last backend error message of the attempt.
        /// </summary>
        Task<bool> ConnectAsync(CancellationToken token, IBackendContext context);

        Task DisconnectAsync();

        Task LogoutAsync();

        Task SendAsync(string chatMessage);

        Task<Tuple<string, string, string>> DownloadDocument(IMessage message);

        Task<bool> PingAsync();

        Task ReconnectToApi(CancellationToken token);

        void DisableReconnect();

        Task ResumeSseStreamAsync();

        Task DisconnectSseStreamAsync();

        Task UpdateNotificationPreference();

        /// <summary>
        /// Has the shape of an event handler for ReportAppStateEventArgs, so it can be subscribed
        /// directly to an event of that type.
        /// </summary>
        void OnLoginFaiure(object sender, ReportAppStateEventArgs connectionStateArgs);
    }
}
