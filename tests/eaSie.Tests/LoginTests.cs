/*
 * Drives the app on the phone through typed commands to check sign-in, chat, logout, the
 * remembered sign-in after a restart, and failed sign-ins. The backend is EaSieServer hosts
 * started on the local machine. LoginServerFixture starts two servers on free ports: one signs in
 * a fixed user name with a one-second keep-alive, the other refuses every sign-in. It signs the
 * app out before stopping them. The phone comes from the collection's fixture and may have been
 * left on any page by an earlier test, so each test first reaches a known page through LogIn or
 * ToLoginPage. Screens are compared as text: a page starts with "== Name ==", controls appear as
 * lines such as Entry or Label, and alerts appear as "alert:" lines with their buttons in
 * brackets.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using eaSie.Resources;
using eaSieAppPlatforms.Interfaces;
using EaSieServer;
using Launcher;
using Xunit;
using AndroidPhone = Android.StandIn.Phone;

namespace eaSie.Tests
{
    /// <summary>The backend stand-in for the login tests: a server that signs the user in, and one that refuses every sign-in.</summary>
    public sealed class LoginServerFixture : IAsyncLifetime
    {
        /// <summary>
        /// The name the first server signs users in as. Tests look for it on the chat page and use
        /// it to query the stored messages.
        /// </summary>
        public const string UserName = "Ada Lovelace";

        public string BaseAddress { get; private set; }

        public string RefusingAddress { get; private set; }

        /// <summary>
        /// The ports are read back from the returned addresses, because the sign-in steps type a
        /// port into the login page.
        /// </summary>
        public int Port => new Uri(BaseAddress).Port;

        public int RefusingPort => new Uri(RefusingAddress).Port;

        public async Task InitializeAsync()
        {
            // Port 0 lets the host choose a free port. The command-line style arguments set the
            // user name and a one-second keep-alive.
            BaseAddress = await EaSieServerHost.StartAsync(0, $"--EaSieServer:UserName={UserName}", "--EaSieServer:KeepAliveSeconds=1");
            RefusingAddress = await EaSieServerHost.StartAsync(0, "--EaSieServer:RefuseSignIn=true");
        }

        public async Task DisposeAsync()
        {
            // The app is signed out while its server still runs, so the next test class starts
            // from the login page.
            PageServerFixture.SignOut();
            await EaSieServerHost.StopAsync(BaseAddress);
            await EaSieServerHost.StopAsync(RefusingAddress);
        }
    }

    /// <summary>Sign-in, chat and logout, typed into the app on the phone as a user would, against the backend stand-in.</summary>
    [Collection(AppCollection.Name)]
    public class LoginTests : IClassFixture<LoginServerFixture>
    {
        /// <summary>
        /// The login page's address entry and port entry are named in type commands by their
        /// placeholder texts: the resource placeholder and "443".
        /// </summary>
        private static readonly string AddressEntry = AppResources.EaSieServerPlaceholder;
        private const string PortEntry = "443";
        /// <summary>
        /// Sign-in and bot replies go over the network, so the waits allow up to 90 seconds.
        /// </summary>
        private static readonly TimeSpan Patience = TimeSpan.FromSeconds(90);
        /// <summary>
        /// Matches an alert line and captures the text of its first bracketed button, which
        /// DismissAlerts taps. Multiline lets ^ match at the start of any line of the screen.
        /// </summary>
        private static readonly Regex Alert = new Regex(@"^alert: .*?\[([^\]]+)\]", RegexOptions.Multiline);
        private readonly LoginServerFixture server;
        private readonly Phone phone;

        public LoginTests(PhoneFixture phoneFixture, LoginServerFixture server)
        {
            this.server = server;
            phone = phoneFixture.Phone;
        }

        [Fact]
        public void APP_LOGIN_server_and_port_typed_on_the_login_page_sign_in_and_the_chat_shows_with_the_users_name()
        {
            var chat = LogIn(server.Port);

            Assert.Contains($"Label \"{LoginServerFixture.UserName}\"", chat);
            Assert.Contains("Entry chatTextInput", chat);
        }

        [Fact]
        public void APP_CHAT_a_sent_text_shows_the_bots_reply_arrives_and_both_are_stored()
        {
            LogIn(server.Port);
            // A random eight-character suffix makes the text unique, so the stored-message checks
            // cannot match messages from earlier runs.
            var text = "hello " + Guid.NewGuid().ToString("N").Substring(0, 8);

            phone.Execute($"type chatTextInput {text}");
            phone.Execute("tap send_button.png");
            // The bot's reply echoes the text, which shows that the round trip has finished.
            var chat = phone.WaitFor(screen => screen.Contains($"You said: {text}"), Patience);

            // The user's own message is listed as a "  - text " item line.
            Assert.Contains($"  - {text} ", chat);
            // The repository is read through the app's container, so this checks what was stored
            // and not only what the screen shows. The user's message must have IsBot false and the
            // reply IsBot true.
            var stored = TinyIoC.TinyIoCContainer.Current.Resolve<IMessagesRepository>().GetUserItems(LoginServerFixture.UserName);
            Assert.Contains(stored, message => message.Text == text && !message.IsBot);
            Assert.Contains(stored, message => message.Text == $"You said: {text}" && message.IsBot);
        }

        [Fact]
        public void APP_LOGOUT_logout_ends_the_session_shows_the_login_page_and_deletes_the_messages()
        {
            LogIn(server.Port);
            phone.Execute("type chatTextInput before logout");
            phone.Execute("tap send_button.png");
            phone.WaitFor(screen => screen.Contains("You said: before logout"), Patience);

            var login = LogOut();

            Assert.Contains("Button LoginButton", login);
            // The login page must still show the port typed at sign-in.
            Assert.Contains($"\"{server.Port}\"", login);
            // Logout must leave no messages in the repository.
            Assert.Equal(0, TinyIoC.TinyIoCContainer.Current.Resolve<IMessagesRepository>().CountMessages());
        }

        [Fact]
        public void APP_REMEMBER_the_restarted_phone_shows_the_last_server_and_signs_the_last_user_in()
        {
            LogIn(server.Port);
            // the user's password is remembered apart from the preferences and the database
            var user = TinyIoC.TinyIoCContainer.Current.Resolve<IEaSieSettings>().CurUserSettings;
            // Setting a known password and saving the user gives the two DoesNotContain checks
            // something concrete to search for.
            user.Password = "pass phrase";
            Xamarin.Forms.DependencyService.Resolve<IAppStateService>().SaveUser(user, false);
            Assert.DoesNotContain("pass phrase", File.ReadAllText(Path.Combine(AndroidPhone.AppFolder, "shared_prefs", "settings.json")));
            Assert.DoesNotContain("pass phrase", File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "eaSieDb.db3")));

            // The launcher runs the app as a second process on the phone's user data folder, so
            // only what the app stored can carry over. Disposal sends quit when the test ends.
            using var restarted = new LauncherProcess(AndroidPhone.UserDataFolder);
            var first = restarted.FirstScreen;
            Assert.Contains("== LoginPage ==", first);
            // The address entry shows localhost and the port entry the first server's port, both
            // restored from the earlier sign-in.
            Assert.Contains($"Entry ({AddressEntry}) \"localhost\"", first);
            Assert.Contains($"Entry ({PortEntry}) \"{server.Port}\"", first);

            restarted.Execute("tap Login");
            // Typing answers "! nothing to type into" until the chat input exists, so the command
            // is repeated until it succeeds or Patience runs out.
            var chat = restarted.ExecuteUntil("type chatTextInput again", screen => !screen.StartsWith("! nothing to type into", StringComparison.Ordinal), Patience);
            Assert.Contains($"Label \"{LoginServerFixture.UserName}\"", chat);
        }

        [Fact]
        public void APP_LOGIN_an_empty_server_address_is_refused_on_the_login_page()
        {
            ToLoginPage();
            // The address entry is typed with no text after its name, which leaves it empty.
            phone.Execute($"type {AddressEntry}");
            phone.Execute("tap Login");
            var login = phone.WaitFor(screen => screen.Contains("alert: "), Patience);

            Assert.Contains($"alert: {AppResources.Error}: {AppResources.WrongIP}", login);
            // Once the alert is dismissed, the app is still on the login page.
            Assert.Contains("== LoginPage ==", DismissAlerts());
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void APP_LOGIN_a_server_that_cannot_be_reached_or_refuses_the_sign_in_is_told_on_the_login_page(bool refusing)
        {
            ToLoginPage();
            // FreeLoopbackPort gives a port that nothing listens on, which covers the unreachable
            // case; the refusing server covers the refused case. Both must end in the same
            // authentication-failed alert.
            phone.SignIn(refusing ? server.RefusingPort : EaSieServerHost.FreeLoopbackPort(), "Login");

            var failed = phone.WaitFor(screen => screen.Contains("alert: "), Patience);
            Assert.Contains($"alert: {AppResources.Error}: {AppResources.AuthenticationFailed}", failed);
            // The hint shows on the screen left after the alert, and back from there leads to the
            // login page.
            Assert.Contains($"Label \"{AppResources.AuthenticationFailedHint}\"", DismissAlerts());
            Assert.Contains("== LoginPage ==", phone.Execute("back"));
        }

        // Types the server and port on the login page and logs in; returns the chat once it shows.
        private string LogIn(int port)
        {
            // If an earlier test left the app on the chat, that screen is returned as it is and no
            // new sign-in happens.
            if (phone.Screen().StartsWith("== Chat ==", StringComparison.Ordinal))
            {
                return phone.Screen();
            }

            ToLoginPage();
            phone.SignIn(port, "Login");
            // The wait needs both the chat header and the user's name before it returns.
            return phone.WaitFor(screen => screen.StartsWith("== Chat ==", StringComparison.Ordinal) && screen.Contains(LoginServerFixture.UserName), Patience);
        }

        private string LogOut()
        {
            phone.Open(AppResources.Logout);
            return phone.WaitFor(screen => screen.StartsWith("== LoginPage ==", StringComparison.Ordinal), Patience);
        }

        // Back to the login page from wherever an earlier test left the app.
        private void ToLoginPage()
        {
            // Alerts are dismissed first, so the first line of the screen names the page that is
            // open.
            var screen = DismissAlerts();
            // The authentication view is left with back. Any other page except the login page is
            // left by logging out.
            if (screen.StartsWith("== AuthenticationView ==", StringComparison.Ordinal))
            {
                phone.Execute("back");
            }
            else if (!screen.StartsWith("== LoginPage ==", StringComparison.Ordinal))
            {
                LogOut();
            }
        }

        private string DismissAlerts()
        {
            var screen = phone.Screen();
            // A tap may reveal another alert, so the screen is matched again after each tap until
            // no alert line remains.
            for (var alert = Alert.Match(screen); alert.Success; alert = Alert.Match(screen))
            {
                screen = phone.Execute("tap " + alert.Groups[1].Value);
            }

            return screen;
        }

        /// <summary>The phone restarted as its own process by the launcher, on the same data folder.</summary>
        private sealed class LauncherProcess : IDisposable
        {
            private readonly Process process;

            public LauncherProcess(string dataFolder)
            {
                // The launcher as built in its own folder (beside the tests, the tests' dependencies would be its).
                var launcher = AppContext.BaseDirectory.Replace(Path.Combine("tests", "eaSie.Tests"), Path.Combine("stubs", "Launcher"));
                var start = new ProcessStartInfo("dotnet", Path.Combine(launcher, "Launcher.dll"))
                {
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                };
                // The data folder is passed through the phone's environment variable, so the
                // restarted app reads the same stored settings.
                start.Environment[Phone.DataFolderVariable] = dataFolder;
                process = Process.Start(start);
                // The constructor blocks until the first screen has been printed.
                FirstScreen = ReadScreen();
            }

            public string FirstScreen { get; }

            public string Execute(string command)
            {
                process.StandardInput.WriteLine(command);
                return ReadScreen();
            }

            // Repeats the command until its screen meets the condition, as a user tries again while the app works.
            public string ExecuteUntil(string command, Func<string, bool> screenCondition, TimeSpan timeout)
            {
                var end = DateTime.UtcNow + timeout;
                string screen;
                // Each pass runs the command once. The loop ends on success or at the deadline and
                // returns the last screen either way, so the caller's assertion can show it.
                while (!screenCondition(screen = Execute(command)) && DateTime.UtcNow < end)
                {
                }

                return screen;
            }

            public void Dispose()
            {
                // Quit is asked for first. If the process has not exited after 30 seconds, its
                // whole process tree is killed so the test run is not held up.
                process.StandardInput.WriteLine("quit");
                if (!process.WaitForExit(30000))
                {
                    process.Kill(true);
                }

                process.Dispose();
            }

            // A screen ends with an empty line; lines the phone prints on its own ("[phone] ...") are left out.
            private string ReadScreen()
            {
                var screen = new StringBuilder();
                string line;
                // Blank lines before any content are skipped, because the screen is still empty
                // then. The first blank line after content ends the screen, and so does the end of
                // the output.
                while ((line = ReadLine()) != null && (line.Length > 0 || screen.Length == 0))
                {
                    // Lines the phone prints on its own and the command help are dropped, so only
                    // the page's lines are compared.
                    if (line.Length > 0 && !line.StartsWith("[phone]", StringComparison.Ordinal) && !line.StartsWith("commands:", StringComparison.Ordinal))
                    {
                        screen.AppendLine(line);
                    }
                }

                return screen.ToString();
            }

            private string ReadLine()
            {
                var line = process.StandardOutput.ReadLineAsync();
                // Each line read is bounded by Patience, so a launcher that hangs fails the test
                // with a TimeoutException instead of blocking it.
                return line.Wait(Patience) ? line.Result : throw new TimeoutException("The restarted phone printed nothing.");
            }
        }
    }
}
