using System;
using System.IO;
using eaSie.Droid;
using eaSie.Resources;
using eaSieAppPlatforms.Interfaces;
using Launcher;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using TinyIoC;
using Xunit;
using AndroidPhone = Android.StandIn.Phone;

namespace eaSie.Tests
{
    /// <summary>
    /// The app's tests share one phone with the app started as the launcher starts it: the app keeps static state
    /// (Application.Current, TinyIoCContainer.Current, DependencyService), so it starts once in a test process. They run
    /// apart from the other tests, as the started app has its own documents and temporary folders.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public sealed class AppCollection : ICollectionFixture<PhoneFixture>
    {
        public const string Name = "App";
    }

    public sealed class PhoneFixture : IDisposable
    {
        /// <summary>
        /// Each fixture gets its own folder under the temporary path, so a run never sees documents
        /// or files that another run left.
        /// </summary>
        private readonly string dataFolder = Path.Combine(Path.GetTempPath(), "eaSie-phone-" + Guid.NewGuid().ToString("N"));

        public PhoneFixture()
        {
            Phone = new Phone(dataFolder);
            Phone.Start();
            // Waits up to 30 seconds for the login page. Tests assert on this captured text rather
            // than the live screen, because every test in the collection shares this one phone.
            FirstScreen = Phone.WaitFor(screen => screen.StartsWith("== LoginPage ==", StringComparison.Ordinal), TimeSpan.FromSeconds(30));
        }

        public Phone Phone { get; }

        /// <summary>The screen the started app showed first.</summary>
        public string FirstScreen { get; }

        public void Dispose()
        {
            // The phone is disposed first, so the app lets go of its files before the folder is
            // deleted.
            Phone.Dispose();
            // Up to five attempts, 100 ms apart. The IOException on the fifth attempt is not
            // caught and fails the disposal.
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    Directory.Delete(dataFolder, true);
                    return;
                }
                catch (IOException) when (attempt < 5)
                {
                    // The app still running in the background may be writing a file there.
                    System.Threading.Thread.Sleep(100);
                }
            }
        }
    }

    [Collection(AppCollection.Name)]
    public class AndroidTests
    {
        private readonly PhoneFixture fixture;

        public AndroidTests(PhoneFixture fixture)
        {
            this.fixture = fixture;
        }

        [Fact]
        public void APP_START_the_phone_starts_the_app_and_the_login_page_shows()
        {
            Assert.IsType<MainActivity>(AndroidPhone.CurrentActivity);
            Assert.Contains($"Entry ({AppResources.EaSieServerPlaceholder})", fixture.FirstScreen);
            Assert.Contains("Entry (443)", fixture.FirstScreen);
            Assert.Contains($"Button ImprintButton \"{AppResources.Imprint}\"", fixture.FirstScreen);
            Assert.Contains($"Button LoginButton \"{AppResources.Login}\"", fixture.FirstScreen);
        }

        [Fact]
        public void AP_PLATFORM_the_android_container_gives_the_configuration_the_file_log_and_loggers()
        {
            var container = TinyIoCContainer.Current;
            Assert.Equal("xamarinformsclients://callback", container.Resolve<IConfiguration>()["IdentityService:RedirectUri"]);

            // A fresh marker, so the log check cannot pass on text that an earlier run wrote to
            // the same log.
            var marker = Guid.NewGuid().ToString("N");
            container.Resolve<ILogger<AndroidTests>>().LogInformation("AP-PLATFORM {Marker}", marker);
            using var log = new StreamReader(container.Resolve<IAppAnalysis>().DebugLogStream);
            Assert.Contains(marker, log.ReadToEnd());
        }
    }
}
