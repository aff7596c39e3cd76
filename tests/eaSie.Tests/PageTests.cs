/*
 * Exercises the app's menu and the pages it opens: settings, language, local cache, NFC, privacy,
 * about, imprint and analysis. The tests type commands into the phone, read its text screens, and
 * check the app's container, files and Android features behind them. PageServerFixture starts one
 * server for each test class and signs the app out before stopping it. PhoneSteps holds the
 * sign-in and menu steps that the login tests share. Each test starts with LogIn, which works from
 * the login page or from any signed-in page. Most tests turn their switches back off through
 * SetSwitches, because the phone and its settings carry over between tests of the collection.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using EaSieServer;
using eaSie.Resources;
using eaSieAppPlatforms.Interfaces;
using Microsoft.Extensions.Logging;
using Plugin.NFC;
using TinyIoC;
using Xunit;
using AndroidPhone = Android.StandIn.Phone;
using PackageManager = Android.Content.PM.PackageManager;

namespace eaSie.Tests
{
    /// <summary>
    /// The backend a test class of the phone's pages and features signs in to (xunit makes one for each class using it).
    /// </summary>
    public sealed class PageServerFixture : IAsyncLifetime
    {
        public string BaseAddress { get; private set; }

        public int Port => new Uri(BaseAddress).Port;

        /// <summary>
        /// Port 0 makes the host choose a free port, and the port is read back from the address it
        /// returns.
        /// </summary>
        public async Task InitializeAsync() => BaseAddress = await EaSieServerHost.StartAsync(0);

        public Task DisposeAsync()
        {
            // The app is signed out before the server stops, while sign-out can still reach it.
            SignOut();
            return EaSieServerHost.StopAsync(BaseAddress);
        }

        /// <summary>
        /// Signs the app on the phone out from its menu, as the user does, before a test class stops its server: the
        /// next class signs in to its own, and the app can't sign out from a server that is gone.
        /// </summary>
        public static void SignOut()
        {
            // As a static method it has no fixture, so it makes its own Launcher.Phone.
            var phone = new Launcher.Phone();
            // If the app is already on the login page, neither branch runs and nothing happens.
            if (phone.Screen().Contains("toolbar: menu"))
            {
                phone.Execute("tap menu");
            }

            if (phone.Screen().StartsWith("== Menu ==", StringComparison.Ordinal))
            {
                phone.Execute("tap " + AppResources.Logout);
                // The wait returns once the login page is showing, or after 30 seconds.
                phone.WaitFor(screen => screen.StartsWith("== LoginPage ==", StringComparison.Ordinal), TimeSpan.FromSeconds(30));
            }
        }
    }

    /// <summary>Steps on the phone that several test classes take; each caller waits for what it expects after them.</summary>
    internal static class PhoneSteps
    {
        /// <summary>Types localhost and the port into the login page and taps its login button.</summary>
        public static void SignIn(this Launcher.Phone phone, int port, string loginButton = "LoginButton")
        {
            // A type command names an entry by its placeholder: the address entry by the resource
            // placeholder, the port entry by "443".
            phone.Execute($"type {AppResources.EaSieServerPlaceholder} localhost");
            phone.Execute($"type 443 {port}");
            phone.Execute("tap " + loginButton);
        }

        /// <summary>Opens the page by its menu item; returns its screen.</summary>
        public static string Open(this Launcher.Phone phone, string menuItem)
        {
            // The menu is opened from the toolbar each time, so this works from any page that has
            // the menu button.
            phone.Execute("tap menu");
            return phone.Execute("tap " + menuItem);
        }
    }

    /// <summary>The menu and the pages it opens, run on the started phone as the user does it from the launcher.</summary>
    [Collection(AppCollection.Name)]
    public class PageTests : IClassFixture<PageServerFixture>
    {
        /// <summary>
        /// One bound for every wait in these tests.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
        private readonly Launcher.Phone phone;
        private readonly PageServerFixture server;

        public PageTests(PhoneFixture phoneFixture, PageServerFixture server)
        {
            phone = phoneFixture.Phone;
            this.server = server;
        }

        [Fact]
        public void APP_MENU_the_flyout_menu_opens_each_page_nfc_and_analysis_when_enabled_and_logs_out()
        {
            LogIn();
            // Both optional items are switched off first, so the menu has only its six fixed
            // entries.
            SetSwitches(("EnableNfcToggle", false), ("EnableAnalysisView", false));
            var menu = phone.Execute("tap menu");
            // The six fixed items must appear in exactly this order.
            Assert.Equal(new[] { AppResources.Chat, AppResources.Settings, AppResources.Privacy, AppResources.About, AppResources.Imprint, AppResources.Logout }, MenuItems(menu));

            Assert.Contains("Entry chatTextInput", phone.Open(AppResources.Chat));
            Assert.Contains("Switch EnableAnalysisView", phone.Open(AppResources.Settings));
            Assert.Contains("Button TermsOfUseButton", phone.Open(AppResources.Privacy));
            Assert.StartsWith($"== {AppResources.About} ==", phone.Open(AppResources.About));
            Assert.StartsWith($"== {AppResources.Imprint} ==", phone.Open(AppResources.Imprint));

            SetSwitches(("EnableNfcToggle", true), ("EnableAnalysisView", true));
            // With both switches on, NFC and analysis follow the six fixed items, in that order.
            Assert.Equal(new[] { AppResources.Nfc, AppResources.Analysis }, MenuItems(phone.Execute("tap menu")).Skip(6));
            Assert.Contains("Button WriteNfcTagButton", phone.Open(AppResources.Nfc));
            Assert.StartsWith($"== {AppResources.Analysis} ==", phone.Open(AppResources.Analysis));

            SetSwitches(("EnableNfcToggle", false), ("EnableAnalysisView", false));
            // Turning both off again brings the menu back to six items and leaves the app as the
            // other tests expect it.
            Assert.Equal(6, MenuItems(phone.Execute("tap menu")).Length);
            LogOut();
        }

        [Fact]
        public void APP_SETTINGS_each_toggle_takes_effect_and_lasts_and_the_nfc_button_opens_the_device_settings()
        {
            LogIn();
            var user = TinyIoCContainer.Current.Resolve<IEaSieSettings>().CurUserSettings;
            // Each settings switch, paired with the user settings property it should set.
            var toggles = new (string Switch, Func<IUserSettings, bool> Setting)[]
            {
                ("EnableSpeechToggle", settings => settings.SpeechEnabled),
                ("EnableSpeechRecognitionToggle", settings => settings.SpeechRecognitionEnabled),
                ("EnableNfcToggle", settings => settings.NfcEnabled),
                ("EnableLocalCacheToggle", settings => settings.LocalCacheEnabled),
                ("SendFeedbackEnabledToggle", settings => settings.SendFeedbackEnabled),
                ("EnableAnalysisView", settings => settings.AnalysisViewEnabled),
            };
            // The whole set is turned on and then off, so each switch is seen to act in both
            // directions, and the test ends with all of them off.
            foreach (var value in new[] { true, false })
            {
                SetSwitches(toggles.Select(toggle => (toggle.Switch, value)).ToArray());

                // The app reads them from the user's settings, and reads them back so at its next start.
                var stored = TinyIoCContainer.Current.Resolve<IUserSettingsFactory>().ReadUserSettings(user.Name, false);
                foreach (var toggle in toggles)
                {
                    // The live settings object and the freshly read stored copy must both hold the
                    // value for every toggle.
                    Assert.Equal(value, toggle.Setting(user));
                    Assert.Equal(value, toggle.Setting(stored));
                }

                // With all switches on, the delete button shows on settings, NFC appears in the
                // menu, and the chat shows the mic button. With all off, none of these show and
                // the chat shows the send button.
                Assert.Equal(value, phone.Screen().Contains("Button DeleteDatabaseButton"));
                Assert.Equal(value, MenuItems(phone.Execute("tap menu")).Contains(AppResources.Nfc));
                Assert.Contains(value ? "IconButton mic_button.png" : "IconButton send_button.png", phone.Execute("tap " + AppResources.Chat));
                // Back to settings for the next pass of the loop.
                phone.Open(AppResources.Settings);
            }

            // Without NFC hardware the app offers the device's NFC settings.
            AndroidPhone.Features.Remove(PackageManager.FeatureNfc);
            try
            {
                // The NFC switch then raises a question instead of turning on. Tapping
                // OpenSettings must record an opened Android NFC settings intent.
                Assert.Contains($"alert: {AppResources.InfoHeader}: {AppResources.OpenNFCSettingsQuestion}", phone.Execute("tap EnableNfcToggle"));
                phone.Execute("tap " + AppResources.OpenSettings);
                Assert.Contains(AndroidPhone.Opened, opened => opened.Contains("android.settings.NFC_SETTINGS", StringComparison.Ordinal));
            }
            finally
            {
                AndroidPhone.Features.Add(PackageManager.FeatureNfc);
                // The switch is forced off in case the tap above turned it on.
                SetSwitches(("EnableNfcToggle", false));
            }
        }

        [Fact]
        public void APP_LANGUAGE_german_or_english_changes_the_apps_texts_and_is_kept()
        {
            LogIn();
            phone.Open(AppResources.Settings);
            try
            {
                // Choosing Deutsch switches AppResources.Culture at once, so resource strings read
                // afterwards are German.
                phone.Execute("type LanguagePicker Deutsch");
                Assert.Equal("de", AppResources.Culture.Name);
                // The German question text is checked literally, apart from AppResources, and is
                // answered with No.
                Assert.Contains("alert: Info: Möchten Sie Sprachwiedergabe in der App aktiv haben?", phone.Execute("tap EnableSpeechToggle"));
                phone.Execute("tap No");
                Assert.Equal("Anzeige aktivieren?", AppResources.AnalysisViewEnabled);
                var user = TinyIoCContainer.Current.Resolve<IEaSieSettings>().CurUserSettings;
                // The choice is stored with the user's settings as the culture name "de".
                Assert.Equal("de", TinyIoCContainer.Current.Resolve<IUserSettingsFactory>().ReadUserSettings(user.Name, false).Language);
            }
            finally
            {
                // The finally block switches back to English even when an assertion fails, so
                // tests after this one are not left in German.
                phone.Execute("type LanguagePicker English");
            }

            // After the switch back, both the culture and a literal English question text must be
            // English again.
            Assert.Equal("en", AppResources.Culture.Name);
            Assert.Contains("alert: Info: Would you like speech output active in the app?", phone.Execute("tap EnableSpeechToggle"));
            phone.Execute("tap No");
        }

        [Fact]
        public void APP_CACHE_the_settings_page_counts_the_messages_and_delete_empties_the_chat()
        {
            // After signing in again, as the chat page is made anew then.
            LogIn();
            // The sign-out and second sign-in come before the cache is switched on.
            LogOut();
            LogIn();
            SetSwitches(("EnableLocalCacheToggle", true));
            phone.Open(AppResources.Chat);
            phone.Execute("type chatTextInput hello cache");
            phone.Execute("tap send_button.png");
            phone.WaitFor(screen => screen.Contains("You said: hello cache"), Timeout);
            // At least one message must be counted, and the settings page must show this same
            // number.
            var count = TinyIoCContainer.Current.Resolve<IAppStateService>().MessageCount;
            Assert.True(count >= 1);

            // An embedded resource is copied out under a download name, so delete has a file to
            // remove. GetAsync returns the file's path.
            var download = TinyIoCContainer.Current.Resolve<IFileAccess>().GetAsync("eaSie.Resources.Imprint.imprint.html", "download.html").GetAwaiter().GetResult();
            Assert.True(File.Exists(download));

            Assert.Contains($"Label \"{count}\"", phone.Open(AppResources.Settings));
            phone.Execute("tap DeleteDatabaseButton");
            // Confirming with Yes deletes the messages, and the app reports it in an info alert.
            // OK closes the alert, and the count label then reads 0.
            Assert.Contains($"alert: {AppResources.InfoHeader}: {AppResources.LocalCacheDeletedMessage}", phone.Execute("tap " + AppResources.Yes));
            phone.Execute("tap " + AppResources.OK);
            Assert.Contains("Label \"0\"", phone.Screen());
            // The download is removed together with the messages.
            Assert.False(File.Exists(download));
            Assert.DoesNotContain("hello cache", phone.Open(AppResources.Chat));

            // With nothing stored, delete only clears the downloads and says nothing.
            phone.Open(AppResources.Settings);
            phone.Execute("tap DeleteDatabaseButton");
            // With nothing stored, Yes raises no alert and the count stays 0.
            var settings = phone.Execute("tap " + AppResources.Yes);
            Assert.DoesNotContain("alert:", settings);
            Assert.Contains("Label \"0\"", settings);
            // The local cache is turned back off at the end.
            SetSwitches(("EnableLocalCacheToggle", false));
        }

        [Fact]
        public void Chat_history_shows_again_after_the_next_login_with_the_local_cache_on()
        {
            LogIn();
            SetSwitches(("EnableLocalCacheToggle", true));
            phone.Open(AppResources.Chat);
            phone.Execute("type chatTextInput hello history");
            phone.Execute("tap send_button.png");
            phone.WaitFor(screen => screen.Contains("You said: hello history"), Timeout);
            LogOut();
            LogIn();
            // After signing in again, the chat must show the earlier user line and the bot reply,
            // both read back from the local cache.
            phone.WaitFor(screen => screen.Contains("  - hello history") && screen.Contains("You said: hello history"), Timeout);
            SetSwitches(("EnableLocalCacheToggle", false));
        }

        [Fact]
        public void APP_NFC_WRITE_the_nfc_page_writes_and_clears_tags_and_shows_errors()
        {
            LogIn();
            SetSwitches(("EnableNfcToggle", true));
            var page = phone.Open(AppResources.Nfc);
            Assert.DoesNotContain("ReadNfcTagButton", page); // offered on iOS only

            phone.Execute("type NfcText machine 4711");
            phone.Execute("tap WriteNfcTagButton");
            // Holding an empty text presents a blank tag. Hold returns the tag, so its records can
            // be inspected after the write.
            var tag = NfcAntenna.Hold(string.Empty);
            phone.WaitFor(screen => screen.Contains($"alert: NFC: {AppResources.NfcWriteSuccess}"), Timeout);
            phone.Execute("tap " + AppResources.OK);
            // The tag must hold exactly one record, with the typed text and the app's MIME type.
            // It stays writable because read-only was not checked.
            Assert.Equal("machine 4711", tag.Records.Single().Message);
            Assert.Equal(App.MIME_TYPE, tag.Records.Single().MimeType);
            Assert.True(tag.IsWritable);

            phone.Execute("tap ClearNfcTagButton");
            // Holding the same tag again lets the clear act on it.
            NfcAntenna.Hold(tag);
            phone.WaitFor(screen => screen.Contains($"alert: NFC: {AppResources.NfcClearSuccess}"), Timeout);
            phone.Execute("tap " + AppResources.OK);
            Assert.True(tag.IsEmpty);

            // Read only when checked and confirmed; writing the locked tag again fails and says so.
            phone.Execute("type NfcText locked");
            phone.Execute("tap ChkReadOnly");
            // With ChkReadOnly checked, a write first asks for confirmation. Yes lets the write go
            // ahead and lock the tag.
            Assert.Contains($"alert: {AppResources.WarningHeader}: {AppResources.NfcReadOnlyConfirmation}", phone.Execute("tap WriteNfcTagButton"));
            phone.Execute("tap " + AppResources.Yes);
            NfcAntenna.Hold(tag);
            phone.WaitFor(screen => screen.Contains($"alert: NFC: {AppResources.NfcWriteSuccess}"), Timeout);
            phone.Execute("tap " + AppResources.OK);
            Assert.False(tag.IsWritable);

            // Writing the locked tag again must fail with the read-only message and leave its
            // record as "locked".
            phone.Execute("tap WriteNfcTagButton");
            phone.Execute("tap " + AppResources.Yes);
            NfcAntenna.Hold(tag);
            phone.WaitFor(screen => screen.Contains("alert: NFC: The tag is read only."), Timeout);
            phone.Execute("tap " + AppResources.OK);
            Assert.Equal("locked", tag.Records.Single().Message);
            // Unchecks read-only so that later writes do not lock tags.
            phone.Execute("tap ChkReadOnly");

            // The failed write still waits for a tag: clearing another one ends it.
            phone.Execute("tap ClearNfcTagButton");
            // A fresh blank tag lets the pending clear finish with a success alert.
            NfcAntenna.Hold(string.Empty);
            phone.WaitFor(screen => screen.Contains($"alert: NFC: {AppResources.NfcClearSuccess}"), Timeout);
            phone.Execute("tap " + AppResources.OK);
            SetSwitches(("EnableNfcToggle", false));
        }

        [Fact]
        public void NfcPage_writes_no_empty_text_and_says_when_the_phones_nfc_is_off()
        {
            LogIn();
            SetSwitches(("EnableNfcToggle", true));
            phone.Open(AppResources.Nfc);
            phone.Execute("tap WriteNfcTagButton");
            var tag = NfcAntenna.Hold(string.Empty);
            // Typing no text into NfcText while the blank tag is held brings no alert and leaves
            // the tag empty, so nothing was written.
            Assert.DoesNotContain("alert:", phone.Execute("type NfcText"));
            Assert.True(tag.IsEmpty);

            phone.Open(AppResources.Settings);
            // With the antenna turned off, the NFC page shows the disabled label. Settings is
            // opened in between, so the NFC page is opened again each time.
            NfcAntenna.IsEnabled = false;
            try
            {
                Assert.Contains($"Label NfcErrorLabel \"{AppResources.NfcDisabledLabel}\"", phone.Open(AppResources.Nfc));
            }
            finally
            {
                NfcAntenna.IsEnabled = true;
            }

            phone.Open(AppResources.Settings);
            // Once the antenna is back on, the error label is empty.
            Assert.Contains("Label NfcErrorLabel \"\"", phone.Open(AppResources.Nfc));
            SetSwitches(("EnableNfcToggle", false));
        }

        [Fact]
        public void APP_PRIVACY_the_privacy_statement_and_the_terms_of_use_in_the_users_language_open()
        {
            LogIn();
            phone.Open(AppResources.Privacy);
            // The file the phone was asked to open must match the embedded resource byte for byte.
            Assert.Equal(Resource("eaSie.Resources.Privacy.statement.pdf"), File.ReadAllBytes(Opening("tap PrivacyButton", "eaSie_privacy_statement.pdf")));
            Assert.Equal(Resource("eaSie.Resources.TermsOfUse.termsOfUse_EN.pdf"), File.ReadAllBytes(Opening("tap TermsOfUseButton", "eaSie_terms_of_use.pdf")));

            // AndroidPhone.Run reads and sets the culture on the phone's side. The previous
            // culture is restored in finally.
            var phoneLanguage = AndroidPhone.Run(() => CultureInfo.CurrentCulture);
            AndroidPhone.Run(() => CultureInfo.CurrentCulture = new CultureInfo("de-DE"));
            try
            {
                // With de-DE as the phone's culture, the terms of use open from the German
                // resource.
                Assert.Equal(Resource("eaSie.Resources.TermsOfUse.termsOfUse_DE.pdf"), File.ReadAllBytes(Opening("tap TermsOfUseButton", "eaSie_terms_of_use.pdf")));
            }
            finally
            {
                AndroidPhone.Run(() => CultureInfo.CurrentCulture = phoneLanguage);
            }
        }

        [Fact]
        public void APP_ABOUT_product_version_build_copyright_and_the_licences_show()
        {
            LogIn();
            var about = phone.Open(AppResources.About);
            Assert.Contains($"Label \"{AppResources.ProductName}\"", about);
            Assert.Contains($"Label \"{AppResources.VersionPrefix} {AndroidPhone.VersionName}\"", about);
            Assert.Contains($"Label \"{AppResources.BuildPrefix} {AndroidPhone.VersionCode}\"", about);
            Assert.Contains($"Label \"{AppResources.AppCopyrightString} {DateTime.Today.Year}\"", about);

            // The licences view shows a web view that names the libraries, Serilog among them, and
            // no labels.
            var licences = phone.Execute("tap " + AppResources.Licenses);
            Assert.Contains("WebView \"eaSie eaSie, the chat client", licences);
            Assert.Contains("Serilog", licences);
            Assert.DoesNotContain("Label", licences);

            // The chevron icon leads back from the licences to the about labels.
            about = phone.Execute("tap outline_chevron_left_white_18dp.png");
            Assert.DoesNotContain("WebView", about);
            Assert.Contains($"Label \"{AppResources.ProductName}\"", about);
        }

        [Fact]
        public void APP_IMPRINT_the_imprint_page_shows_and_the_login_pages_imprint_button_opens_the_imprint()
        {
            LogIn();
            Assert.Contains("WebView \"Corporate Information", phone.Open(AppResources.Imprint));
            LogOut();

            // After logout, the login page's imprint button opens a file that must equal the
            // embedded HTML, and the file access service must be able to open it as well.
            var imprint = Opening("tap ImprintButton", "eaSie_imprint.html");
            Assert.Equal(Resource("eaSie.Resources.Imprint.imprint.html"), File.ReadAllBytes(imprint));
            Assert.True(TinyIoCContainer.Current.Resolve<IFileAccess>().OpenAsync(imprint).GetAwaiter().GetResult());
        }

        [Fact]
        public void APP_ANALYSIS_the_analysis_page_shows_the_apps_log()
        {
            LogIn();
            SetSwitches(("EnableAnalysisView", true));
            var marker = Guid.NewGuid().ToString("N");
            var logger = TinyIoCContainer.Current.Resolve<ILoggerFactory>().CreateLogger("PageTests");
            // A fresh GUID marker shows that the page displays this run's entry. A warning shows
            // as [WRN].
            logger.LogWarning("APP-ANALYSIS {Marker}", marker);

            // A line longer than two of the page's blocks (8192 characters each) shows whole, over the blocks it spans.
            var line = string.Concat(Enumerable.Repeat(marker, 600));
            logger.LogWarning("APP-ANALYSIS {Line}", line);
            var page = phone.Open(AppResources.Analysis);
            Assert.Contains("[WRN] APP-ANALYSIS " + marker, page);
            // The page breaks the long line into list items. Removing the "\n  - " joins between
            // them must give back the whole line.
            Assert.Contains(line, page.Replace("\n  - ", string.Empty, StringComparison.Ordinal));
            SetSwitches(("EnableAnalysisView", false));
        }

        // Signs in from the login page unless the app is signed in already; returns the chat page.
        private string LogIn()
        {
            var screen = phone.Screen();
            // Any page other than the login page counts as signed in. The chat is then opened from
            // the menu and its screen returned.
            if (!screen.StartsWith("== LoginPage ==", StringComparison.Ordinal))
            {
                return phone.Open(AppResources.Chat);
            }

            phone.SignIn(server.Port);
            // The chat is ready once both the toolbar menu and the chat input show.
            return phone.WaitFor(page => page.Contains("toolbar: menu") && page.Contains("chatTextInput"), Timeout);
        }

        private void LogOut()
        {
            phone.Open(AppResources.Logout);
            phone.WaitFor(screen => screen.StartsWith("== LoginPage ==", StringComparison.Ordinal), Timeout);
        }

        /// <summary>
        /// Menu items are the lines that start with two spaces and a dash. The four-character
        /// prefix is cut off and the rest trimmed, so "  - Chat" gives "Chat".
        /// </summary>
        private static string[] MenuItems(string menu) =>
            menu.Split('\n').Where(line => line.StartsWith("  - ", StringComparison.Ordinal)).Select(line => line.Substring(4).Trim()).ToArray();

        // Turns the settings page's switches as given, answering the app's questions with yes.
        private void SetSwitches(params (string Switch, bool On)[] switches)
        {
            var screen = phone.Open(AppResources.Settings);
            foreach (var (name, on) in switches)
            {
                // A switch is tapped only when it shows the opposite state, so a switch already in
                // the wanted state is left alone.
                if (screen.Contains($"Switch {name} {(on ? "off" : "on")}"))
                {
                    screen = phone.Execute("tap " + name);
                    if (screen.Contains("alert: "))
                    {
                        // A question raised by the tap is answered Yes, and the screen after the
                        // answer is kept for the check below.
                        screen = phone.Execute("tap " + AppResources.Yes);
                    }
                }

                // Each switch's final state is asserted, whether or not it was tapped.
                Assert.Contains($"Switch {name} {(on ? "on" : "off")}", screen);
            }
        }

        // The file the phone opens after the command.
        private string Opening(string command, string fileName)
        {
            // The count before the command marks where new entries begin. Once the phone has
            // recorded another opened file, the last new entry must end with the expected file
            // name.
            var before = AndroidPhone.Opened.Count;
            phone.Execute(command);
            AndroidPhone.WaitUntil(() => AndroidPhone.Opened.Count > before, Timeout);
            var opened = AndroidPhone.Opened.Skip(before).Last();
            Assert.EndsWith(fileName, opened);
            return opened;
        }

        private static byte[] Resource(string name)
        {
            // Reads an embedded resource from the app's assembly into a byte array for exact
            // comparisons. Both streams are disposed on return.
            using var stream = typeof(App).GetTypeInfo().Assembly.GetManifestResourceStream(name);
            using var bytes = new MemoryStream();
            stream.CopyTo(bytes);
            return bytes.ToArray();
        }
    }
}
