namespace eaSie.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Security;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;

    using EaSieServer;

    using Microsoft.Extensions.Logging.Abstractions;
    using Microsoft.Extensions.Options;

    using Newtonsoft.Json.Linq;

    using Siemens.eaSieClient;
    using Siemens.eaSieClient.Common;
    using Siemens.eaSieClient.Communication;
    using Siemens.eaSieClient.DataModel.DataStructures;
    using Siemens.eaSieClient.DataModel.RuntimeTelegram;
    using Siemens.eaSieClient.eaSieClient.eaSieCryptoHandler;
    using Siemens.eaSieClient.eaSieClient.eaSieLicenseChecker;
    using Siemens.eaSieClient.Interfaces;
    using Siemens.eaSieCryptoHandler;
    using Siemens.evviMex.ClientServices.Contracts;
    using Siemens.Welrator.eaSie.Core;
    using Siemens.Welrator.eaSie.Core.Contracts;
    using Siemens.Welrator.eaSie.Rest;
    using Siemens.Welrator.eaSie.XamarinRESTServiceClient;
    using Siemens.Welrator.eaSie.XamarinRESTServiceClient.Contracts;

    using Xunit;

    /// <summary>
    /// The backend stand-in, started once for the client tests, with one client allowed the client-credentials grant.
    /// </summary>
    public sealed class EaSieServerFixture : IAsyncLifetime
    {
        /// <summary>
        /// The only client the server is configured to accept; its secret is a fresh Guid for each
        /// fixture, so any other secret, such as "wrong", is refused.
        /// </summary>
        public const string ClientId = "eaSieAdapter";
        public readonly string ClientSecret = Guid.NewGuid().ToString("N");

        /// <summary>
        /// Set only in InitializeAsync, so Port, TokenProvider and ApiClient must not be used
        /// before it. Tests append paths such as "api/chat/sessions/..." directly to it, so they
        /// rely on it ending with a slash.
        /// </summary>
        public string BaseAddress { get; private set; }

        public int Port => new Uri(BaseAddress).Port;

        public async Task InitializeAsync()
        {
            // Port 0 lets the host pick a free port, and the returned address records the one it
            // took. The arguments register ClientId with ClientSecret and make keep-alives arrive
            // every second, which the stream tests wait for.
            BaseAddress = await EaSieServerHost.StartAsync(0, $"--EaSieServer:Clients:{ClientId}={ClientSecret}", "--EaSieServer:KeepAliveSeconds=1");
        }

        public Task DisposeAsync()
        {
            // Runs once, after every test of the class has finished.
            return EaSieServerHost.StopAsync(BaseAddress);
        }

        /// <summary>
        /// The token provider for this client and secret, on the given options (by default new ones naming this server).
        /// </summary>
        public IAuthTokenProvider TokenProvider(string secret, IOptions<ConnectionOptions> options = null)
        {
            // New options are made only when the caller passes none; TokenCachedUntilItExpires
            // passes its own so it can read and reset AccessTokenValidTill, which the provider
            // writes.
            options ??= Options.Create(new ConnectionOptions { Authority = new Uri(BaseAddress) });
            var secureSecret = new SecureString();
            // Copies the secret into the SecureString one character at a time, using AppendChar as
            // a method group.
            secret.ToList().ForEach(secureSecret.AppendChar);
            return new AuthRetrieverFactory(null).GetAuthRetriever(
                new EasieHttpClientFactory(true, NullLogger<IEasieHttpClientFactory>.Instance), options,
                new SecretsConfiguration(ClientId, "chat", secureSecret), NullLogger.Instance);
        }

        /// <summary>
        /// The REST client as DefaultDependencyService builds it.
        /// </summary>
        public XamarinApiClient ApiClient(string accessToken, IEasieHttpClientFactory clientFactory = null)
        {
            // The address is rebuilt from localhost and the fixture's port instead of being taken
            // from BaseAddress; CL_REST checks that the rebuilt address equals BaseAddress. The
            // default retry policies are what retry a 503 in ServerErrorIsRetriedButARefusalIsNot.
            // A passed clientFactory sends every request to a scripted handler instead of the
            // server.
            var helperFactory = new HttpHelperFactory(
                clientFactory ?? new EasieHttpClientFactory(true, NullLogger<IEasieHttpClientFactory>.Instance),
                new EasieHttpRetryMechanism(NullLogger<IEasieHttpRetryMechanism>.Instance).WithDefaultPolicies().Build(),
                Options.Create(new ConnectionOptions { InfrastructureIp = "localhost", InfrastructurePort = Port }),
                NullLogger<IHttpHelperFactory>.Instance);
            // The token set here is what goes out as the Bearer header, as
            // ServerErrorIsRetriedButARefusalIsNot asserts.
            return new XamarinApiClient(helperFactory, NullLogger<IXamarinApiClient>.Instance) { AccessToken = accessToken };
        }
    }

    /// <summary>
    /// IClassFixture shares one server across all tests in this class; IDisposable removes the
    /// per-test folder.
    /// </summary>
    public class ClientTests : IClassFixture<EaSieServerFixture>, IDisposable
    {
        /// <summary>
        /// Upper bound for every awaited event or task, so an event that never comes fails the test
        /// instead of hanging it.
        /// </summary>
        private static readonly TimeSpan Patience = TimeSpan.FromSeconds(30);
        private readonly EaSieServerFixture server;
        /// <summary>
        /// The field initializer runs for each test instance; CreateTempSubdirectory adds a unique
        /// suffix to the prefix, so tests never share a folder.
        /// </summary>
        private readonly string temporaryDirectory = Directory.CreateTempSubdirectory("eaSieClientTests").FullName;

        public ClientTests(EaSieServerFixture server)
        {
            this.server = server;
        }

        public void Dispose()
        {
            // Recursive, because tests leave files and nested folders in it.
            Directory.Delete(temporaryDirectory, true);
        }

        [Fact]
        public async Task CL_REST_ApiClientCreatesSessionSendsAndEndsItWithBearerToken()
        {
            var api = server.ApiClient(await server.TokenProvider(server.ClientSecret).RetrieveAuthTokenAsync());
            Assert.Equal(server.BaseAddress, api.HttpHelperFactory.CreateBaseAddress());

            var session = await NewSessionAsync(api);
            // Calling create again with the session's own id must return that same session instead
            // of making a new one.
            var again = await api.HttpHelperFactory.ConvertAsync<ChatCommandResult>(await api.CreateChatSessionIfNotPresentAsync(session.Id, CancellationToken.None));
            var sent = await api.SendMessageAsync(session.Id, new ChatCommand { CommandType = ChatCommandType.TextMsg, ChatText = "hello", ChatLanguage = "en" }, 0, CancellationToken.None);
            // After the session is terminated, the next send must be answered 404 and is not
            // converted, since its body is not a chat result.
            await api.TerminateChatSessionAsync(session.Id, CancellationToken.None);
            var afterEnd = await api.SendMessageAsync(session.Id, new ChatCommand { ChatText = "hello" }, 0, CancellationToken.None);

            Assert.NotEqual(Guid.Empty, session.Id);
            Assert.Equal(session.Id, again.Id);
            Assert.NotEqual(Guid.Empty, (await api.HttpHelperFactory.ConvertAsync<ChatCommandResult>(sent)).Id);
            Assert.Equal(HttpStatusCode.NotFound, afterEnd.StatusCode);
        }

        [Fact]
        public async Task CL_STREAM_ApiClientReceivesTheBotsAnswerAndKeepAlivesUntilTheStreamIsStopped()
        {
            // Every handler is attached before listening starts, so no event can be raised before
            // it is subscribed.
            var api = server.ApiClient(await server.TokenProvider(server.ClientSecret).RetrieveAuthTokenAsync());
            var session = await NewSessionAsync(api);
            // TrySetResult keeps only the first event: keep-alives keep coming every second, and
            // TrySetResult ignores later calls instead of throwing.
            var answer = new TaskCompletionSource<ChatCommandAnswer>();
            var alive = new TaskCompletionSource<ChatCommandAnswer>();
            var closed = new TaskCompletionSource<Guid>();
            api.ResponseReceived += (sender, e) => answer.TrySetResult(e.ChatCommandAnswer);
            api.AliveNotificationReceived += (sender, e) => alive.TrySetResult(e.ChatCommandAnswer);
            api.SSEConnectionClosed += (sender, e) => closed.TrySetResult(e.ChatRev);

            var listening = api.ListenToIncomingMessages(session.Id, new CancellationTokenSource());
            // The first keep-alive shows that the stream is open before the message goes out.
            await alive.Task.WaitAsync(Patience);
            await api.SendMessageAsync(session.Id, new ChatCommand { ChatText = "Grüße, buttons red green", ChatLanguage = "en" }, 0, CancellationToken.None);
            var received = await answer.Task.WaitAsync(Patience);
            // Stopping the stream on the server must end the listening task and raise
            // SSEConnectionClosed with the session id, which the last assertion checks.
            await api.StopSseStream(session.Id, CancellationToken.None);
            await listening.WaitAsync(Patience);

            Assert.Equal("You said: Grüße, buttons red green", received.ChatText);
            // The expected buttons are the message's words lowercased, without the comma and
            // without the word "buttons".
            Assert.Equal(new[] { "grüße", "red", "green" }, received.ChatActionButtons.Select(b => b.Content));
            Assert.Equal(session.Id, await closed.Task.WaitAsync(Patience));
        }

        [Fact]
        public async Task StreamReplacedByANewerOneEndsUnreportedAndOneStoppedByTheCallerIsReported()
        {
            var api = server.ApiClient(await server.TokenProvider(server.ClientSecret).RetrieveAuthTokenAsync());
            var session = await NewSessionAsync(api);
            // A semaphore counts keep-alives, so the test can wait for one from each stream in
            // turn, while the counter below records every closed report.
            using var alive = new SemaphoreSlim(0);
            var closedReported = 0;
            api.AliveNotificationReceived += (sender, e) => alive.Release();
            // Interlocked, because the event is raised on the stream's thread, not the test's.
            api.SSEConnectionClosed += (sender, e) => Interlocked.Increment(ref closedReported);
            var cancellation = new CancellationTokenSource();

            var replaced = api.ListenToIncomingMessages(session.Id, cancellation);
            Assert.True(await alive.WaitAsync(Patience));
            // A second listen on the same session, with the same cancellation source, replaces the
            // first stream; the replaced task must end without reporting a close, as checked after
            // the newer stream has sent a keep-alive.
            var newer = api.ListenToIncomingMessages(session.Id, cancellation);
            await replaced.WaitAsync(Patience);
            Assert.True(await alive.WaitAsync(Patience));
            Assert.Equal(0, closedReported);
            // Cancelling ends the newer stream, and that one end, stopped by the caller, must be
            // reported exactly once.
            cancellation.Cancel();
            await newer.WaitAsync(Patience);

            Assert.Equal(1, closedReported);
        }

        [Fact]
        public async Task LongPollingClientListensAgainAfterItsStreamEnded()
        {
            var token = await server.TokenProvider(server.ClientSecret).RetrieveAuthTokenAsync();
            var api = server.ApiClient(token);
            var session = await NewSessionAsync(api);
            using var alive = new SemaphoreSlim(0);
            // The callback releases the semaphore for each object read; the context factory tells
            // the client how to read the stream.
            using var longPollingClient = api.HttpHelperFactory.GetLongPollingClient<ChatCommandAnswer>(null, answer => alive.Release(),
                (reader, logger) => new SseContext<ChatCommandAnswer>(reader, logger), "received", token, CancellationToken.None);

            // Two rounds show that the same long-polling client can listen again after the server
            // stopped its first stream.
            foreach (var round in new[] { 1, 2 })
            {
                // Each round uses its own cancellation source, so stopping one round does not
                // cancel the next.
                var listening = longPollingClient.SendAsync(new Uri($"{server.BaseAddress}api/chat/sessions/{session.Id}/stream"), new CancellationTokenSource());
                Assert.True(await alive.WaitAsync(Patience));
                await api.StopSseStream(session.Id, CancellationToken.None);
                await listening.WaitAsync(Patience);
            }
        }

        [Fact]
        public async Task DocumentDownloadGivesItsNameAndETagThenNotModifiedForThatETag()
        {
            var api = server.ApiClient(await server.TokenProvider(server.ClientSecret).RetrieveAuthTokenAsync());
            var session = await NewSessionAsync(api);
            var answer = new TaskCompletionSource<ChatCommandAnswer>();
            api.ResponseReceived += (sender, e) => answer.TrySetResult(e.ChatCommandAnswer);
            var cancellation = new CancellationTokenSource();
            var listening = api.ListenToIncomingMessages(session.Id, cancellation);
            await api.SendMessageAsync(session.Id, new ChatCommand { ChatText = "document manual" }, 0, CancellationToken.None);
            var document = (await answer.Task.WaitAsync(Patience)).Document;
            // Listening is cancelled and awaited before the downloads, so they run without an open
            // stream.
            cancellation.Cancel();
            await listening.WaitAsync(Patience);
            // The document id is the last '/'-separated segment of the URI the answer gives.
            var documentId = Guid.Parse(document.DocumentUriDetails.Split('/').Last());

            var download = await api.DownloadDocumentAsync(session.Id, documentId, null);
            // Sending back the ETag of the first download must give 304 Not Modified instead of
            // the content.
            var unchanged = await api.DownloadDocumentAsync(session.Id, documentId, download.Headers.ETag.Tag);

            Assert.Equal("manual.txt", document.FileName);
            Assert.Equal("manual.txt", download.Content.Headers.ContentDisposition.FileName);
            Assert.Contains("document manual", await download.Content.ReadAsStringAsync());
            Assert.Equal(HttpStatusCode.NotModified, unchanged.StatusCode);
        }

        [Fact]
        public async Task CallsWithATokenTheServerDidNotIssueAreRefused()
        {
            // A token the server never issued must be refused with 401 before any session is
            // created.
            var api = server.ApiClient("not-issued-here");

            var result = await api.CreateChatSessionIfNotPresentAsync(Guid.Empty, CancellationToken.None);

            Assert.Equal(HttpStatusCode.Unauthorized, result.StatusCode);
        }

        [Theory]
        [InlineData(HttpStatusCode.ServiceUnavailable, 2, HttpStatusCode.OK)]
        [InlineData(HttpStatusCode.Unauthorized, 1, HttpStatusCode.Unauthorized)]
        public async Task ServerErrorIsRetriedButARefusalIsNot(HttpStatusCode firstStatus, int expectedCalls, HttpStatusCode expectedStatus)
        {
            // With 503, the first call fails, the retry gets the handler's OK answer, and the
            // handler counts 2 calls. With 401, there is no retry, so it counts 1 call and 401
            // comes back.
            var handler = new ScriptedHandler(firstStatus);
            var api = server.ApiClient("token", new ScriptedClientFactory(handler));

            var result = await api.SendMessageAsync(Guid.NewGuid(), new ChatCommand { ChatText = "hello" }, 0, CancellationToken.None);

            Assert.Equal(expectedStatus, result.StatusCode);
            Assert.Equal(expectedCalls, handler.Calls);
            Assert.Equal("Bearer token", handler.Authorization);
        }

        [Fact]
        public async Task BaseClientTakesItsTokenBeforeItsAddressAndSendsItWithAGet()
        {
            var handler = new ScriptedHandler(HttpStatusCode.OK);
            // The token is set in the initializer, before BaseApiAddress is set on the next line;
            // the test checks that this order still yields the Bearer header on the GET.
            var client = new GettingClient(server.ApiClient("token", new ScriptedClientFactory(handler)).HttpHelperFactory) { AccessToken = "token" };
            client.BaseApiAddress = server.BaseAddress;

            await client.Get("api/chat/sessions");

            Assert.Equal("Bearer token", handler.Authorization);
        }

        [Fact]
        public async Task CL_TOKEN_ClientCredentialsTokenFromConnectTokenIsAcceptedByTheChatApi()
        {
            var token = await server.TokenProvider(server.ClientSecret).RetrieveAuthTokenAsync();

            var result = await server.ApiClient(token).CreateChatSessionIfNotPresentAsync(Guid.Empty, CancellationToken.None);

            Assert.Equal(HttpStatusCode.OK, result.StatusCode);
        }

        [Fact]
        public async Task TokenIsCachedUntilItExpiresAndAWrongSecretGetsNone()
        {
            var options = Options.Create(new ConnectionOptions { Authority = new Uri(server.BaseAddress) });
            // The provider shares these options with the test, so the test can see and change the
            // expiry the provider stores.
            var provider = server.TokenProvider(server.ClientSecret, options);

            var first = await provider.RetrieveAuthTokenAsync();
            var cached = await provider.RetrieveAuthTokenAsync();
            // Moving the stored expiry one second into the past makes the next call fetch a new
            // token instead of returning the cached one.
            options.Value.AccessTokenValidTill = DateTimeOffset.Now.AddSeconds(-1);
            var renewed = await provider.RetrieveAuthTokenAsync();

            Assert.Equal(first, cached);
            Assert.NotEqual(first, renewed);
            // After renewal, the stored expiry must lie more than 59 minutes ahead.
            Assert.True(options.Value.AccessTokenValidTill > DateTimeOffset.Now.AddMinutes(59));
            // A wrong secret yields an empty string, not an exception.
            Assert.Equal(string.Empty, await server.TokenProvider("wrong").RetrieveAuthTokenAsync());
        }

        [Fact]
        public async Task StreamFramesSplitAcrossReadsAndKeepAlivesAreToldApart()
        {
            var written = new MemoryStream();
            // UTF8Encoding(false) writes no byte order mark, so the output starts with the frame
            // marker asserted below; leaveOpen keeps the MemoryStream readable after the writer is
            // disposed, which flushes it.
            using (var writer = new StreamWriter(written, new UTF8Encoding(false), 1024, true))
            {
                var writing = new SseContext<ChatCommandAnswer>(writer, null);
                await writing.Stream(new ChatCommandAnswer { ChatText = "Grüße" });
                // An answer flagged IsNotification is written as a keep-alive and must come out
                // through SseStreamAlive, not SseObjectReceived.
                await writing.Stream(new ChatCommandAnswer { IsNotification = true });
                await writing.Stream(new ChatCommandAnswer { ChatText = "second" });
            }

            // Reading five bytes at a time splits each frame across reads, and can split the
            // two-byte UTF-8 encoding of "ü" as well.
            var reading = new SseContext<ChatCommandAnswer>(new StreamReader(new TricklingStream(written.ToArray())), null);
            var objects = new ConcurrentQueue<ChatCommandAnswer>();
            var alives = new ConcurrentQueue<ChatCommandAnswer>();
            reading.SseObjectReceived += (sender, e) => objects.Enqueue(e.SseObject);
            reading.SseStreamAlive += (sender, e) => alives.Enqueue(e.SseObject);

            // The returned count covers only the two data objects, not the keep-alive.
            var count = await reading.Consume(CancellationToken.None);

            Assert.StartsWith("###CHUNKLEN###", Encoding.UTF8.GetString(written.ToArray()));
            Assert.Equal(2, count);
            Assert.Equal(new[] { "Grüße", "second" }, objects.Select(o => o.ChatText));
            Assert.True(Assert.Single(alives).IsNotification);
        }

        [Fact]
        public async Task StreamWriteToAClosedConnectionFails()
        {
            var connection = new MemoryStream();
            var writing = new SseContext<ChatCommandAnswer>(new StreamWriter(connection), null);
            // The writer's connection is disposed before the first write, so Stream must throw
            // ObjectDisposedException instead of dropping the answer.
            connection.Dispose();

            await Assert.ThrowsAsync<ObjectDisposedException>(() => writing.Stream(new ChatCommandAnswer { ChatText = "lost" }));
        }

        [Fact]
        public void CL_TELEGRAM_MessageTelegramCarriesAnAttachedDocumentInItsSlots()
        {
            var path = Path.Combine(temporaryDirectory, "wire1.pdf");
            // The bytes 1, 2, 3 encode in Base64 as "AQID", the content expected in the third slot
            // checked below.
            File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
            var document = new DocumentRepresentation();
            document.SetFile(path);
            var settings = new AdapterSettings { ClientName = "client", eaSieComponentName = "component", eaSieComponentTyp = "Adapter", eaSieComponentSubTyp = "DocumentAdapter" };
            var requestId = Guid.NewGuid();

            var telegram = JObject.Parse(new RuntimeMessageTelegram(settings, requestId, "operator", document).ToJSonString());

            Assert.Equal(requestId, telegram["RequestID"].ToObject<Guid>());
            Assert.Equal("operator", (string)telegram["ComponentUser"]);
            Assert.Equal("RuntimeMessageTelegram", (string)telegram["TelegramType"]);
            // Slots 1 to 3 hold the name without its ending, the ending in upper case, and the
            // Base64 content.
            Assert.Equal(new[] { "wire1", "PDF", "AQID" }, telegram["Slots"].Skip(1).Take(3).Select(s => (string)s["Value"]));
        }

        /// <summary>
        /// Worked cases: "wire1.v2.pdf" splits at the last dot into "wire1.v2" and PDF; "manual"
        /// has no dot and "wire1.docx" an unsupported ending, so both throw and leave an empty name
        /// and INVALIDFILEFORMAT.
        /// </summary>
        [Theory]
        [InlineData("wire1.v2.pdf", "wire1.v2", EaSieSupportedFileFormats.PDF)]
        [InlineData("manual", "", EaSieSupportedFileFormats.INVALIDFILEFORMAT)]
        [InlineData("wire1.docx", "", EaSieSupportedFileFormats.INVALIDFILEFORMAT)]
        public void DocumentTakesTheEndingAfterTheLastDotAndRefusesAMissingOrUnsupportedOne(string name, string filename, EaSieSupportedFileFormats ending)
        {
            var path = Path.Combine(temporaryDirectory, name);
            File.WriteAllBytes(path, new byte[] { 1 });
            var document = new DocumentRepresentation();

            var error = Record.Exception(() => document.SetFile(path));

            // The test expects an EaSieFileException exactly when the expected ending is
            // INVALIDFILEFORMAT, and none otherwise.
            Assert.Equal(ending == EaSieSupportedFileFormats.INVALIDFILEFORMAT, error is EaSieFileException);
            // Comparing tuples checks the name and the ending in a single assertion.
            Assert.Equal((filename, ending), (document.Filename, document.FileEnding));
        }

        [Fact]
        public void CommandTelegramCarriesContentAndTheHashedPasswordAndMessageTelegramItsQualitySlot()
        {
            var settings = new AdapterSettings { ClientName = "client", eaSieComponentUser = "user", eaSieComponentPwd = "secret", eaSieUserLanguage = "en_US" };

            var command = JObject.Parse(new RuntimeCommandTelegram(settings, Guid.NewGuid(), "open valve", true).ToJSonString());
            var message = JObject.Parse(new RuntimeMessageTelegram(settings, Guid.NewGuid()) { Text = "done" }.ToJSonString());

            Assert.Equal("open valve", (string)command["Content"]);
            // The telegram carries the SHA-256 hex of the password, the same value that CL_CRYPTO
            // computes directly from "secret".
            Assert.Equal("f291df6bc1c6ba4bb0fa90ddfcb55d83e1655f4b84d0446a126da5471d4605b2", (string)command["ComponentUserPassword"]);
            Assert.Equal("done", (string)message["Text"]);
            // The quality is a number at the top level but a string in slot 4.
            Assert.Equal(50, (int)message["AnswerQuality"]);
            Assert.Equal("50", (string)message["Slots"][4]["Value"]);
        }

        [Fact]
        public async Task CL_IPC_ClientAndServerExchangeMessagesTwiceInARow()
        {
            // A random suffix keeps the channel name apart from any other run on the same machine.
            var channel = "eaSieTest" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var received = new ConcurrentQueue<string>();
            // The handler stores the raw message as received and answers "echo " with the text
            // parsed out of it.
            using var ipcServer = new IpcServer(channel) { MessageHandler = message => { received.Enqueue(message); return Task.FromResult("echo " + new IpcMessage(message).Message); } };
            ipcServer.Listen();

            var first = await SendOverPipe(channel, "one");
            // The second exchange shows that the server accepts a new connection after it has
            // answered the first.
            var second = await SendOverPipe(channel, "two");

            Assert.Equal("echo one", first);
            Assert.Equal("echo two", second);
            // What arrives is IpcMessage's serialized form, with the type 1 that SendOverPipe
            // passes.
            Assert.Equal(new[] { "one", "two" }.Select(text => new IpcMessage { MessageType = 1, Message = text }.ToString()), received);
        }

        [Fact]
        public void CL_CRYPTO_HashesCompareAndReconnectTokensValidate()
        {
            using var crypto = new CryptoHandler();
            var engine = new ReconnectTokenEngine();
            var salt = engine.GenerateNewRandomSalt();

            var wireToken = engine.GenerateTokenWithTimeStamp(engine.GenerateToken("client", "user", salt));
            // The token makes a round trip through the wire string and its byte array before it is
            // validated, as a receiver would handle it.
            var received = engine.GetTokenFromTimeStampToken(engine.ConvertTokenStringToByteArray(wireToken));

            Assert.Equal("f291df6bc1c6ba4bb0fa90ddfcb55d83e1655f4b84d0446a126da5471d4605b2", crypto.CalculateSHA256HashAsString("secret"));
            Assert.True(crypto.CompareBinaryHashes(crypto.CalculateSHA256Hash("secret"), crypto.CalculateSHA256Hash("secret")));
            Assert.True(engine.ValidateTokens("client", "user", salt, received));
            // Duration() makes the gap absolute, so a timestamp slightly ahead of UtcNow passes as
            // well.
            Assert.True((DateTime.UtcNow - engine.GetTimeStampFromToken(engine.ConvertTokenStringToByteArray(wireToken))).Duration() < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void DifferentHashesAndTokensOfAnotherUserOrSaltAreRejected()
        {
            using var crypto = new CryptoHandler();
            var engine = new ReconnectTokenEngine();
            var salt = engine.GenerateNewRandomSalt();
            var token = engine.GenerateToken("client", "user", salt);

            Assert.False(crypto.CompareStringHashes(crypto.CalculateSHA256HashAsString("secret"), crypto.CalculateSHA256HashAsString("Secret")));
            // A 16-byte prefix of the 32-byte SHA-256 hash must not compare equal to the full
            // hash.
            Assert.False(crypto.CompareBinaryHashes(crypto.CalculateSHA256Hash("secret"), crypto.CalculateSHA256Hash("secret").Take(16).ToArray()));
            Assert.False(engine.ValidateTokens("client", "other", salt, token));
            // A token is valid only for the user and the salt it was made with.
            Assert.False(engine.ValidateTokens("client", "user", engine.GenerateNewRandomSalt(), token));
        }

        [Fact]
        public void CL_LICENCE_DemoInstalledWithinThirtyDaysIsValidButNotLicensed()
        {
            // Creates the nested folder the checker looks for under the redirected local
            // application data, standing for the hidden files.
            Directory.CreateDirectory(Path.Combine(temporaryDirectory, "Siemens", "eaSie"));
            // Installed 26 days ago, so the demo is still inside its 30 days.
            using var checker = new LicenseChecker(new DemoRegistry(DateTime.UtcNow.AddDays(-26)), new TemporaryRootFileManager(temporaryDirectory));

            Assert.True(checker.CheckDemoVersionCorePackage());
            Assert.False(checker.CheckCorePackageLicensed());
            Assert.False(checker.CheckPCS7PackageLicensed());
        }

        [Theory]
        [InlineData(null, true)]
        [InlineData(31.0, true)]
        [InlineData(-1.0, true)]
        [InlineData(10.0, false)]
        public void DemoIsRefusedWithoutInstallDateAfterThirtyDaysWithClockSetBackOrWithoutHiddenFiles(double? daysSinceInstall, bool hiddenFilesPresent)
        {
            if (hiddenFilesPresent)
            {
                Directory.CreateDirectory(Path.Combine(temporaryDirectory, "Siemens", "eaSie"));
            }

            // A null day count becomes DateTime.MinValue, which stands for no install date. A
            // negative count, -1, puts the install date a day in the future, as with a clock set
            // back.
            var installed = daysSinceInstall.HasValue ? DateTime.UtcNow.AddDays(-daysSinceInstall.Value) : DateTime.MinValue;
            using var checker = new LicenseChecker(new DemoRegistry(installed), new TemporaryRootFileManager(temporaryDirectory));
            var expired = new ConcurrentQueue<DemoExpiredEventArgs>();
            checker.DemoExpireHandler += (sender, e) => expired.Enqueue(e);

            Assert.False(checker.CheckDemoVersionCorePackage());
            Assert.False(checker.CheckDemoPCS7Adapter());
            // Only the 31-day case must raise normal expiry, once for each of the two checks
            // above. For null, the lifted comparison null > 30 is false, so zero is expected.
            Assert.Equal(daysSinceInstall > 30 ? 2 : 0, expired.Count(e => e.Reason == ExpireReason.DemoExpiredNormally));
        }

        [Fact]
        public async Task RunningDemoRaisesExpiryWhenItsThirtyDaysAreOver()
        {
            Directory.CreateDirectory(Path.Combine(temporaryDirectory, "Siemens", "eaSie"));
            // Installed 30 days minus 3 seconds ago: the first check passes, and the running
            // checker must raise expiry about 3 seconds later, well inside Patience.
            using var checker = new LicenseChecker(new DemoRegistry(DateTime.UtcNow.AddDays(-30).AddSeconds(3)), new TemporaryRootFileManager(temporaryDirectory));
            var expired = new TaskCompletionSource<DemoExpiredEventArgs>();
            checker.DemoExpireHandler += (sender, e) => expired.TrySetResult(e);

            Assert.True(checker.CheckDemoVersionCorePackage());
            Assert.Equal(ExpireReason.DemoExpiredNormally, (await expired.Task.WaitAsync(Patience)).Reason);
        }

        [Fact]
        public void RegistryReaderRefusesOffWindows()
        {
            // The parameterless constructor uses the real registry reader, which is only checked
            // off Windows; on Windows the test asserts nothing.
            if (!OperatingSystem.IsWindows())
            {
                Assert.Throws<PlatformNotSupportedException>(() => new LicenseChecker());
            }
        }

        [Fact]
        public void CL_FILES_FileManagerHandlesFilesAndAdapterSettingsKeepOnlyThePasswordHash()
        {
            var files = new FileManager();
            var path = files.CombinePath(temporaryDirectory, "note.txt");
            files.CreateFile(path);
            File.WriteAllText(path, "eaSie");
            // Disposed at the end of the test; the password given is kept only as its hash.
            using var settings = new AdapterSettings { eaSieComponentPwd = "secret" };

            Assert.True(files.FileExists(path));
            Assert.Equal("eaSie", Encoding.UTF8.GetString(files.ReadAllBytes(path)));
            Assert.True(files.GetFileLastUpdateTime(path) >= files.GetFileCreationTime(path));
            files.DeleteFile(path);
            Assert.False(files.FileExists(path));
            Assert.Equal("f291df6bc1c6ba4bb0fa90ddfcb55d83e1655f4b84d0446a126da5471d4605b2", settings.ComponentUserPasswordHash);
            // The infrastructure address defaults to localhost when none is set.
            Assert.Equal("localhost", settings.InfrastructIp);
        }

        // A new chat session of the client.
        private static async Task<ChatCommandResult> NewSessionAsync(XamarinApiClient api) =>
            await api.HttpHelperFactory.ConvertAsync<ChatCommandResult>(await api.CreateChatSessionIfNotPresentAsync(Guid.Empty, CancellationToken.None));

        private static async Task<string> SendOverPipe(string channel, string text)
        {
            var response = new TaskCompletionSource<string>();
            // Send runs on a worker thread and reports through its callback, which completes the
            // task with the reply or with the error.
            _ = Task.Run(() => new IpcClient(channel).Send(1, text, (message, error) =>
            {
                if (error != null)
                {
                    response.TrySetException(error);
                }
                else
                {
                    response.TrySetResult(message);
                }
            }));
            // The awaited task fails after Patience if the callback is never called.
            return await response.Task.WaitAsync(Patience);
        }

        /// <summary>
        /// A registry holding no licence key and the given demo install date for every component.
        /// </summary>
        private sealed class DemoRegistry : IRegistryReader
        {
            /// <summary>
            /// One date answers every install-date query, and every licence query returns false, so
            /// only the demo path can pass.
            /// </summary>
            private readonly DateTime installed;

            public DemoRegistry(DateTime installed)
            {
                this.installed = installed;
            }

            public DateTime GetCoreInstallationDate() => installed;
            public DateTime GetPCS7AdapterInstallationDate() => installed;
            public DateTime GetNotificationAdapterInstallationDate() => installed;
            public DateTime GetPCS7PackageInstallation() => installed;
            public bool CheckLicensedModeOfCorePackage() => false;
            public bool CheckLicensePCS7Adapter() => false;
            public bool CheckLicenseNotificationAdapter() => false;
        }

        /// <summary>
        /// The library's FileManager with the user's local application data folder moved to a temporary folder.
        /// </summary>
        private sealed class TemporaryRootFileManager : IFileManager
        {
            /// <summary>
            /// The library's own file manager does the file work; this class only rewrites paths
            /// before passing them on.
            /// </summary>
            private readonly FileManager files = new FileManager();
            private readonly string localApplicationData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            private readonly string root;

            public TemporaryRootFileManager(string root)
            {
                this.root = root;
            }

            /// <summary>
            /// Combined paths are not mapped here, because each file method maps the path when it
            /// is used.
            /// </summary>
            public string CombinePath(params string[] paths) => files.CombinePath(paths);
            public bool FileExists(string filePath) => files.FileExists(Map(filePath));
            public void CreateFile(string filePath) => files.CreateFile(Map(filePath));
            public void HideFile(string filePath) => files.HideFile(Map(filePath));
            public void DeleteFile(string filePath) => files.DeleteFile(Map(filePath));
            public DateTime GetFileCreationTime(string filePath) => files.GetFileCreationTime(Map(filePath));
            public DateTime GetFileLastUpdateTime(string filePath) => files.GetFileLastUpdateTime(Map(filePath));
            public byte[] ReadAllBytes(string filePath) => files.ReadAllBytes(Map(filePath));

            /// <summary>
            /// A path under local application data gets its prefix swapped for the root. For
            /// example, with local data "/home/u/.local/share", the path "/home/u/.local/share/a/b"
            /// becomes root + "/a/b"; any other path is passed through unchanged.
            /// </summary>
            private string Map(string path) => path.StartsWith(localApplicationData, StringComparison.Ordinal) ? root + path.Substring(localApplicationData.Length) : path;
        }

        /// <summary>
        /// A stream handing out its bytes a few at a time, as a network stream does.
        /// </summary>
        private sealed class TricklingStream : MemoryStream
        {
            public TricklingStream(byte[] bytes) : base(bytes)
            {
            }

            /// <summary>
            /// Each of the four read overrides caps a read at 5 bytes, so the cap holds whichever
            /// of them the reader calls.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 5));

            public override int Read(Span<byte> buffer) => base.Read(buffer.Slice(0, Math.Min(buffer.Length, 5)));

            public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken) => base.ReadAsync(buffer, offset, Math.Min(count, 5), cancellationToken);

            public override ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken cancellationToken = default) => base.ReadAsync(buffer.Slice(0, Math.Min(buffer.Length, 5)), cancellationToken);
        }

        /// <summary>
        /// Answers the first request with the given status and later ones with a chat result.
        /// </summary>
        private sealed class ScriptedHandler : HttpMessageHandler
        {
            private readonly HttpStatusCode firstStatus;

            public ScriptedHandler(HttpStatusCode firstStatus)
            {
                this.firstStatus = firstStatus;
            }

            public int Calls { get; private set; }

            public string Authorization { get; private set; }

            protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // Records the header of the latest request, so after a retry it shows the header
                // of the retried one.
                Authorization = request.Headers.Authorization?.ToString();
                // The first call gets the scripted status; every later call gets OK with a JSON
                // body holding a new id, which the client can convert to a chat result.
                return Task.FromResult(++Calls == 1
                    ? new HttpResponseMessage(firstStatus)
                    : new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent($"{{\"id\":\"{Guid.NewGuid()}\"}}") });
            }
        }

        private sealed class GettingClient : BaseClient
        {
            public GettingClient(IHttpHelperFactory httpHelperFactory) : base(httpHelperFactory, NullLogger.Instance)
            {
            }

            /// <summary>
            /// Makes the protected GetAsync of BaseClient callable from the test.
            /// </summary>
            public Task<HttpResponseMessage> Get(string request) => GetAsync(request);
        }

        private sealed class ScriptedClientFactory : IEasieHttpClientFactory
        {
            private readonly HttpMessageHandler handler;

            public ScriptedClientFactory(HttpMessageHandler handler)
            {
                this.handler = handler;
            }

            public bool AllowUnsafeConnections { get; set; }

            /// <summary>
            /// Each client is new, but all of them share the one handler, so every request, retries
            /// included, reaches ScriptedHandler.
            /// </summary>
            public HttpClient GetClient(string baseApiAddress) => new HttpClient(handler) { BaseAddress = new Uri(baseApiAddress) };
        }
    }
}
