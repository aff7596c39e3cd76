/*
 * Tests for the app platform with xUnit, grouped by tag names in the method names: dependency
 * resolution, backend operations, settings, and fitting text to a width. The container test builds
 * an AppContainer from the test and platform assemblies, then joins the nested
 * TestPlatformContainer. The operation tests drive a DefaultBackendOperationFactory through start,
 * complete, cancel and remove. The font tests use TestFontSizeCalc, whose fixed per-character
 * widths make the cut points easy to work out. Each test builds its own objects, so no state
 * carries from one test to another.
 */
namespace eaSie.Tests
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using System.Threading.Tasks;

    using eaSieAppPlatforms;
    using eaSieAppPlatforms.Interfaces;
    using eaSieAppPlatforms.Services;

    using Microsoft.Extensions.Logging;
    using Microsoft.Extensions.Logging.Abstractions;

    using selnoVik;

    using Xunit;

    public class PlatformTests
    {
        [Fact]
        public void AP_CONTAINER_ResolvesFromScannedAssembliesAndPlatformContainer()
        {
            var container = new AppContainer();
            // Both assemblies are passed for scanning, and the callback registers the null logger
            // factory as the ILoggerFactory instance.
            container.Register(
                new[] { typeof(PlatformTests).Assembly, typeof(AppContainer).Assembly },
                c => c.Register<ILoggerFactory>((cont, p) => NullLoggerFactory.Instance));
            container.JoinContainerRegistry(new TestPlatformContainer());

            // IFontSizeCalc resolves to the nested TestFontSizeCalc, which lives in the test
            // assembly that was scanned and that TestPlatformContainer also lists.
            Assert.True(container.Resolve(typeof(IFontSizeCalc), out var fontSizeCalc));
            Assert.IsType<TestFontSizeCalc>(fontSizeCalc);
            Assert.True(container.Resolve(typeof(ILogger<PlatformTests>), out var logger));
            Assert.IsType<LoggingAdapter<PlatformTests>>(logger);
            // A second resolve of the same closed ILogger<T> must return the very same adapter
            // instance, not a new one.
            Assert.True(container.Resolve(typeof(ILogger<PlatformTests>), out var sameLogger));
            Assert.Same(logger, sameLogger);
            // With no registration for IMessage, Resolve reports false and sets the out value to
            // null instead of throwing.
            Assert.False(container.Resolve(typeof(IMessage), out var message));
            Assert.Null(message);
        }

        [Fact]
        public void PlatformContainerKeepsTheConfigFileProviderItIsGiven()
        {
            // Only the identity of this provider matters here, so its constructor argument is left
            // null.
            var provider = new EaSieConfigFileProvider(null);
            var container = new TinyIoC.TinyIoCContainer();
            // RegisterServices must put the value produced by the Lazy into the TinyIoC container
            // unchanged.
            new TestPlatformContainer(new Lazy<IConfigFileProvider>(() => provider)).RegisterServices(container);

            Assert.Same(provider, container.Resolve<IConfigFileProvider>());
        }

        [Fact]
        public async Task AP_OPERATIONS_NamedOperationStartedCompletedAwaitedAndRemoved()
        {
            var factory = new DefaultBackendOperationFactory(NullLoggerFactory.Instance);
            // Asking again for the same name must return the existing operation.
            var operation = factory.GetOrCreateOperation("authenticationOp");
            Assert.Same(operation, factory.GetOrCreateOperation("authenticationOp"));

            // The delegate waits on the signal for up to 10 seconds. The 5-second wait on started
            // further down fails unless CompleteBackendOperation releases that signal first.
            var started = operation.StartBackendOperation(signal => signal.WaitAsync(TimeSpan.FromSeconds(10)), CancellationToken.None);
            var completion = operation.WaitForCompletion(CancellationToken.None);
            // Before completion, anyone awaiting completion stays blocked.
            Assert.False(completion.IsCompleted);

            operation.CompleteBackendOperation("code=4711");
            // The timeouts turn a hang into a test failure instead of a stuck run.
            await completion.WaitAsync(TimeSpan.FromSeconds(5));
            await started.WaitAsync(TimeSpan.FromSeconds(5));

            Assert.True(operation.IsCompleted);
            Assert.Equal("code=4711", operation.OperationResult);
            // The first removal reports true and the second false, and a new lookup under that
            // name then creates a fresh operation.
            Assert.True(factory.RemoveOperation("authenticationOp"));
            Assert.False(factory.RemoveOperation("authenticationOp"));
            Assert.NotSame(operation, factory.GetOrCreateOperation("authenticationOp"));
        }

        [Fact]
        public void OperationNameIsTakenOnce()
        {
            var factory = new DefaultBackendOperationFactory(NullLoggerFactory.Instance);
            factory.CreateOperation("logoutOp");

            // Unlike GetOrCreateOperation, CreateOperation rejects a name that is already
            // registered by throwing InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => factory.CreateOperation("logoutOp"));
        }

        [Fact]
        public void OperationCancelledTwiceStaysCancelled()
        {
            var operation = new DefaultBackendOperationFactory(NullLoggerFactory.Instance).GetOrCreateOperation("authenticationOp");
            int cancelledEvents = 0;
            operation.OperationCanceled += (sender, args) => cancelledEvents++;

            // Cancelling twice raises the event on both calls, leaves the operation cancelled and
            // not completed, and keeps the result null.
            operation.CancelBackendOperation();
            operation.CancelBackendOperation();

            Assert.True(operation.IsCanceled);
            Assert.False(operation.IsCompleted);
            Assert.Null(operation.OperationResult);
            Assert.Equal(2, cancelledEvents);
        }

        [Fact]
        public async Task OperationCompletedTwiceKeepsLastResultAndReleasesWaiter()
        {
            var operation = new DefaultBackendOperationFactory(NullLoggerFactory.Instance).GetOrCreateOperation("logoutOp");
            int completedEvents = 0;
            operation.OperationCompleted += (sender, args) => completedEvents++;

            // A second completion overwrites the result ("second" wins), raises the event again,
            // and still leaves the waiter released.
            operation.CompleteBackendOperation("first");
            operation.CompleteBackendOperation("second");
            await operation.WaitForCompletion(CancellationToken.None).WaitAsync(TimeSpan.FromSeconds(5));

            Assert.Equal("second", operation.OperationResult);
            Assert.Equal(2, completedEvents);
        }

        [Fact]
        public void AP_SETTINGS_LocaleConnectionAndUserSettings()
        {
            // The German language value maps to "de-DE", and GetLocaleParts splits a locale at the
            // hyphen into language and region.
            Assert.Equal("de-DE", SettingsConverter.ConvertToLocale(SettingsConverter.LangValGerman));
            Assert.Equal(("de", "DE"), SettingsConverter.GetLocaleParts("de-DE"));

            var connection = new ConnectionSettings();
            // Defaults for a new ConnectionSettings: port 443 and client id "AddId".
            Assert.Equal(443, connection.Port);
            Assert.Equal("AddId", connection.ClientId);

            // Constructor argument order, as the tuple check below confirms: client GUID, name,
            // password, language, locale.
            var user = new UserSettings("UI_1", "alice", "secret", "de", "de-DE");
            var changed = new List<string>();
            user.PropertyChanged += (sender, args) => changed.Add(args.PropertyName);
            user.NfcEnabled = true;

            Assert.Equal(("UI_1", "alice", "secret", "de", "de-DE"), (user.ClientGuid, user.Name, user.Password, user.Language, user.Locale));
            Assert.True(user.NfcEnabled);
            Assert.False(user.SpeechEnabled);
            // Setting NfcEnabled raises exactly one PropertyChanged, named by NfcEnabledString.
            Assert.Equal(new[] { UserSettings.NfcEnabledString }, changed);
        }

        [Fact]
        public void UnknownLanguageGivesEnglishLocale()
        {
            // An unknown or null language falls back to "en-US", and a locale with no hyphen gives
            // an empty region.
            Assert.Equal("en-US", SettingsConverter.ConvertToLocale("fr"));
            Assert.Equal("en-US", SettingsConverter.ConvertToLocale(null));
            Assert.Equal(("fr", string.Empty), SettingsConverter.GetLocaleParts("fr"));
        }

        [Fact]
        public void SettingsStoredAsTextAreReadBack()
        {
            var connection = new ConnectionSettings();
            // The indexer stores text, and Port parses it: "8443" reads back as 8443, while
            // unparsable "none" falls back to the default 443.
            connection[ConnectionSettings.PortProp] = "8443";
            Assert.Equal(8443, connection.Port);
            connection[ConnectionSettings.PortProp] = "none";
            Assert.Equal(443, connection.Port);

            var user = new UserSettings();
            // Boolean settings are also parsed from their stored text.
            user[nameof(UserSettings.SpeechRecognitionEnabled)] = "True";
            Assert.True(user.SpeechRecognitionEnabled);
        }

        [Fact]
        public void UserSettingsChangeSentForEverySetting()
        {
            var user = new UserSettings();
            var changed = new List<string>();
            user.PropertyChanged += (sender, args) => changed.Add(args.PropertyName);

            user.SendNotificationChanged();

            Assert.Contains("SpeechRecognitionEnabled", changed);
            Assert.Contains(UserSettings.AnalysisViewEnabledString, changed);
            // Type.GetProperties on an interface returns only the properties it declares itself.
            // So this checks one distinct change name for each IUserSettings property.
            Assert.Equal(typeof(IUserSettings).GetProperties().Length, changed.Distinct().Count());
        }

        [Fact]
        public void AP_FONT_TextThatFitsStaysWhole()
        {
            // With no 'W', each of the 11 characters is 5 wide at size 10, giving 55, which is
            // within 200, so the text is kept whole.
            Assert.Equal("Hello eaSie", new TestFontSizeCalc().GetFittingSubstring("Hello eaSie", 10, 200));
        }

        [Theory]
        [InlineData("WWWiiiiii", 45, "WW")]
        [InlineData("iiiiiiWWW", 45, "iiiiii")]
        [InlineData("WWW", 10, "")]
        public void TextTooWideIsCutToLongestFittingStart(string text, double maxWidth, string expected)
        {
            // At size 10, W is 20 and i is 5. "WW" is 40 and fits in 45, while a third W makes 60.
            // Six i's make 30 and one W more makes 50. A lone W is 20, which is over 10, so the
            // result is empty.
            Assert.Equal(expected, new TestFontSizeCalc().GetFittingSubstring(text, 10, maxWidth));
        }

        /// <summary>
        /// 'W' is two font sizes wide, every other character half a font size.
        /// </summary>
        public class TestFontSizeCalc : FontSizeCalc
        {
            /// <summary>
            /// Adds up each character's width with no spacing between them. For example, "Wi" at
            /// size 10 gives 20 + 5 = 25.
            /// </summary>
            public override double GetWidth(string text, double fontSize)
            {
                return text.Sum(character => character == 'W' ? fontSize * 2 : fontSize / 2);
            }
        }

        /// <summary>
        /// Minimal platform container: the parameterless constructor is used for joining the
        /// AppContainer, and the other one passes a lazy config file provider to the base class.
        /// </summary>
        public class TestPlatformContainer : AbstractBaseServiceContainer
        {
            public TestPlatformContainer()
            {
            }

            public TestPlatformContainer(Lazy<IConfigFileProvider> configFileProvider)
                : base(configFileProvider)
            {
            }

            public override IEnumerable<Assembly> GetListDependencyInjectionAssemblies()
            {
                // Only the test assembly is offered for dependency scanning.
                return new[] { typeof(TestPlatformContainer).Assembly };
            }
        }
    }
}
