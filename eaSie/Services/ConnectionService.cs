/*
 * Manages the client's link to a chat backend. It authenticates through an authenticator engine,
 * creates a chat session through an API client, and turns that client's server-sent-event (SSE)
 * stream into this class's message, alive and connection-state events. ConnectAsync authenticates
 * and gives the API client its base address and access token. ConnectInternal then creates the
 * session under a one-permit semaphore, starts the listening task and attaches the handlers.
 * Failed sends, closed streams and pings go through CheckConnectionStatus into ReconnectToApi,
 * which waits ReconnectDelay after each failure and retries until it succeeds, reconnects are
 * disabled or the token is cancelled. The session id, the established flag and the replaceable
 * stream cancellation source are shared by all these paths, and SSE liveness is kept in the static
 * Models.Settings.ConnectionState.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using eaSie.Interfaces;
using eaSie.Models;
using eaSie.Resources;
using eaSie.ViewModels;
using eaSieAppPlatforms;
using eaSieAppPlatforms.Interfaces;
using eaSieAppPlatforms.Services;
using Siemens.eaSieClient.Exceptions;
using selnoVik;
using Microsoft.Extensions.Logging;
using Siemens.evviMex.ClientServices.Contracts;
using Siemens.evviMex.ClientServices.EventArguments;
using Siemens.Welrator.eaSie.XamarinRESTServiceClient.Contracts;
using Xam.Plugin.LocalNotifications.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace eaSie.Services
{
    public class ConnectionService : IConnectionService, IDisposable
    {
        private readonly IFileAccess fileAccess;
        private readonly IAuthenticatorEngine _authEng;
        private readonly AuthenticationViewModel _authViewModel;
        /// <summary>
        /// Pause in milliseconds between reconnect attempts in ReconnectToApi, so a backend that
        /// stays down is retried about every 2 seconds.
        /// </summary>
        private const int ReconnectDelay = 2000;
        private const int DownloadSecondsTimeout = 300;
        private readonly ILogger logger;
        private readonly Lazy<IXamarinApiClient> _apiClient;
        private readonly Lazy<ILoginProvider> _loginProvider;
        private readonly Lazy<IAppStateService> _stateService;
        /// <summary>
        /// Cleared only by DisableReconnect and set back to true after ConnectAsync connects; while
        /// false, CheckConnectionStatus and ReconnectToApi do nothing.
        /// </summary>
        private bool allowReconnect = true;
        /// <summary>
        /// Id of the current chat session. CreateChatSessionIfNotPresent replaces it with the id
        /// the backend returns, and send, download, stream stop and termination all use it.
        /// </summary>
        private Guid _chatSession;
        /// <summary>
        /// True between a successful ConnectInternal and a disconnect or a detected loss. The
        /// listener add and remove methods depend on it, so it must change only after their calls.
        /// </summary>
        private bool _connectionEstablished;
        /// <summary>
        /// Cancels the running SSE listening task. StopSseStreamAsync swaps it for a fresh source,
        /// so the next stream always starts with an uncancelled token.
        /// </summary>
        private CancellationTokenSource sseStreamCancellationToken = new CancellationTokenSource();
        /// <summary>
        /// One permit, so only one session creation runs at a time; ConnectInternal waits at most
        /// 500 ms for it.
        /// </summary>
        private readonly SemaphoreSlim mutex;

        public event EventHandler<MessageEventArgs> MessageReceived;
        public event EventHandler<EventArgs> AliveNotificationReceived;
        public event EventHandler<ReportAppStateEventArgs> LoginFailure;
        public event EventHandler<ReportAppStateEventArgs> ConnectionStateChanged;
        public event EventHandler<ReportAppStateEventArgs> AuthenticationRequested;
        public event EventHandler<EventArgs> LogoutRequested;

        public IEaSieSettings EaSieSettings { get; set; }

        public ConnectionService(IEaSieSettings settings, IFileAccess fileAccess, IAuthenticatorEngine authEng, AuthenticationViewModel authViewModel, ILogger log)
        {
            mutex = new SemaphoreSlim(1);
            logger = log;
            EaSieSettings = settings;
            this.fileAccess = fileAccess;
            _authEng = authEng;
            _authViewModel = authViewModel;
            // The three collaborators are resolved from the Xamarin.Forms DependencyService on
            // first use of .Value, not at construction.
            _apiClient = new Lazy<IXamarinApiClient>(() => Xamarin.Forms.DependencyService.Resolve<IXamarinApiClient>());
            _loginProvider = new Lazy<ILoginProvider>(() => Xamarin.Forms.DependencyService.Resolve<ILoginProvider>());
            _stateService = new Lazy<IAppStateService>(() => Xamarin.Forms.DependencyService.Resolve<IAppStateService>());
        }

        /// <summary>
        /// The outcome depends on the engine's current credentials. Credentials with an error
        /// report AuthenticationFailed and return false. Credentials that are present and valid
        /// report Undefined and return true without reconnecting. Missing credentials start a new
        /// authentication.
        /// </summary>
        public async Task<bool> ConnectAsync(CancellationToken token, IBackendContext context)
        {
            _authViewModel.AuthenticationStart();
            if (_authEng.AuthenticationCredentials != null && _authEng.AuthenticationCredentials.IsError)
            {
                OnConnectionStateChanged(ConnectionCodeEnum.AuthenticationFailed, string.Empty);
            }
            else if (_authEng.AuthenticationCredentials == null)
            {
                OnAuthenticateRequested();

                // After the authentication succeeds the method returns true even if the session
                // could not be opened. In that case CheckConnectionStatus keeps retrying first,
                // and the reported code stays ConnectionRestored rather than Connected.
                var result = await _authEng.DoAuthenticationAsync(token,context);

                if (result)
                {
                    var connectionCode = ConnectionCodeEnum.ConnectionRestored;
                    var accessToken = _authEng.AuthenticationCredentials?.AccessToken;
                    // Takes the value of the first claim of type "name" as the user's display
                    // name; it is null if no such claim exists.
                    EaSieSettings.CurUserSettings.Name = _authEng.AuthenticationCredentials?.Claims.Where(w => w.Type == "name").Select(s => s.Value).FirstOrDefault();
                    // The base address and access token must be set before ConnectInternal,
                    // because session creation calls the API client.
                    _apiClient.Value.BaseApiAddress = DependencyService.Resolve<Siemens.eaSieClient.Interfaces.IHttpHelperFactory>().CreateBaseAddress();
                    _apiClient.Value.AccessToken = accessToken;

                    if (await ConnectInternal(token))
                    {
                        Models.Settings.ConnectionState.SetSseState(true);
                        connectionCode = ConnectionCodeEnum.Connected;
                        allowReconnect = true;
                    }
                    else
                    {
                        // Passing false skips the ReconnectIsNecessary check, so it reconnects
                        // whenever allowReconnect is true. This await lasts until a retry succeeds
                        // or is stopped.
                        await CheckConnectionStatus(false, token);
                        // Turns a cancellation during the retries into an
                        // OperationCanceledException for the caller instead of reporting a state.
                        token.ThrowIfCancellationRequested();
                    }
                    OnConnectionStateChanged(connectionCode, string.Empty);
                    return true;
                }
                else
                {
                    // Does nothing unless a connection was established, because
                    // RemoveApiConnectionListeners returns early otherwise.
                    RemoveApiConnectionListeners();
                    // Forwards the backend's last error message, if a context was given, along
                    // with the localized failure text.
                    OnLoginFaiure(this, new ReportAppStateEventArgs(ConnectionCodeEnum.AuthenticationFailed, AppResources.AuthenticationFailed, context?.LastBackendErrorMessage));
                }
            }
            else
            {
                OnConnectionStateChanged(ConnectionCodeEnum.Undefined, string.Empty);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns whether a connection is established afterwards. If the semaphore cannot be taken
        /// within 500 ms, nothing is created, and the current _connectionEstablished value is
        /// returned as it stands.
        /// </summary>
        private async Task<bool> ConnectInternal(CancellationToken token)
        {
            var locked = false;
            try
            {
                // Only this local source with a 500 ms timeout bounds the wait; the caller's token
                // is not used for acquiring the semaphore.
                var cancellationTokenSource = new CancellationTokenSource(500);
                await mutex.WaitAsync(cancellationTokenSource.Token);
                locked = true;
            }
            catch (TaskCanceledException)
            {
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // another connect holds the lock and creates the session: this one leaves it to that one
                if (locked)
                {
                    try
                    {
                        // The stream is opened and the flag set only when the session call
                        // succeeds. OpenSseStream runs while the flag is still false, which lets
                        // AddApiConnectionListeners subscribe.
                        if (await CreateChatSessionIfNotPresent(_chatSession, token))
                        {
                            OpenSseStream();
                            _connectionEstablished = true;
                        }
                    }
                    finally
                    {
                        // Released in an inner finally so a thrown session or stream error cannot
                        // leave the semaphore held and block every later connect.
                        mutex.Release();
                    }
                }
            }

            return _connectionEstablished;
        }

        /// <summary>
        /// The stream stop, session termination and listener removal run only when connected, but
        /// LogoutRequested and the engine logout happen every time. The login provider is not
        /// called here, unlike in PureLogoutAsync.
        /// </summary>
        public async Task DisconnectAsync()
        {
            if (_connectionEstablished)
            {
                await StopSseStreamAsync();
                if (_apiClient.Value is { } client)
                {
                    try
                    {
                        // CancellationToken.None lets the termination finish even while the app is
                        // shutting the connection down. Only a broken Polly circuit is caught;
                        // other errors propagate.
                        await client.TerminateChatSessionAsync(_chatSession, CancellationToken.None);
                    }
                    catch (Polly.CircuitBreaker.BrokenCircuitException)
                    {
                        logger?.LogError($"Chat session {_chatSession} termination is unsuccessful because circuit is broken.");
                    }
                }

                RemoveApiConnectionListeners();
                _connectionEstablished = false;
            }
            OnLogoutRequest();
            await _authEng.LogoutAsync();
        }

        /// <summary>
        /// Clears the logged-in and auto-login flags and saves them through the app state service,
        /// then signs out of both the login provider and the authenticator engine.
        /// </summary>
        public async Task LogoutAsync()
        {
            var usSet = this.EaSieSettings.CurUserSettings;
            usSet.LoggedIn = false;
            usSet.AutoLogInEnabled = false;
            if (_stateService != null)
            {
                await _stateService.Value.SaveUser(usSet, true);
            }
            await PureLogoutAsync();
        }

        /// <summary>
        /// Sends a text command in the user's language. Only a broken-circuit exception is caught
        /// and logged; other exceptions reach the caller.
        /// </summary>
        public async Task SendAsync(string chatMessage)
        {
            try
            {
                var cancellationTokenSource = new CancellationTokenSource();
                var cancellationToken = cancellationTokenSource.Token;

                var cmd = new ChatCommand()
                {
                    CommandType = ChatCommandType.TextMsg,
                    ChatText = chatMessage,
                    ChatLanguage = EaSieSettings.CurUserSettings.Language
                };

                // Reconnects first only if reconnects are allowed and ConnectionState reports a
                // reconnect as necessary. When it does, the send waits for the whole retry loop.
                await CheckConnectionStatus(true);

                var result = await _apiClient.Value.SendMessageAsync(_chatSession, cmd, 0, cancellationToken);
                if (result.IsSuccessStatusCode)
                {
                    var resultmessage = await _apiClient.Value.HttpHelperFactory.ConvertAsync<ChatCommandResult>(result);
                    logger?.LogDebug($"Chat message {resultmessage.Id} is successfully posted to chatbot service.");
                }
                else if (result.StatusCode == HttpStatusCode.Unauthorized)
                {
                    logger?.LogDebug($"Failed to authenticate against chatbot api {result.RequestMessage.RequestUri}." +
                                     $" Details: Header WwwAuthenticate: {result.Headers.WwwAuthenticate}");
                    // A 401 response is treated as expired authentication: listeners learn of the
                    // failure, then both login layers are signed out.
                    OnConnectionStateChanged(ConnectionCodeEnum.AuthenticationFailed, string.Empty);
                    await PureLogoutAsync();
                }
                else
                {
                    logger?.LogError(new EaSieLogState(result.ReasonPhrase, LogCategory.NET));
                    OnConnectionStateChanged(ConnectionCodeEnum.ServiceCommunicationError, string.Empty);
                }
            }
            catch (Polly.CircuitBreaker.BrokenCircuitException bex)
            {
                logger?.LogError(new EaSieLogState($"Failed to send message: {bex.Message}"), bex);
            }
        }
        
        /// <summary>
        /// Decides whether to tear down and reconnect. A true argument also requires
        /// ConnectionState.ReconnectIsNecessary; false reconnects whenever allowReconnect is set.
        /// </summary>
        private async Task CheckConnectionStatus(bool useConnectionStateReconnectPeriod, CancellationToken token = default)
        {
            var checkBasicPrerequisitesForReconnect = allowReconnect;
            if (useConnectionStateReconnectPeriod)
            {
                checkBasicPrerequisitesForReconnect = checkBasicPrerequisitesForReconnect && Models.Settings.ConnectionState.ReconnectIsNecessary;
            }
            if (checkBasicPrerequisitesForReconnect)
            {
                Models.Settings.ConnectionState.SetSseState(false);
                // While the connection is on hold the UI is not told about the communication
                // error, but the reconnect still runs.
                if (Models.Settings.ConnectionState.IsConnectionOnHold == false) OnConnectionStateChanged(ConnectionCodeEnum.ServiceCommunicationError, string.Empty);
                // Must run before _connectionEstablished is cleared, since the removal method
                // returns early once the flag is false and the old handlers would stay attached.
                RemoveApiConnectionListeners();
            
                _connectionEstablished = false;

                // The linked token lets either a stream stop or the caller's token end the retry
                // loop. It links the source current at this moment, even if StopSseStreamAsync
                // later replaces the field.
                using var reconnectCancellation = CancellationTokenSource.CreateLinkedTokenSource(sseStreamCancellationToken.Token, token);
                await ReconnectToApi(reconnectCancellation.Token);
            }

        }

        /// <summary>
        /// Returns the tuple (local file path, document name, ETag). On any exception it logs,
        /// shows a notification and returns an empty path and ETag with the document id as the
        /// name.
        /// </summary>
        public async Task<Tuple<string, string, string>> DownloadDocument(IMessage message)
        {
            var documentStorageTask = GetDocumentStorageTask(message);
            var documentIdentifiers = new Tuple<Guid, Guid>(message.AdapterUuid, message.DocumentId);
            
            try
            {
                // ContinueWith with a state object gives a task of a task. The first await yields
                // the storage task and the second awaits the saved result, so download and storage
                // errors both reach the catch below.
                var storageTask = await _apiClient.Value.DownloadDocumentAsync(_chatSession, message.DocumentId, message.ETag).ContinueWith(documentStorageTask, documentIdentifiers);
                return await storageTask;
            }
            catch (Exception ex)
            {
                logger?.LogError($"Failed to download document. Details: {ex}");
                DependencyService.Resolve<INotificationService>()?.Notify(nameof(ConnectionService), AppResources.FailedToLoadFileMsg);
            }

            return new Tuple<string, string, string>(string.Empty, message.DocumentId.ToString(), string.Empty);
        }

        /// <summary>
        /// Sends an empty text message as a probe, which may trigger a reconnect, then reports the
        /// SSE flag that the event handlers keep up to date.
        /// </summary>
        public async Task<bool> PingAsync()
        {
            await SendAsync(string.Empty);
            return Models.Settings.ConnectionState.IsSseConnected;
        }

        /// <summary>
        /// Builds the continuation that stores a downloaded document. The adapter and document ids
        /// arrive through the ContinueWith state as a Tuple of two Guids.
        /// </summary>
        private Func<Task<HttpResponseMessage>, object, Task<Tuple<string, string, string>>> GetDocumentStorageTask(IMessage message)
        {
            return async (httpResponseTask, state) =>
            {
                var localFilePath = string.Empty;
                var documentIdentifiers = (Tuple<Guid, Guid>)state;
                var adapterId = documentIdentifiers.Item1;
                var documentId = documentIdentifiers.Item2;

                var fileName = documentId.ToString();
                var documentName = fileName;
                string eTag = string.Empty;

                if (httpResponseTask.IsFaulted)
                {
                    logger?.LogError($"Cannot store resource as file due to failed download: {httpResponseTask.Exception}");
                }

                // On a faulted download this await rethrows after the log line above, so the
                // exception ends up in DownloadDocument's catch.
                var response = await httpResponseTask;
                if (response.IsSuccessStatusCode)
                {
                    eTag = response.Headers.ETag.Tag;
                    var cdh = response.Content.Headers.ContentDisposition;

                    if (cdh != null)
                    {
                        fileName = cdh.FileName;
                    }

                    if (string.IsNullOrEmpty(fileName))
                    {
                        fileName = documentId.ToString();
                    }

                    // GetFileName removes any directory part from the server's name. For example,
                    // "docs/a.pdf" becomes "a.pdf" and is saved under
                    // "{adapterId}/{documentId}/a.pdf", so files of different documents cannot
                    // collide.
                    documentName = System.IO.Path.GetFileName(fileName);
                    fileName = $"{adapterId}/{documentId}/{documentName}";

                    using (new System.IO.MemoryStream())
                    {
                        byte[] buffer = await response.Content.ReadAsByteArrayAsync();
                        localFilePath = await fileAccess.SaveAsync(buffer, fileName);
                    }
                }
                else if (response.StatusCode == HttpStatusCode.NotModified)
                {
                    logger?.LogDebug("Do not download resource as it did not change: {0}:{1}", documentId, adapterId);
                    eTag = message.ETag;
                }
                else
                {
                    // Any other status returns an empty path and an empty ETag with the document
                    // id as the name.
                    logger?.LogError("Download of document did not succeed. Status is {0}", response.StatusCode);
                }

                return new Tuple<string, string, string>(localFilePath, documentName, eTag);
            };
        }

        /// <summary>
        /// Asks the backend to reuse or create a session for the given id and, on success, stores
        /// the id from the response. A 401 response signs the user out, and other failures are only
        /// logged, all returning false.
        /// </summary>
        private async Task<bool> CreateChatSessionIfNotPresent(Guid chatSessionId, CancellationToken token)
        {
            var sessionEstablished = false;

            try
            {
                var result = await _apiClient.Value.CreateChatSessionIfNotPresentAsync(chatSessionId, token);
                if (result.IsSuccessStatusCode)
                {
                    _chatSession = (await _apiClient.Value.HttpHelperFactory.ConvertAsync<ChatCommandResult>(result)).Id;
                    sessionEstablished = true;
                }
                else if (result.StatusCode == HttpStatusCode.Unauthorized)
                {
                    logger?.LogDebug($"Failed to authenticate against chatbot api {result.RequestMessage.RequestUri}." +
                                     $" Details: Header WwwAuthenticate: {result.Headers.WwwAuthenticate}");

                    OnConnectionStateChanged(ConnectionCodeEnum.AuthenticationFailed, string.Empty);
                    await PureLogoutAsync();
                }
                else
                {
                    logger?.LogError(new EaSieLogState(result.ReasonPhrase, LogCategory.NET));
                }
            }
            catch (Polly.CircuitBreaker.BrokenCircuitException bex)
            {
                logger?.LogError(exception: bex, message: "Failed to connect eaSie client API service.");
            }
            catch (NullReferenceException nre)
            {
                logger?.LogError(exception: nre, message: "Failed to connect eaSie client API service.");
            }

            return sessionEstablished;
        }

        /// <summary>
        /// Tries ConnectInternal once. After a failure it waits ReconnectDelay and calls itself
        /// again while allowReconnect stays true, so it returns only on success, on a disabled
        /// reconnect or on cancellation. Cancelling during the delay makes Task.Delay throw, which
        /// ends the loop with an exception.
        /// </summary>
        public async Task ReconnectToApi(CancellationToken token)
        {
            if (!allowReconnect || token.IsCancellationRequested)
            {
                return;
            }

            var succeededReconnect = false;
            try
            {
                succeededReconnect = await ConnectInternal(token);

                // ConnectionRestored is held back while the connection is on hold, matching the
                // suppressed error in CheckConnectionStatus.
                if (succeededReconnect == true && Models.Settings.ConnectionState.IsConnectionOnHold == false)
                {
                    OnConnectionStateChanged(ConnectionCodeEnum.ConnectionRestored, string.Empty);
                }
            }
            finally
            {
                if (!succeededReconnect && allowReconnect == true)
                {
                    await Task.Delay(ReconnectDelay, token);
                    await ReconnectToApi(token);
                }
            }
        }

        /// <summary>
        /// Stops future and pending retries, since ReconnectToApi checks the flag before each
        /// attempt and after each failure.
        /// </summary>
        public void DisableReconnect()
        {
            allowReconnect = false;
        }

        private void AddApiConnectionListeners()
        {
            if (_apiClient.Value is { } client)
            {

                // Subscribing only while the flag is false ties each subscription to one connect.
                // ConnectInternal sets the flag right after, so a repeated call does not add
                // duplicate handlers.
                if (!_connectionEstablished)
                {
                    client.AliveNotificationReceived += OnAliveNotificationReceived;
                    client.ResponseReceived += OnResponseReceived;
                    client.SSEConnectionClosed += OnSSEConnectionClosed;
                }
            }
        }

        private void RemoveApiConnectionListeners()
        {
            if (!_connectionEstablished)
            {
                return;
            }

            if (_apiClient.Value is { } client)
            {
                client.AliveNotificationReceived -= OnAliveNotificationReceived;
                client.ResponseReceived -= OnResponseReceived;
                client.SSEConnectionClosed -= OnSSEConnectionClosed;
            }
        }

        /// <summary>
        /// Starts the listening loop as a fire-and-forget task on the current cancellation source.
        /// The catch covers only errors thrown while scheduling it, not errors inside the running
        /// loop.
        /// </summary>
        private void OpenSseStream()
        {
            try
            {
                _ = Task.Run(async () =>
                {
                    logger?.LogDebug($"Listen to chatbot service for session {_chatSession}");
                    await _apiClient.Value.ListenToIncomingMessages(_chatSession, sseStreamCancellationToken);
                }, sseStreamCancellationToken.Token);

                AddApiConnectionListeners();
            }
            catch (Exception ex) when (ex is ObjectDisposedException or ArgumentNullException or TaskCanceledException)
            {
                logger?.LogError($"SSE stream has been closed. Details: {ex}", ex);
            }
        }

        /// <summary>
        /// Pings the backend and, if the SSE flag is still false, reconnects without the
        /// ReconnectIsNecessary check.
        /// </summary>
        public async Task ResumeSseStreamAsync()
        {
            var isConnected = await PingAsync();

            if (!isConnected)
            {
                await CheckConnectionStatus(false);
            }
        }

        public Task DisconnectSseStreamAsync()
        {
            return StopSseStreamAsync();
        }
        /// <summary>
        /// Cancels the running stream and installs a new source for the next OpenSseStream. It then
        /// asks the server to stop the stream but waits at most about 500 ms. Either way the SSE
        /// state is marked disconnected.
        /// </summary>
        private async Task StopSseStreamAsync()
        {
            try
            {
                /* See https://docs.microsoft.com/en-us/dotnet/standard/threading/cancellation-in-managed-threads?redirectedfrom=MSDN#cancelling-after-a-time-period
                   for more detailed information
                */
                if (sseStreamCancellationToken != null && !sseStreamCancellationToken.IsCancellationRequested)
                {
                    sseStreamCancellationToken.Cancel();
                    sseStreamCancellationToken = null;
                }

                // Also runs when the old source was already cancelled, so a fresh, uncancelled
                // source is always present afterwards.
                sseStreamCancellationToken = new CancellationTokenSource();

                /* There should not be the need to asynchronously wait for termination.
                 */
                var waitForTimeoutTask = Task.Delay(500, sseStreamCancellationToken.Token);
                var terminateSession = Task.Run(async () =>
                {
                    try
                    {
                        var timeout = new CancellationTokenSource(500);
                        await _apiClient.Value.StopSseStream(_chatSession, timeout.Token);
                    }
                    catch (Polly.CircuitBreaker.BrokenCircuitException)
                    {
                        logger?.LogError("Unable to stop SSE stream because of broken circuit.");
                    }
                });

                // WhenAny returns when either the 500 ms delay or the stop call finishes; the stop
                // call may still be running afterwards.
                await Task.WhenAny(waitForTimeoutTask, terminateSession);
            }
            finally
            {
                Models.Settings.ConnectionState.SetSseState(false);
            }
        }

        /// <summary>
        /// The engine logout is in a finally block so it still runs when the login provider's
        /// logout throws; that exception still propagates.
        /// </summary>
        private async Task PureLogoutAsync()
        {
            try
            {
                await _loginProvider.Value.LogOutAsync();
            }
            finally
            {
                await _authEng.LogoutAsync();
            }
        }

        /// <summary>
        /// Does no work and returns an already completed task.
        /// </summary>
        public Task UpdateNotificationPreference()
        {
            return Task.CompletedTask;
        }

        private void OnConnectionStateChanged(ConnectionCodeEnum detailCode, string msg)
        {
            ConnectionStateChanged?.Invoke(this, new ReportAppStateEventArgs(detailCode, msg));
        }

        private void OnAliveNotificationReceived(object sender, ResponseReceivedEventArgs e)
        {
            // Any alive message from the stream, notification or not, marks the SSE connection as
            // live before the event is forwarded.
            UpdateSseStatus();

            if (e.ChatCommandAnswer.IsNotification)
            {
                Models.Settings.ConnectionState.SetSseState(true);
            }
            AliveNotificationReceived?.Invoke(this, EventArgs.Empty);
        }

        private void OnResponseReceived(object sender, ResponseReceivedEventArgs e)
        {
            UpdateSseStatus();

            // Answers without text only refresh the SSE status; no message event is raised for
            // them.
            if (e?.ChatCommandAnswer == null || string.IsNullOrEmpty(e?.ChatCommandAnswer.ChatText))
            {
                return;
            }

            var msg = new Message(e.ChatCommandAnswer, this.EaSieSettings.CurUserSettings.Name, logger);
            MessageReceived?.Invoke(this, new MessageEventArgs(msg));
        }

        static void UpdateSseStatus()
        {
            Models.Settings.ConnectionState.SetSseState(true);
        }

        private void OnSSEConnectionClosed(object sender, SSEConnectionClosedEventArgs e)
        {
            logger?.LogDebug($"SSE connection is closed for session : {e.ChatRev}", new object[] { e.ChatRev });
            // The reconnect runs on the thread pool so the client's event handler returns without
            // waiting for the retry loop.
            _ = Task.Run(async () =>
            {
                await CheckConnectionStatus(false);
            });
        }

        public void OnLoginFaiure(object sender, ReportAppStateEventArgs connectionStateArgs)
        {
            LoginFailure?.Invoke(sender, connectionStateArgs);
        }

        private void OnAuthenticateRequested()
        {
            // An authentication request is reported with the AuthenticationFailed code and a fixed
            // message.
            AuthenticationRequested?.Invoke(this, new ReportAppStateEventArgs(ConnectionCodeEnum.AuthenticationFailed, "Authentication required."));
        }

        private void OnLogoutRequest()
        {
            LogoutRequested?.Invoke(this, EventArgs.Empty);
        }

        #region IDisposable Support

        private bool disposedValue;

        /// <summary>
        /// The flag makes repeated calls do nothing. Reading _apiClient.Value here resolves the
        /// client if it was never used, and only that client's specific connection exception type
        /// is caught and logged.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    try
                    {
                        (_apiClient.Value as IDisposable)?.Dispose();
                        this.sseStreamCancellationToken?.Dispose();
                    }
                    catch (EaSieClientConnectionExeptions cex)
                    {
                        logger?.LogError(new EaSieLogState("Unexpected exception while disposing Client-connection: " + cex.Message), cex);
                    }
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            // Ändern Sie diesen Code nicht. Fügen Sie Bereinigungscode in Dispose(bool disposing) weiter oben ein.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

    }
}
