// Stand-in for the phone the app runs on, its screen and the user's hands (used by Program and by the app's tests):
// it starts the app as Android does (Android.StandIn.Phone.Launch: MainApplication, then the main launcher activity),
// prints the current page, and carries out the user's commands the way the platform's renderers pass them on.
namespace Launcher
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics.Tracing;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Platform.Android;
    using AndroidPhone = Android.StandIn.Phone;
    using Looper = Android.OS.Looper;
    using MotionEvent = Android.Views.MotionEvent;
    using MotionEventActions = Android.Views.MotionEventActions;

    public sealed class Phone : IDisposable
    {
        /// <summary>The environment variable that names the phone's data folder (the apps' folders, settings, databases, downloads).</summary>
        public const string DataFolderVariable = "EASIE_PHONE_DATA";

        public const string Help = "commands: tap <x:Name or text> | tap menu | type <x:Name, placeholder or picker> <text> | back | say <text> | scan <text> | nfc [<text>] | sleep | resume | quit";

        /// <summary>The button that opens a flyout page's menu.</summary>
        public const string MenuButton = "menu";

        private static readonly TimeSpan Settle = TimeSpan.FromMilliseconds(150);
        private static readonly RunningTasks Running = new RunningTasks();
        private readonly string documentsFolder = Environment.GetEnvironmentVariable("XDG_DOCUMENTS_DIR");
        private readonly string temporaryFolder = Environment.GetEnvironmentVariable("TMPDIR");

        /// <summary>Starts the phone with its data in <paramref name="dataFolder"/> (null: the default folder); it prints what the device shows or says on <paramref name="terminal"/>.</summary>
        public Phone(string dataFolder = null, TextWriter terminal = null)
        {
            if (!string.IsNullOrEmpty(dataFolder))
            {
                AndroidPhone.UserDataFolder = dataFolder;
            }

            AndroidPhone.Terminal = terminal;
        }

        /// <summary>How long a command may keep the app busy before its screen is shown anyway.</summary>
        public TimeSpan CommandTimeout { get; set; } = TimeSpan.FromSeconds(10);

        /// <summary>Installs and starts the app (once in a process: the app keeps static state); returns its first screen once it shows a page and is idle.</summary>
        public string Start()
        {
            AndroidPhone.Launch(typeof(eaSie.Droid.MainApplication).Assembly);
            return WaitFor(_ => IsAppShown(), TimeSpan.FromSeconds(30));
        }

        /// <summary>Carries out one command line and returns the screen once the app is idle again.</summary>
        public string Execute(string command)
        {
            var parts = command.Trim().Split(' ', 2);
            var argument = parts.Length > 1 ? parts[1].Trim() : string.Empty;
            string error = null;
            switch (parts[0])
            {
                case "tap":
                    error = AndroidPhone.Run(() => IsAppShown() ? Tap(argument) : "the app is not on the screen");
                    break;
                case "type":
                    error = AndroidPhone.Run(() => IsAppShown() ? Type(argument) : "the app is not on the screen");
                    break;
                case "back":
                    AndroidPhone.PressBack();
                    break;
                case "say":
                    AndroidPhone.Hear(argument);
                    break;
                case "scan":
                    error = ZXing.Net.Mobile.Android.ScannerCamera.Show(argument) ? null : "no scanner looks through the camera";
                    break;
                case "nfc":
                    Plugin.NFC.NfcAntenna.Hold(argument);
                    break;
                case "sleep":
                    AndroidPhone.GoToBackground();
                    break;
                case "resume":
                    AndroidPhone.BringToForeground();
                    break;
                default:
                    error = "unknown command: " + command + "\n" + Help;
                    break;
            }

            // The user waits while the app works: its main thread is busy or its page shows a running activity indicator.
            var end = DateTime.UtcNow + CommandTimeout;
            WaitForIdle(CommandTimeout);
            var screen = Screen();
            while (screen.Contains("\n(busy") && DateTime.UtcNow < end)
            {
                Thread.Sleep(50);
                WaitForIdle(end - DateTime.UtcNow);
                screen = Screen();
            }

            return error == null ? screen : "! " + error + "\n" + screen;
        }

        /// <summary>Waits until the screen meets the condition (checked whenever the app is idle); TimeoutException otherwise.</summary>
        public string WaitFor(Func<string, bool> screenCondition, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (true)
            {
                WaitForIdle(end - DateTime.UtcNow);
                var screen = Screen();
                if (screenCondition(screen))
                {
                    return screen;
                }

                if (DateTime.UtcNow >= end)
                {
                    throw new TimeoutException("The screen did not show what was awaited:\n" + screen + string.Join("\n", AndroidPhone.Crashes));
                }

                Thread.Sleep(50);
            }
        }

        /// <summary>What the screen shows: the current page's title, its visible elements, toolbar items and a pending alert.</summary>
        public string Screen() => AndroidPhone.Run(() =>
        {
            var text = new StringBuilder();
            if (!IsAppShown())
            {
                return $"[{AndroidPhone.CurrentActivity?.GetType().Name ?? "home screen"}]\n";
            }

            var page = CurrentPage(Application.Current.MainPage);
            text.Append("== ").Append(string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title).AppendLine(" ==");
            if (page.Parent is NavigationPage navigationPage && NavigationPage.GetHasNavigationBar(page) && navigationPage.BarBackgroundColor != Color.Default)
            {
                text.Append("bar ").AppendLine(navigationPage.BarBackgroundColor.ToHex());
            }

            foreach (var element in Visible(page))
            {
                var line = Describe(element);
                if (line != null)
                {
                    text.AppendLine(line);
                }
            }

            var toolbarItems = page.ToolbarItems.Select(ToolbarItemText).ToList();
            if (ClosedFlyout(Application.Current.MainPage) != null)
            {
                toolbarItems.Insert(0, MenuButton);
            }

            if (toolbarItems.Count > 0)
            {
                text.Append("toolbar: ").AppendLine(string.Join(" | ", toolbarItems));
            }

            if (Page.PendingAlert is AlertArguments alert)
            {
                text.AppendLine($"alert: {alert.Title}: {alert.Message} " + string.Concat(new[] { alert.Accept, alert.Cancel }.Where(button => button != null).Select(button => $"[{button}]")));
            }

            if (Page.PendingActionSheet is ActionSheetArguments sheet)
            {
                text.AppendLine($"choose: {sheet.Title} " + string.Concat(SheetButtons(sheet).Select(button => $"[{button}]")));
            }

            return text.ToString();
        });

        /// <summary>Puts the phone away: the process gets back its own documents and temporary folders (the app had its own).</summary>
        public void Dispose()
        {
            AndroidPhone.Terminal = null;
            Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", documentsFolder);
            Environment.SetEnvironmentVariable("TMPDIR", temporaryFolder);
        }

        // The flyout page whose menu the user can open (its button in the navigation bar), when it is closed and its
        // detail shows its first page (above a pushed page the bar has the back button instead).
        private static FlyoutPage ClosedFlyout(Page page) => page switch
        {
            FlyoutPage flyoutPage => flyoutPage.IsPresented || flyoutPage.Detail is NavigationPage { Pages.Count: > 1 } ? null : flyoutPage,
            NavigationPage navigationPage => ClosedFlyout(navigationPage.CurrentPage),
            _ => null,
        };

        private static IEnumerable<string> SheetButtons(ActionSheetArguments sheet) =>
            sheet.Buttons.Append(sheet.Destruction).Append(sheet.Cancel).Where(button => button != null);

        private static bool IsAppShown() => AndroidPhone.CurrentActivity is FormsAppCompatActivity && Application.Current?.MainPage != null;

        private static Page CurrentPage(Page page)
        {
            return page switch
            {
                NavigationPage navigationPage => CurrentPage(navigationPage.CurrentPage),
                FlyoutPage flyoutPage => flyoutPage.IsPresented ? flyoutPage.Flyout : CurrentPage(flyoutPage.Detail),
                _ => page,
            };
        }

        // The page's visible elements in order: its title view, then its content.
        private static IEnumerable<Element> Visible(Element root)
        {
            if (root is Page page && NavigationPage.GetTitleView(page) is View titleView)
            {
                foreach (var element in Visible(titleView))
                {
                    yield return element;
                }
            }

            if (root is VisualElement visual && !visual.IsVisible)
            {
                yield break;
            }

            yield return root;
            if (root is ListView)
            {
                yield break;
            }

            foreach (var child in root.LogicalChildren)
            {
                foreach (var element in Visible(child))
                {
                    yield return element;
                }
            }
        }

        private static string Describe(Element element)
        {
            var name = string.IsNullOrEmpty(element.StyleId) ? string.Empty : " " + element.StyleId;
            var disabled = element is VisualElement visual && !visual.IsEnabled ? " (disabled)" : string.Empty;
            return element switch
            {
                Label label => $"Label{name} \"{LabelText(label)}\"",
                Button button => $"Button{name} \"{button.Text}\"{disabled}",
                ImageButton imageButton => $"ImageButton{name} {ElementText(imageButton)}{disabled}",
                eaSie.Views.CustomElements.EaSieIconButton iconButton => $"IconButton{name} {iconButton.Source}{disabled}",
                Entry entry => $"Entry{name} ({entry.Placeholder}) \"{(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text)}\"{disabled}",
                Switch toggle => $"Switch{name} " + (toggle.IsToggled ? "on" : "off") + disabled,
                CheckBox checkBox => $"CheckBox{name} " + (checkBox.IsChecked ? "checked" : "unchecked") + disabled,
                Picker picker => $"Picker{name} \"{picker.SelectedItem}\" ({string.Join(" | ", PickerItems(picker))})" + disabled,
                ListView list => $"List{name}" + string.Concat(ListItems(list).Select(item => "\n  - " + item.Text)),
                WebView webView => $"WebView{name} " + (webView.Source is UrlWebViewSource url ? url.Url : webView.Source is HtmlWebViewSource html ? $"\"{HtmlText(html.Html)}\"" : "(page)"),
                ActivityIndicator indicator => indicator.IsRunning ? $"(busy{name})" : null,
                Frame when name.Length > 0 => $"Frame{name}",
                _ => null,
            };
        }

        // The text a label shows: its spans, or its text (HTML as the browser shows it: tags dropped, entities decoded).
        private static string LabelText(Label label) =>
            label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(span => span.Text))
            : label.TextType == TextType.Html && label.Text != null ? WebUtility.HtmlDecode(Regex.Replace(label.Text, "<[^>]*>", string.Empty))
            : label.Text;

        // HTML as the browser shows it: tags dropped, entities decoded, white space collapsed.
        private static string HtmlText(string html) =>
            html == null ? string.Empty : Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", " ")), @"\s+", " ").Trim();

        // What a toolbar item shows: its text, else its icon.
        private static string ToolbarItemText(ToolbarItem item) =>
            string.IsNullOrEmpty(item.Text) ? (item.IconImageSource as FileImageSource)?.File : item.Text;

        private static IEnumerable<string> PickerItems(Picker picker) =>
            picker.ItemsSource == null ? picker.Items : picker.ItemsSource.Cast<object>().Select(item => item?.ToString());

        // The list's realised cells with the text they show.
        private static IEnumerable<(Cell Cell, int Index, string Text)> ListItems(ListView list) =>
            list.TemplatedItems.Select((cell, index) => (cell, index, CellText(cell)));

        private static string CellText(Cell cell) => string.Join(" ", CellTexts(cell));

        // The texts a cell shows, each of which the user may tap it by.
        private static IEnumerable<string> CellTexts(Cell cell) => (cell switch
        {
            TextCell textCell => new[] { textCell.Text, textCell.Detail },
            ViewCell viewCell => Visible(viewCell.View).Select(ElementText),
            _ => new[] { cell.BindingContext?.ToString() },
        }).Where(text => !string.IsNullOrEmpty(text));

        // What the user sees of an element and may tap it by: its text, or the image an icon button shows.
        private static string ElementText(Element element) => element switch
        {
            Label label => LabelText(label),
            Button button => button.Text,
            ImageButton imageButton => (imageButton.Source as FileImageSource)?.File,
            eaSie.Views.CustomElements.EaSieIconButton iconButton => iconButton.Source,
            _ => null,
        };

        // Idle: nothing waits on the main thread, nor for a thread of the pool (the app's Task.Run work, then its
        // continuations), and no such work is running on another thread than the waiting one.
        private static void WaitForIdle(TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            DateTime? idleSince = null;
            while (DateTime.UtcNow < end)
            {
                if (Looper.MainLooper.IsIdle && ThreadPool.PendingWorkItemCount == 0 && !Running.Elsewhere())
                {
                    idleSince ??= DateTime.UtcNow;
                    if (DateTime.UtcNow - idleSince >= Settle)
                    {
                        return;
                    }
                }
                else
                {
                    idleSince = null;
                }

                Thread.Sleep(10);
            }
        }

        // The tasks (Task.Run work) running from their start to their end, with the thread each runs on, as the runtime's
        // task events tell them.
        private sealed class RunningTasks : EventListener
        {
            private readonly ConcurrentDictionary<int, Thread> running = new ConcurrentDictionary<int, Thread>();

            public bool Elsewhere() => running.Values.Any(thread => thread != Thread.CurrentThread);

            protected override void OnEventSourceCreated(EventSource eventSource)
            {
                if (eventSource.Name == "System.Threading.Tasks.TplEventSource")
                {
                    // Its keywords Tasks (0x2: TaskStarted) and TaskStops (0x40: TaskCompleted).
                    EnableEvents(eventSource, EventLevel.Informational, (EventKeywords)0x42);
                }
            }

            protected override void OnEventWritten(EventWrittenEventArgs eventData)
            {
                var started = eventData.EventName == "TaskStarted";
                if (started || eventData.EventName == "TaskCompleted")
                {
                    var task = (int)eventData.Payload[eventData.PayloadNames.IndexOf("TaskID")];
                    if (started)
                    {
                        running[task] = Thread.CurrentThread;
                    }
                    else
                    {
                        running.TryRemove(task, out _);
                    }
                }
            }
        }

        // A tap as the platform passes it on: a pending alert's button, a toolbar item, a list item, an element named or showing the text.
        private string Tap(string target)
        {
            if (Page.PendingAlert is AlertArguments alert && (target == alert.Accept || target == alert.Cancel))
            {
                alert.SetResult(target == alert.Accept);
                return null;
            }

            if (Page.PendingActionSheet is ActionSheetArguments sheet && SheetButtons(sheet).Contains(target))
            {
                sheet.SetResult(target);
                return null;
            }

            if (target == MenuButton && ClosedFlyout(Application.Current.MainPage) is FlyoutPage flyout)
            {
                flyout.IsPresented = true;
                return null;
            }

            var page = CurrentPage(Application.Current.MainPage);
            var toolbarItem = page.ToolbarItems.FirstOrDefault(item => ToolbarItemText(item) == target || item.StyleId == target);
            if (toolbarItem != null)
            {
                toolbarItem.Activate();
                return null;
            }

            foreach (var element in Visible(page))
            {
                if (element is ListView list)
                {
                    var item = ListItems(list).FirstOrDefault(listItem => listItem.Text == target || CellTexts(listItem.Cell).Contains(target));
                    if (item.Cell != null)
                    {
                        list.NotifyRowTapped(item.Index, item.Cell);
                        return null;
                    }
                }

                if (element is Label label && label.FormattedText != null)
                {
                    var span = label.FormattedText.Spans.FirstOrDefault(candidate => candidate.Text == target && candidate.GestureRecognizers.Count > 0);
                    if (span != null)
                    {
                        foreach (var gesture in span.GestureRecognizers.OfType<TapGestureRecognizer>())
                        {
                            gesture.SendTapped(label);
                        }

                        return null;
                    }
                }

                if (element.StyleId != target && ElementText(element) != target)
                {
                    continue;
                }

                if (element is VisualElement visual && !visual.IsEnabled)
                {
                    return target + " is disabled";
                }

                switch (element)
                {
                    case Button button:
                        button.SendPressed();
                        button.SendReleased();
                        button.SendClicked();
                        return null;
                    case ImageButton imageButton:
                        imageButton.SendPressed();
                        imageButton.SendReleased();
                        imageButton.SendClicked();
                        return null;
                    case Switch toggle:
                        toggle.IsToggled = !toggle.IsToggled;
                        return null;
                    case CheckBox checkBox:
                        checkBox.IsChecked = !checkBox.IsChecked;
                        return null;
                    case VisualElement touchable when Platform.GetRenderer(touchable) is IVisualElementRenderer renderer:
                        renderer.View.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, 0, 0, 0));
                        renderer.View.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, 0, 0, 0));
                        return null;
                    case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                        foreach (var gesture in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                        {
                            gesture.SendTapped(view);
                        }

                        return null;
                }
            }

            return "nothing to tap: " + target;
        }

        // Typing into an entry (named, or found by its placeholder), or picking an item of a picker.
        private string Type(string argument)
        {
            foreach (var element in Visible(CurrentPage(Application.Current.MainPage)))
            {
                switch (element)
                {
                    case Entry entry when Addresses(argument, entry.StyleId, out var text) || Addresses(argument, entry.Placeholder, out text):
                        entry.Text = text;
                        return null;
                    case Picker picker when Addresses(argument, picker.StyleId, out var text) || Addresses(argument, picker.Title, out text):
                        var index = PickerItems(picker).ToList().IndexOf(text);
                        if (index < 0)
                        {
                            return $"{picker.StyleId ?? picker.Title} has no item {text}";
                        }

                        picker.SelectedIndex = index;
                        return null;
                }
            }

            return "nothing to type into: " + argument;
        }

        // Whether the argument starts with the key (a name or placeholder, which may hold spaces); the text is what follows.
        private static bool Addresses(string argument, string key, out string text)
        {
            text = null;
            if (string.IsNullOrEmpty(key) || !(argument == key || argument.StartsWith(key + " ", StringComparison.Ordinal)))
            {
                return false;
            }

            text = argument.Substring(key.Length).Trim();
            return true;
        }
    }
}
