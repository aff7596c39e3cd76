/*
 * Drives the app on the started phone through the launcher's text commands and reads back a text
 * dump of its screen, checking chat features end to end against the class's server, which answers
 * each message with "You said: " followed by its text. The tests type into and tap elements by
 * name or image, then poll. They use phone.WaitFor for screen text and WaitUntil for the Android
 * phone's records (opened files and links, notifications, speech, crashes) and for the app's
 * settings and repository. The phone, its settings and the server are shared by all tests of the
 * class. So any test that switches a setting, the language, the phone version or the server's
 * behaviour switches it back in finally.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Android.OS;
using eaSie.Resources;
using eaSieAppPlatforms.Interfaces;
using EaSieServer;
using Launcher;
using TinyIoC;
using Xunit;
using AndroidPhone = Android.StandIn.Phone;
using DisplayStates = eaSie.Models.DisplayStates;
using Settings = eaSie.Models.Settings;

namespace eaSie.Tests
{
    /// <summary>
    /// The chat's features on the started phone, driven by the launcher's commands: each test starts on the chat page,
    /// signed in to the class's server.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class FeatureTests : IClassFixture<PageServerFixture>
    {
        /// <summary>
        /// Upper bound for every screen and state wait, unless a caller passes its own timeout.
        /// </summary>
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(30);
        private readonly Phone phone;
        private readonly PageServerFixture server;

        /// <summary>
        /// The phone outlives single tests, so the constructor first brings it back to the chat
        /// page. From the login page it signs in on this class's server port, from any other page
        /// it opens Chat, and then it waits until the chat header shows.
        /// </summary>
        public FeatureTests(PhoneFixture phoneFixture, PageServerFixture server)
        {
            phone = phoneFixture.Phone;
            this.server = server;
            if (phone.Screen().StartsWith("== LoginPage ==", StringComparison.Ordinal))
            {
                phone.SignIn(server.Port);
            }
            else if (!phone.Screen().StartsWith("== Chat ==", StringComparison.Ordinal))
            {
                phone.Open("Chat");
            }

            phone.WaitFor(screen => screen.StartsWith("== Chat ==", StringComparison.Ordinal), Wait);
        }

        [Fact]
        public void APP_BUTTONS_the_bots_buttons_show_under_the_chat_and_a_tap_sends_its_content()
        {
            // The bot answers "buttons apple pear" with two buttons under the chat, and tapping
            // one sends its text as a message.
            Send("buttons apple pear");
            phone.WaitFor(screen => screen.Contains("Button \"apple\"") && screen.Contains("Button \"pear\""), Wait);

            phone.Execute("tap pear");

            var chat = WaitForItem("You said: pear");
            // The sent "pear" appears as its own list item, and the apple button no longer shows.
            Assert.Contains("\n  - pear ", chat);
            Assert.DoesNotContain("Button \"apple\"", chat);
        }

        [Fact]
        public void APP_DOCUMENT_a_tapped_document_is_downloaded_stored_marked_and_opened_kept_while_unchanged_and_fetched_again_when_its_copy_is_gone()
        {
            Send("document manual");
            // Tapping the echoed message downloads the document it names.
            phone.Execute("tap You said: document manual");

            // The file lands in the app's external Download folder and holds the request text. The
            // stored message records the same path together with a non-empty ETag.
            var path = WaitUntil(() => AndroidPhone.Opened.FirstOrDefault(opened => opened.EndsWith("/manual.txt", StringComparison.Ordinal)));
            Assert.StartsWith(Path.Combine(AndroidPhone.AppFolder, "external", "files", "Download"), path);
            Assert.Contains("document manual", File.ReadAllText(path));
            var stored = WaitUntil(() => StoredMessages().FirstOrDefault(message => message.Path == path));
            Assert.False(string.IsNullOrEmpty(stored.ETag));
            var written = File.GetLastWriteTimeUtc(path);

            var opened = AndroidPhone.Opened.Count;
            // The write time is moved back one minute to mark the file. After a second tap, the
            // same path is opened and the time is unchanged, which shows the unchanged document
            // was not downloaded again.
            File.SetLastWriteTimeUtc(path, written.AddMinutes(-1));
            phone.Execute("tap You said: document manual");

            WaitUntil(() => AndroidPhone.Opened.Count > opened ? AndroidPhone.Opened.Last() : null);
            Assert.Equal(path, AndroidPhone.Opened.Last());
            Assert.Equal(written.AddMinutes(-1), File.GetLastWriteTimeUtc(path));

            // A stored copy that is gone (a file manager removed it) is downloaded again and opened.
            File.Delete(path);
            opened = AndroidPhone.Opened.Count;
            phone.Execute("tap You said: document manual");

            WaitUntil(() => AndroidPhone.Opened.Count > opened ? AndroidPhone.Opened.Last() : null);
            Assert.Equal(path, AndroidPhone.Opened.Last());
            Assert.Contains("document manual", File.ReadAllText(path));
        }

        [Fact]
        public void APP_LINK_a_tapped_message_with_a_link_opens_in_the_browser()
        {
            Send("link to the echo");

            phone.Execute("tap You said: link to the echo");

            // The link opens with the server's base address and the query text with its spaces
            // left as they are, exactly as the comparison spells it.
            WaitUntil(() => AndroidPhone.Opened.FirstOrDefault(opened => opened == server.BaseAddress + "echo?text=link to the echo"));
        }

        [Fact]
        public void APP_NOTIFY_a_bot_notification_in_the_background_and_a_failed_download_are_notified_and_cleared_on_resume()
        {
            ToggleSetting("EnablePushNotificationToggle");
            AndroidPhone.Version = BuildVersionCodes.S; // Android 12 wants a pending intent's mutability said
            try
            {
                // The message is sent without waiting for its echo, and "sleep" puts the app in
                // the background, so the reply arrives as a notification. Resuming clears the
                // notification, and the reply shows in the chat.
                phone.Execute("type chatTextInput notify me later");
                phone.Execute("tap send_button.png");
                phone.Execute("sleep");

                WaitUntil(() => AndroidPhone.Notifications.FirstOrDefault(notification => notification.Text == "You said: notify me later"));
                phone.Execute("resume");
                WaitUntil(() => AndroidPhone.Notifications.Count == 0 ? "cleared" : null);
                WaitForItem("You said: notify me later");
            }
            finally
            {
                AndroidPhone.Version = BuildVersionCodes.R;
                ToggleSetting("EnablePushNotificationToggle");
            }

            Send("document unreachable");
            // With downloads cut, tapping the document ends in a notification that carries the
            // app's failed-to-load message.
            EaSieServerHost.CutDownloads(server.BaseAddress, true);
            try
            {
                phone.Execute("tap You said: document unreachable");

                WaitUntil(() => AndroidPhone.Notifications.FirstOrDefault(notification => notification.Text.Contains(AppResources.FailedToLoadFileMsg, StringComparison.Ordinal)));
            }
            finally
            {
                EaSieServerHost.CutDownloads(server.BaseAddress, false);
            }

            phone.Execute("sleep");
            phone.Execute("resume");

            // The failed attempts opened the app's circuit breaker: the app resumes once the server can be reached again.
            WaitUntil(() => AndroidPhone.Notifications.Count == 0 ? "cleared" : null, TimeSpan.FromSeconds(60));
            // A full send-and-echo round confirms the app works again.
            Send("reached again");
        }

        [Fact]
        public void APP_SPEAK_with_speech_output_on_the_replies_are_spoken_in_the_apps_language()
        {
            ToggleSetting("EnableSpeechToggle");
            try
            {
                Send("speak to me");
                // Speech output records each spoken text with its language. After the picker
                // switches to Deutsch, the reply comes back in German and is spoken with language
                // "de".
                WaitUntil(() => AndroidPhone.Spoken.Any(spoken => spoken.Text == "You said: speak to me") ? "spoken" : null);

                phone.Open("Settings");
                phone.Execute("type LanguagePicker Deutsch");
                phone.Open("Chat");
                // This is typed directly instead of going through Send, because the German echo
                // "Du hast gesagt: " would not match Send's English wait.
                phone.Execute("type chatTextInput sprich deutsch");
                phone.Execute("tap send_button.png");
                WaitUntil(() => AndroidPhone.Spoken.Any(spoken => spoken.Text == "Du hast gesagt: sprich deutsch" && spoken.Language.Language == "de") ? "spoken" : null);
            }
            finally
            {
                phone.Open("Settings");
                phone.Execute("type LanguagePicker English");
                ToggleSetting("EnableSpeechToggle");
            }

            // With speech output off again, the reply is shown but must not appear among the
            // spoken texts.
            Send("stay silent");
            Assert.DoesNotContain(AndroidPhone.Spoken, spoken => spoken.Text == "You said: stay silent");
        }

        [Fact]
        public void APP_LISTEN_the_microphone_button_sends_what_the_microphone_hears()
        {
            ToggleSetting("EnableSpeechRecognitionToggle");
            try
            {
                // "say" feeds the text to the microphone once the mic button has started
                // listening. The recognised text is sent just like typed text, and typing still
                // works afterwards.
                phone.Execute("tap mic_button.png");
                phone.Execute("say what is the weather");

                WaitForItem("You said: what is the weather");

                phone.Execute("type chatTextInput typed instead");
                phone.Execute("tap send_button.png");
                WaitForItem("You said: typed instead");
            }
            finally
            {
                ToggleSetting("EnableSpeechRecognitionToggle");
            }
        }

        [Fact]
        public void APP_QR_the_scanner_page_shows_its_overlay_and_sends_a_code_read_repeatedly()
        {
            phone.Execute("tap qr_button.png");
            // The scanner page shows the FokusFrame overlay, and a scan raises its counter label
            // to 1 and sends the code.
            var scanner = phone.WaitFor(screen => screen.StartsWith("== ZXingScannerPage ==", StringComparison.Ordinal), Wait);
            Assert.Contains("Frame FokusFrame", scanner);

            phone.Execute("scan machine 7");
            phone.WaitFor(screen => screen.Contains("Label CounterLable \"1\""), Wait);

            WaitForItem("You said: machine 7");
        }

        [Fact]
        public void APP_NFC_READ_a_tag_of_the_apps_type_sends_its_text_and_an_empty_tag_nothing()
        {
            // The bare "nfc" command presents an empty tag, and the chat items before and after it
            // must be equal, because an empty tag sends nothing.
            var items = Items(phone.Screen());
            var screen = phone.Execute("nfc");
            if (screen.Contains("alert: NFC: ", StringComparison.Ordinal))
            {
                // A write the NFC page started and that failed still waits for a tag: this one took it.
                screen = phone.Execute("tap " + AppResources.OK);
            }

            Assert.Equal(items, Items(screen));

            // A tag that carries text sends that text as a message.
            phone.Execute("nfc pump 12");

            WaitForItem("You said: pump 12");
        }

        [Fact]
        public void APP_CONNECTION_the_title_bar_follows_the_connection_a_lost_stream_is_reconnected_and_sleep_pauses_it()
        {
            // A connected app shows a white title bar and the plain antenna image.
            var screen = phone.Screen();
            Assert.Contains("bar #FFFFFFFF", screen);
            Assert.Contains("ImageButton antenna.png", screen);
            var symbols = new List<string>();
            // The list is written by the handler and read by the polling below, so both sides take
            // its lock.
            PropertyChangedEventHandler record = (sender, e) =>
            {
                if (e.PropertyName == nameof(DisplayStates.ImageSourcePath))
                {
                    lock (symbols)
                    {
                        symbols.Add(Settings.DisplayStates.ImageSourcePath);
                    }
                }
            };
            Settings.DisplayStates.PropertyChanged += record;
            try
            {
                // Dropping the server's streams makes the app show the crossed antenna and then,
                // once it has reconnected, the plain one again. These two changes, in this order,
                // must be the only ones recorded.
                EaSieServerHost.DropStreams(server.BaseAddress);

                WaitUntil(() => { lock (symbols) { return symbols.Contains("antenna.png") ? "restored" : null; } });
                Assert.Equal(new[] { "antenna_crossed.png", "antenna.png" }, symbols);
                Send("still there");
            }
            finally
            {
                // Settings.DisplayStates is shared, so the handler is removed even when a wait
                // fails.
                Settings.DisplayStates.PropertyChanged -= record;
            }

            // Sleep puts the connection on hold and resume lifts the hold; a send afterwards
            // checks that the chat still works.
            phone.Execute("sleep");
            WaitUntil(() => Settings.ConnectionState.IsConnectionOnHold ? "paused" : null);
            phone.Execute("resume");
            WaitUntil(() => Settings.ConnectionState.IsConnectionOnHold ? null : "resumed");
            Send("back again");
        }

        /// <summary>Types the text, sends it and waits for the bot's echo.</summary>
        private string Send(string text)
        {
            phone.Execute("type chatTextInput " + text);
            phone.Execute("tap send_button.png");
            return WaitForItem("You said: " + text);
        }

        /// <summary>
        /// Chat list items are the screen lines indented with "  - "; comparing two snapshots shows
        /// whether a message was added.
        /// </summary>
        private static string[] Items(string screen) => screen.Split('\n').Where(line => line.StartsWith("  - ", StringComparison.Ordinal)).ToArray();

        // Waits for a list item showing the text (after a document's icon, before its time).
        private string WaitForItem(string text) =>
            phone.WaitFor(screen => screen.Split('\n').Any(line => line.StartsWith("  - " + text + " ", StringComparison.Ordinal) || (line.StartsWith("  - ", StringComparison.Ordinal) && line.Contains(" " + text + " ", StringComparison.Ordinal))), Wait);

        // Turns a switch of the settings page and confirms the question it asks, then goes back to the chat.
        private void ToggleSetting(string name)
        {
            phone.Open("Settings");
            // Some switches ask for confirmation in an alert, and any alert that appears is
            // answered Yes.
            if (phone.Execute("tap " + name).Contains("alert: ", StringComparison.Ordinal))
            {
                phone.Execute("tap Yes");
            }

            phone.Open("Chat");
            phone.WaitFor(screen => screen.StartsWith("== Chat ==", StringComparison.Ordinal), Wait);
        }

        private static IEnumerable<IMessage> StoredMessages()
        {
            // Reads the messages stored for the current user's name through the app's TinyIoC
            // container, which gives the same repository the app writes to.
            var settings = TinyIoCContainer.Current.Resolve<IEaSieSettings>();
            return TinyIoCContainer.Current.Resolve<IMessagesRepository>().GetUserItems(settings.CurUserSettings.Name);
        }

        /// <summary>
        /// Calls found every 50 ms until it returns non-null. The class constraint lets null mean
        /// "not yet", so callers that only check a condition return a marker string such as
        /// "cleared". On timeout, the exception lists the phone's recorded crashes to show why
        /// nothing appeared.
        /// </summary>
        private static T WaitUntil<T>(Func<T> found, TimeSpan? timeout = null)
            where T : class
        {
            var end = DateTime.UtcNow + (timeout ?? Wait);
            while (true)
            {
                var value = found();
                if (value != null)
                {
                    return value;
                }

                if (DateTime.UtcNow > end)
                {
                    throw new TimeoutException("Not seen in time:\n" + string.Join("\n", AndroidPhone.Crashes));
                }

                System.Threading.Thread.Sleep(50);
            }
        }
    }
}
