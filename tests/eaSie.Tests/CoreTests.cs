/*
 * Checks the core library's building blocks one at a time: the Polly-based HTTP retry and
 * circuit-breaker invoker, the HTTP client factory that keeps one client per base address, the
 * static LightInject dependency resolver and its lifetimes, file storage on disk and in isolated
 * storage, and the isolated-storage lock file. Tests that touch the static DependencyResolver call
 * Reset in a finally block, so the next test starts without the previous container or
 * configuration. Temporary directories and file names come from Path.GetRandomFileName, so runs
 * don't meet each other's leftovers, and the tests remove what they created at the end.
 */
namespace eaSie.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.IO.IsolatedStorage;
    using System.Net;
    using System.Net.Http;
    using System.Threading;
    using System.Threading.Tasks;

    using LightInject;

    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.Logging.Abstractions;
    using Microsoft.Extensions.Options;

    using Polly.CircuitBreaker;

    using selnoVik;

    using Siemens.Welrator.eaSie.Core;
    using Siemens.Welrator.eaSie.Core.Contracts;
    using Siemens.Welrator.eaSie.Core.Enum;
    using Siemens.Welrator.eaSie.Core.Extensions;
    using Siemens.Welrator.eaSie.Core.Services;

    using Xunit;

    /// <summary>
    /// xUnit runs the tests of one collection one after another, so this class never runs in
    /// parallel with other classes in the "Serilog" collection; that matters because the resolver
    /// and its logging setup are static.
    /// </summary>
    [Collection("Serilog")]
    public class CoreTests
    {
        /// <summary>
        /// Empty interface and implementation, used only as a service to register and resolve when
        /// comparing instances across lifetimes and containers.
        /// </summary>
        public interface IGreeter
        {
        }

        public class Greeter : IGreeter
        {
        }

        [Fact]
        public async Task CORE_RETRY_RetriesTransientFailuresUntilSuccess()
        {
            var invoker = new EasieHttpRetryMechanism(NullLogger<IEasieHttpRetryMechanism>.Instance).WithDefaultPolicies().Build();
            var calls = 0;
            HttpResponseMessage result = null;

            // The delegate fails in two ways before it succeeds: call 1 throws, call 2 returns 503
            // and call 3 returns 200. The invoker must retry both kinds of failure, so exactly
            // three calls are made and the captured last response is the 200. Task.Yield makes
            // each attempt finish asynchronously rather than inline.
            await invoker.ExecuteAsync(async () =>
            {
                calls++;
                await Task.Yield();
                if (calls == 1)
                {
                    throw new HttpRequestException("connection refused");
                }

                return result = new HttpResponseMessage(calls == 2 ? HttpStatusCode.ServiceUnavailable : HttpStatusCode.OK);
            });

            Assert.Equal(3, calls);
            Assert.Equal(HttpStatusCode.OK, result.StatusCode);
            // The same invoker also runs delegates whose result is not an HTTP response, and it
            // passes the value through unchanged.
            Assert.Equal("pong", await invoker.ExecuteAsync(() => Task.FromResult("pong")));
        }

        [Fact]
        public async Task RetryLeavesNonTransientStatusAndOpensCircuitAfterThreeFailures()
        {
            var invoker = new EasieHttpRetryMechanism(NullLogger<IEasieHttpRetryMechanism>.Instance).WithDefaultPolicies().Build();
            var calls = 0;

            // A 404 is not treated as transient: it comes back after a single call, with no retry.
            var notFound = await invoker.ExecuteAsync<HttpResponseMessage>(() =>
            {
                calls++;
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.NotFound));
            });
            Assert.Equal(HttpStatusCode.NotFound, notFound.StatusCode);
            Assert.Equal(1, calls);

            calls = 0;
            Func<Task<HttpResponseMessage>> failing = () =>
            {
                calls++;
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.InternalServerError));
            };
            // Three 500 responses in a row open the breaker, so the call ends in
            // BrokenCircuitException instead of returning the 500, after exactly three calls.
            await Assert.ThrowsAsync<BrokenCircuitException<HttpResponseMessage>>(() => invoker.ExecuteAsync(failing));
            Assert.Equal(3, calls);

            // While open, the circuit refuses at once without calling.
            await Assert.ThrowsAsync<BrokenCircuitException<HttpResponseMessage>>(() => invoker.ExecuteAsync(failing));
            Assert.Equal(3, calls);
        }

        [Fact]
        public void CORE_HTTPCLIENT_GivesOneClientPerBaseAddress()
        {
            var factory = new EasieHttpClientFactory(NullLogger<IEasieHttpClientFactory>.Instance);

            var first = factory.GetClient("https://localhost:5001/");

            // Clients are cached by base address: the same address returns the same instance and a
            // different port returns a new one. An empty address is rejected with
            // ArgumentNullException rather than producing a client.
            Assert.Same(first, factory.GetClient("https://localhost:5001/"));
            Assert.NotSame(first, factory.GetClient("https://localhost:5002/"));
            Assert.Equal(new Uri("https://localhost:5001/"), first.BaseAddress);
            Assert.Throws<ArgumentNullException>(() => factory.GetClient(string.Empty));
        }

        [Fact]
        public void CORE_DI_InitReadsConfigurationFileAndResolvesLoggers()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            var logFile = Path.Combine(dir, "core.log");
            var configFile = Path.Combine(dir, "appSettings.json");
            // The configuration holds a routing entry and a Serilog file sink that writes at
            // Information and above. Backslashes in the log path are doubled so that a Windows
            // path stays valid inside the JSON string.
            File.WriteAllText(configFile, "{ \"EaSieRouting\": { \"ChatBotUri\": \"http://localhost:5000\" }, \"Serilog\": { \"Using\": [ \"Serilog.Sinks.File\" ], " +
                "\"MinimumLevel\": \"Information\", \"WriteTo\": [ { \"Name\": \"File\", \"Args\": { \"path\": \"" + logFile.Replace("\\", "\\\\") + "\" } } ] } }");
            try
            {
                // Init builds the static container from the logging builder and the file.
                // Registrations added afterwards on ServiceContainer can still be resolved through
                // Resolve.
                DependencyResolver.Init(LogBuilder.GetBuilder, configFile);
                DependencyResolver.ServiceContainer.Register<IGreeter, Greeter>(LifeTime.PerContainer);

                Assert.Equal("http://localhost:5000", DependencyResolver.Resolve<IConfiguration>()["EaSieRouting:ChatBotUri"]);
                Assert.NotNull(DependencyResolver.Resolve<ILoggerFactory>());
                Assert.NotNull(DependencyResolver.Resolve<IOptions<LoggerFilterOptions>>());
                // PerContainer keeps one shared instance, so two resolutions return the same
                // object.
                Assert.Same(DependencyResolver.Resolve<IGreeter>(), DependencyResolver.Resolve<IGreeter>());
                DependencyResolver.Resolve<ILogger<CoreTests>>().LogInformation(new EaSieLogState("resolved through LightInject"));
                // This Debug entry is below the configured minimum of Information and must not
                // reach the file.
                DependencyResolver.Resolve<ILogger<CoreTests>>().LogDebug(new EaSieLogState("below the minimum level"));

                // The container is disposed before the file is read so the logging pipeline can
                // finish its writes first.
                DependencyResolver.ServiceContainer.Dispose();
                var written = File.ReadAllText(logFile);
                Assert.Contains("resolved through LightInject", written);
                Assert.DoesNotContain("below the minimum level", written);
            }
            finally
            {
                // Reset clears the static resolver even when an assertion fails, and the recursive
                // delete removes the directory together with its config and log files.
                DependencyResolver.Reset();
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void TwoServiceProvidersKeepTheirOwnContainers()
        {
            // Each EasieServiceProvider owns its own container, here built with all four arguments
            // null. A registration in the first provider is invisible to the second, whose
            // GetService returns null.
            var first = new EasieServiceProvider(null, null, null, null);
            var second = new EasieServiceProvider(null, null, null, null);
            first.ServiceContainer.Register<IGreeter, Greeter>(LifeTime.PerContainer);

            Assert.NotNull(first.ServiceProvider.GetService(typeof(IGreeter)));
            Assert.Null(second.ServiceProvider.GetService(typeof(IGreeter)));
            first.Dispose();
            second.Dispose();
        }

        [Fact]
        public void DependencyResolverInitNeedsItsConfigurationFileAndLoggingBuilder()
        {
            try
            {
                // A path inside a directory that doesn't exist fails with FileNotFoundException,
                // while an empty path lets Init go on without any file. With no logging builder,
                // no ILoggerFactory is registered, but an IConfiguration can still be resolved.
                Assert.Throws<FileNotFoundException>(() => DependencyResolver.Init(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "appSettings.json")));
                DependencyResolver.Init(string.Empty);
                Assert.Null(DependencyResolver.Resolve<ILoggerFactory>());
                Assert.NotNull(DependencyResolver.Resolve<IConfiguration>());
            }
            finally
            {
                DependencyResolver.Reset();
            }
        }

        /// <summary>
        /// Expected sharing for each lifetime: PerContainer reuses one instance everywhere,
        /// PerScope keeps one instance per scope, and PerRequest creates a new instance on every
        /// resolve.
        /// </summary>
        [Theory]
        [InlineData(LifeTime.PerContainer, true, true)]
        [InlineData(LifeTime.PerScope, true, false)]
        [InlineData(LifeTime.PerRequest, false, false)]
        public void LifeTimeMapsToLightInjectLifetimes(LifeTime lifeTime, bool sameInScope, bool sameAcrossScopes)
        {
            // The wrapper gets an empty ServiceCollection and an empty configuration; scopes are
            // opened on the underlying LightInject container through Container.
            using (var container = new DependencyServiceContainer(new ServiceCollection(), new ConfigurationBuilder().Build()))
            {
                container.Register(typeof(IGreeter), typeof(Greeter), lifeTime);
                object first, second, third;
                using (var scope = container.Container.BeginScope())
                {
                    first = scope.GetInstance<IGreeter>();
                    second = scope.GetInstance<IGreeter>();
                }

                using (var scope = container.Container.BeginScope())
                {
                    third = scope.GetInstance<IGreeter>();
                }

                // The two resolves in the first scope show whether an instance is shared within a
                // scope; the resolve in the second scope shows whether it is shared across scopes.
                Assert.Equal(sameInScope, ReferenceEquals(first, second));
                Assert.Equal(sameAcrossScopes, ReferenceEquals(first, third));
            }
        }

        [Fact]
        public void CORE_STORAGE_StoresFilesOnDisk()
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
            try
            {
                // Storage is rooted at dir plus a "documents" sub-directory and takes relative
                // paths with forward slashes. Creating "inbox/report.txt" works even though the
                // inbox folder doesn't exist yet.
                var storage = new ServiceFileStorage(dir, "documents", NullLogger.Instance);
                using (var writer = new StreamWriter(storage.CreateStorageFile("inbox/report.txt")))
                {
                    writer.Write("report");
                }

                Assert.True(storage.StorageFileExists("inbox/report.txt"));
                // GetFiles returns paths relative to the storage root, in the same slash form they
                // were created with.
                Assert.Equal(new[] { "inbox/report.txt" }, storage.GetFiles("inbox", "*.txt"));
                // The file moves from inbox to the storage root and then into archive, which
                // doesn't exist yet; both moves report true.
                Assert.True(storage.MoveFileToFolder("inbox/report.txt", "report.txt"));
                Assert.True(storage.MoveFileToFolder("report.txt", "archive/report.txt"));
                using (var reader = new StreamReader(storage.GetStorageFile("archive/report.txt")))
                {
                    Assert.Equal("report", reader.ReadToEnd());
                }

                Assert.True(storage.DeleteStorageFile("archive/report.txt"));
                // A delete succeeds once; deleting the same path a second time returns false
                // instead of throwing.
                Assert.False(storage.DeleteStorageFile("archive/report.txt"));
                Assert.Empty(storage.GetFiles("archive", "*.txt"));
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void StorageInIsolatedStorageCreatesReadsAndDeletesBelowItsSubDirectory()
        {
            var subDirectory = Path.GetRandomFileName();
            var isolated = new ServiceIsolatedStorage(subDirectory, NullLogger.Instance);
            // With a null root, ServiceFileStorage puts its sub-directory under the user's
            // isolated-storage root, so it shares files with a ServiceIsolatedStorage that has the
            // same sub-directory. The expected path is built by plain string concatenation, so the
            // user root must end with a separator.
            var storage = new ServiceFileStorage(null, subDirectory, NullLogger.Instance);
            try
            {
                Assert.Equal(isolated.IsolatedStorageRoot.GetUserRootDirectory() + subDirectory, storage.GetStorageDirectory());
                using (var stream = storage.CreateStorageFile("inbox/note.txt"))
                {
                    stream.WriteByte(42);
                }

                Assert.True(isolated.StorageDirectoryExists("inbox"));
                Assert.True(File.Exists(Path.Combine(isolated.GetStorageDirectory(), "inbox", "note.txt")));
                // With both arguments null, the storage is the isolated root itself, so listed
                // paths start with the sub-directory as their first segment.
                Assert.Equal(new[] { subDirectory + "/inbox/note.txt" }, new ServiceFileStorage(null, null, NullLogger.Instance).GetFiles(subDirectory + "/inbox", "*.txt"));
                using (var stream = isolated.GetStorageFile("inbox/note.txt"))
                {
                    Assert.Equal(42, stream.ReadByte());
                }

                Assert.True(storage.DeleteStorageFile("inbox/note.txt"));
                Assert.False(isolated.StorageFileExists("inbox/note.txt"));
                // For a missing file, GetStorageFile returns null rather than throwing.
                Assert.Null(isolated.GetStorageFile("inbox/note.txt"));
            }
            finally
            {
                // A fresh instance deletes the whole store in finally; the check afterwards shows
                // that the identity root directory is gone as well.
                new ServiceIsolatedStorage(subDirectory, NullLogger.Instance).DeleteStorage();
            }

            Assert.False(Directory.Exists(isolated.IsolatedStorageRoot.GetIdentityRootDirectory()));
        }

        [Fact]
        public void CORE_LOCK_TakesAndFreesTheLockFile()
        {
            var isf = IsolatedStorageFile.GetUserStoreForApplication();
            var lockFile = Path.GetRandomFileName() + ".lck";

            // The scope creates the lock file when it is constructed and deletes it on Dispose.
            using (new IsolatedStorageLockFileScope(NullLogger.Instance, lockFile, isf))
            {
                Assert.True(isf.FileExists(lockFile));
            }

            Assert.False(isf.FileExists(lockFile));
        }

        [Fact]
        public void LockIsRefusedWhileAnotherProcessHoldsItAndTakenOnceFreed()
        {
            var isf = IsolatedStorageFile.GetUserStoreForApplication();
            var lockFile = Path.GetRandomFileName() + ".lck";
            // A python3 child process opens the same file in the isolated root and holds an
            // exclusive fcntl lock on it until its standard input closes. This needs python3 on
            // the PATH and POSIX file locking.
            var holder = Process.Start(new ProcessStartInfo("python3")
            {
                ArgumentList = { "-c", "import fcntl, sys; f = open(sys.argv[1], 'a'); fcntl.lockf(f, fcntl.LOCK_EX); print('locked', flush=True); sys.stdin.read()", isf.GetUserRootDirectory() + lockFile },
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            try
            {
                // Reading the "locked" line waits until the child actually holds the lock, so the
                // refusal below can't race the child's start.
                Assert.Equal("locked", holder.StandardOutput.ReadLine());
                // While another process holds the lock, constructing the scope throws
                // SynchronizationLockException.
                Assert.Throws<SynchronizationLockException>(() => new IsolatedStorageLockFileScope(NullLogger.Instance, lockFile, isf));
            }
            finally
            {
                // Closing stdin ends the child's read, so it exits and its lock is released; only
                // after WaitForExit can the scope take the lock.
                holder.StandardInput.Close();
                holder.WaitForExit();
            }

            using (new IsolatedStorageLockFileScope(NullLogger.Instance, lockFile, isf))
            {
                Assert.True(isf.FileExists(lockFile));
            }

            Assert.False(isf.FileExists(lockFile));
        }
    }
}
