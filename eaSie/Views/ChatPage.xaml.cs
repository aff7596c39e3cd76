/*
 * Drives the chat screen. It builds a ChatViewModel from services resolved through
 * DependencyService, binds it to the page and the input control, and connects user gestures,
 * speech-recognition messages and view-model events to handlers. Typed text, bot action buttons,
 * scanned QR codes and finished speech all end in SendUserInputAndClearInputField, which clears
 * the input and the action buttons before handing the command to the view model. New or loaded
 * messages publish a ScrollToLastMessage message that the page receives itself, and
 * ScrollToMessage debounces those requests before scrolling the list on the main thread. Handlers
 * are attached in OnAppearing, guarded by _eventsAreSubscribed, and detached together when the
 * view model raises DetachedListeners. The _speechFinished and hasTypedSth flags decide whether
 * the send button records speech or sends text, and whether incoming recognition results are
 * accepted.
 */
using Siemens.eaSieClient.DataModel;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using eaSie.Interfaces;
using eaSie.Models;
using eaSie.Models.EventArgs;
using eaSie.Resources;
using eaSie.Services;
using eaSie.ViewModels;
using eaSie.Views.CustomElements;
using eaSieAppPlatforms;
using eaSieAppPlatforms.Exceptions;
using eaSieAppPlatforms.Interfaces;
using selnoVik;
using Microsoft.Extensions.Logging;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace eaSie.Views
{
    /// <summary>
    /// Defines the <see cref="ChatViewPage" />.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class ChatViewPage : CustomPage
    {
        /// <summary>
        /// Defines the wordsPerLine.
        /// </summary>
        private const int wordsPerLine = 4;

        /// <summary>
        /// Defines the MaxLengthInputText.
        /// </summary>
        private const int MaxLengthInputText = 250;

        /// <summary>
        /// Defines the wpfButtonHeight.
        /// </summary>
        private const int wpfButtonHeight = 70;

        /// <summary>
        /// Defines the allPlatformButtonHeight.
        /// </summary>
        private const int allPlatformButtonHeight = 60;

        /// <summary>
        /// Defines the actionButtonMaxWidth.
        /// </summary>
        private const int actionButtonMaxWidth = 100;

        /// <summary>
        /// Defines the viewModel.
        /// </summary>
        private readonly ChatViewModel viewModel;

        /// <summary>
        /// Defines the user.
        /// </summary>
        private readonly IUserSettings user;

        /// <summary>
        /// Defines the _messageRepo.
        /// </summary>
        private readonly IMessagesRepository _messageRepo;

        /// <summary>
        /// Defines the _speechRecognitionInstance.
        /// </summary>
        private readonly ISpeechRecognition _speechRecognitionInstance;

        /// <summary>
        /// Defines the _fileAccess.
        /// </summary>
        private readonly IFileAccess _fileAccess;

        /// <summary>
        /// Defines the _keyBoardHelper.
        /// </summary>
        private readonly IKeyboardHelper _keyBoardHelper;

        /// <summary>
        /// Defines the _speechFinished.
        /// </summary>
        private bool _speechFinished;

        /// <summary>
        /// Defines the selectedItem.
        /// </summary>
        private object selectedItem;

        /// <summary>
        /// Defines the hasTypedSth.
        /// </summary>
        private bool hasTypedSth;

        /// <summary>
        /// Defines the _eventsAreSubscribed.
        /// </summary>
        private bool _eventsAreSubscribed;

        /// <summary>
        /// Defines the _debounceScrollToMessageTask.
        /// </summary>
        private Task _debounceScrollToMessageTask;

        /// <summary>
        /// Defines the _debounceTaskCancellationSource.
        /// </summary>
        private CancellationTokenSource _debounceTaskCancellationSource;

        /// <summary>
        /// Defines the ScanPage.
        /// </summary>
        private ZXingScannerPage ScanPage;

        /// <summary>
        /// Defines the _logger.
        /// </summary>
        private ILogger _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="ChatViewPage"/> class.
        /// </summary>
        public ChatViewPage()
        {
            // Starts as true so that recognition results arriving before the user starts a
            // recording are ignored by the STT subscription.
            _speechFinished = true;
            ILoggerFactory loggerFactory = DependencyService.Resolve<ILoggerFactory>();
            _logger = loggerFactory.CreateLogger<ChatViewPage>();

            On<iOS>().SetUseSafeArea(true);

            _fileAccess = DependencyService.Resolve<IFileAccess>();
            var settings = DependencyService.Resolve<IEaSieSettings>();
            user = settings.CurUserSettings;
            _keyBoardHelper = DependencyService.Resolve<IKeyboardHelper>();
            _messageRepo = DependencyService.Resolve<IMessagesRepository>();
            // The view model becomes the page's binding context here. The input control receives
            // it explicitly once InitializeComponent has run.
            BindingContext = viewModel = new ChatViewModel(
                settings,
                _messageRepo,
                DependencyService.Resolve<ISpeechSynthesis>(),
                DependencyService.Resolve<INfcService>(),
                DependencyService.Resolve<IDisplayInfo>(),
                loggerFactory.CreateLogger("ChatViewModel"));

            // Stores the estimated characters per chat line before the view is built;
            // GetNumberOfMatchingChars falls back to 50 when it cannot measure.
            Settings.DisplayStates.ChatCharactersPerLine = GetNumberOfMatchingChars();
            // Copies the stored connection state, which gates sending in ActionButton_Clicked,
            // Speech_Button_Clicked and SendUserInputAndClearInputField.
            viewModel.IsConnectedToChatbot = Settings.DisplayStates.IsChatbotConnected;
            InitializeComponent();
            // chatInput is a field generated from the XAML and is only assigned inside
            // InitializeComponent, so this line has to come after that call.
            chatInput.BindingContext = viewModel;

            _speechRecognitionInstance = DependencyService.Resolve<ISpeechRecognition>();
            // A missing speech service is only logged; the later start call uses a
            // null-conditional, so the page still works without recognition.
            if (_speechRecognitionInstance == null)
            {
                _logger?.LogInformation("Speech recognition is not available.");
            }

            // Publishes a camera-permission message with the page type as the sender; the same
            // resource string serves as both the message name and its argument.
            MessagingCenter.Send((object)typeof(ChatViewPage), AppResources.CameraPermission, AppResources.CameraPermission);
        }

        /// <summary>
        /// The OnAppearing.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The flag keeps every handler from being added a second time when the page reappears;
            // ViewModelDetachedListeners clears it, so a later appearance subscribes again.
            if (!_eventsAreSubscribed)
            {
                _eventsAreSubscribed = true;
                SubscribeForEvents();
            }

            // Desktop-style apps get keyboard focus in the input as soon as the page shows.
            if (EaSiePlatformSupport.IsDesktopAppBehavior)
            {
                chatInput.chatTextInput.Focus();
            }
        }

        /// <summary>
        /// The OnDisappearing.
        /// </summary>
        protected override void OnDisappearing()
        {
            // Only defers to the base class; subscriptions stay active while the page is hidden.
            base.OnDisappearing();
        }

        /// <summary>
        /// Scroll to last message in view
        /// to ensure autoscroll when keyboard opens.
        /// </summary>
        /// <param name="sender">the inevitable sender.</param>
        /// <param name="e">event args.</param>
        private void ScrollToMessage(object sender, MessageEventArgs e)
        {
            // Debounce: a pending delayed scroll is cancelled and replaced. A burst of requests,
            // such as five new messages arriving 100 ms apart, therefore yields one scroll 300 ms
            // after the last request.
            if (_debounceScrollToMessageTask != null)
            {
                _debounceTaskCancellationSource.Cancel();
                _debounceTaskCancellationSource.Dispose();
                // remaining task will get disposed by garbage collector
                _debounceScrollToMessageTask = null;
            }

            // The local copy lets the continuation check and dispose its own source even after the
            // field already points to a newer one.
            var cancellationSource = _debounceTaskCancellationSource = new CancellationTokenSource();

            // ContinueWith runs even when the delay is cancelled, which is why the continuation
            // checks IsCancellationRequested itself instead of relying on the task state.
            _debounceScrollToMessageTask = Task.Delay(300, cancellationSource.Token).ContinueWith(
                task =>
                {
                    // only perform the function when the task has not been cancelled,
                    // meaning 300 ms elapsed without scrolling cancellation being set
                    if (!cancellationSource.IsCancellationRequested)
                    {
                        // The scroll is passed to the view model's RunInSyncWithMessageCollection
                        // as a delegate that returns an already completed task.
                        viewModel.RunInSyncWithMessageCollection(() =>
                        {
                            ScrollToMessageInt(e);
                            return Task.CompletedTask;
                        });
                        _debounceScrollToMessageTask = null;
                    }

                    cancellationSource.Dispose();
                });
        }

        /// <summary>
        /// The ScrollToMessageInt.
        /// </summary>
        /// <param name="e">The e<see cref="MessageEventArgs"/>.</param>
        private void ScrollToMessageInt(MessageEventArgs e)
        {
            // Scrolling the ListView has to happen on the UI thread, while this method is reached
            // from a task continuation.
            Device.BeginInvokeOnMainThread(
                () =>
                {
                    ScrollToPosition scrollPosition = ScrollToPosition.MakeVisible;
                    // Without a specific message, the target is the newest one; an empty list
                    // leaves nothing to scroll to.
                    IMessage message = e.Message ?? viewModel.Messages.LastOrDefault();

                    // New messages are scrolled fully to the end of the list; other requests only
                    // bring the message into view.
                    if (e.IsNewMessage)
                    {
                        scrollPosition = ScrollToPosition.End;
                    }

                    if (message != null)
                    {
                        MessagesListView.ScrollTo(message, scrollPosition, false);
                    }
                });
        }

        /// <summary>
        /// The MessagesListView_ItemTappedAsync.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="ItemTappedEventArgs"/>.</param>
        private async void MessagesListView_ItemTappedAsync(object sender, ItemTappedEventArgs e)
        {
            _keyBoardHelper?.HideKeyboard();
            // Taps on items that are not Models.Message are ignored after the keyboard has been
            // hidden.
            Models.Message message = e.Item as Models.Message;
            if (message == null)
            {
                return;
            }

            // A second tap on the same message clears both the list's selection and the remembered
            // item, so the next tap selects it again.
            if (selectedItem == message)
            {
                ((ListView)sender).SelectedItem = null;
                selectedItem = null;
            }
            else
            {
                selectedItem = message;
            }

            // The user's own messages are copied back into the input so they can be edited and
            // resent.
            if (!message.IsBot)
            {
                MessageIsNotFromBot(message);
            }

            // Non-document messages with a link open in the browser; documents always take the
            // download path, even when Link is set.
            if (!message.IsDocument && !string.IsNullOrEmpty(message.Link))
            {
                await MessageIsLink(message);
            }
            else if (message.IsDocument)
            {
                MessageIsDocument(message);
            }
        }

        /// <summary>
        /// The MessageIsDocument.
        /// </summary>
        /// <param name="message">The message<see cref="IMessage"/>.</param>
        private void MessageIsDocument(IMessage message)
        {
            // A stored path whose file no longer exists is cleared along with its ETag. The ETag
            // comparison below then sees a change, and the message is rewritten after the
            // download.
            if (!string.IsNullOrEmpty(message.Path) && !_fileAccess.FileExists(message.Path))
            {
                message.Path = string.Empty;
                message.ETag = string.Empty;
            }

            // Messages already marked as loading are skipped, so a repeated tap does not start
            // another download of the same document.
            if (!message.IsLoading)
            {
                Task.Run(async () =>
                {
                    // The ETag is captured before the download so that the downloaded result can
                    // be compared with it.
                    string currETag = message.ETag;

                    var (path, docName, eTag) =
                        await Task.Run(async () => await viewModel.DownloadDocument(message));

                    // Only a changed ETag rewrites the path, name and link from the download and
                    // persists the message through the repository; an equal ETag leaves the stored
                    // values as they were.
                    if (currETag != eTag)
                    {
                        message.Path = path;
                        message.DocumentName = docName;
                        message.ETag = eTag;
                        message.Link = message.DocumentDetails.DocumentUriDetails;
                        _messageRepo.UpdateMessage(message);
                    }

                    if (!string.IsNullOrEmpty(message.Path))
                    {
                        // The file is opened on the main thread because this code runs inside a
                        // background task.
                        Device.InvokeOnMainThreadAsync(() =>
                        {
                            _fileAccess.OpenAsync(message.Path);
                        });
                    }
                });
            }
        }

        /// <summary>
        /// The MessageIsLink.
        /// </summary>
        /// <param name="message">The message<see cref="IMessage"/>.</param>
        /// <returns>The <see cref="Task"/>.</returns>
        private async Task MessageIsLink(IMessage message)
        {
            try
            {
                // A malformed link makes the Uri constructor throw. That error and argument errors
                // are logged instead of escaping from the async void tap handler.
                await Browser.OpenAsync(new Uri(message.Link));
            }
            catch (Exception ex) when (ex is ArgumentException || ex is UriFormatException)
            {
                _logger.LogError(ex, "Error while using Browser to open link.");
            }
        }

        /// <summary>
        /// The MessageIsNotFromBot.
        /// </summary>
        /// <param name="message">The message<see cref="IMessage"/>.</param>
        private void MessageIsNotFromBot(IMessage message)
        {
            // Overwrites the current input. The resulting TextChanged runs Editor_TextChanged,
            // which truncates the text and switches the microphone mode.
            _logger.LogDebug("Copied text into input field: {0}", message.Text);
            chatInput.chatTextInput.Text = message.Text;
        }

        /// <summary>
        /// The HandleActionButtons.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="ActionButtonEventArgs"/>.</param>
        private void HandleActionButtons(object sender, ActionButtonEventArgs e)
        {
            // The view model can raise this event off the UI thread, so rebuilding the buttons is
            // marshalled to the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                ShowActionButtons(e.ActionButtons);
            });
        }

        /// <summary>
        /// The ClearActionButtons.
        /// </summary>
        private void ClearActionButtons()
        {
            // Removes all buttons but leaves the container's HeightRequest as it is.
            Buttons.Children.Clear();
        }

        /// <summary>
        /// The ShowActionButtons.
        /// </summary>
        /// <param name="args">The args<see cref="IList{IActionButton}"/>.</param>
        private void ShowActionButtons(IList<IActionButton> args)
        {
            // A null or empty list collapses the button row to zero height without adding
            // anything.
            if (args == null || args.Count <= 0)
            {
                Buttons.HeightRequest = 0;
                return;
            }

            // WPF gets a taller row (70) than the other platforms (60) before the buttons are
            // built.
            Buttons.HeightRequest = Device.RuntimePlatform == Device.WPF ? wpfButtonHeight : allPlatformButtonHeight;
            AddActionButtons(args);
        }

        /// <summary>
        /// The AddActionButtons.
        /// </summary>
        /// <param name="args">The args<see cref="IList{IActionButton}"/>.</param>
        private void AddActionButtons(IList<IActionButton> args)
        {
            // Existing buttons are removed first, so each event replaces the row instead of adding
            // to it.
            ClearActionButtons();
            for (int i = 0; i < args.Count; i++)
            {
                string btnText = args[i].DisplayText;
                // Width is 10 per character with a floor of 100. For example, "Yes" gives 30,
                // which is raised to 100, while a 15-character label gives 150.
                int buttonWidth = btnText.Length * 10;

                if (buttonWidth < actionButtonMaxWidth)
                {
                    buttonWidth = actionButtonMaxWidth;
                }

                // The label passes through BtnContent, so texts with more than four words break
                // onto a new line after every fourth word.
                var outerButton = new Button
                {
                    Text = BtnContent(btnText),
                    BackgroundColor = Color.White,
                    FontFamily = (string)Application.Current.Resources[ResourceKeys.FontFamilyBold],
                    TextColor = (Color)Application.Current.Resources[ResourceKeys.DefaultButtonBackground],
                    BorderColor = (Color)Application.Current.Resources[ResourceKeys.DefaultButtonBackground],
                    BorderWidth = 2,
                    CornerRadius = 0,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Fill,
                    WidthRequest = buttonWidth,
                };

                // Font size is 12 except on WPF, which uses the Micro named size and extra
                // padding; the height is 50 on every platform.
                int buttonFontSize = 12;
                if (Device.RuntimePlatform == Device.WPF)
                {
                    buttonFontSize = (int)Device.GetNamedSize(NamedSize.Micro, outerButton);
                    outerButton.Padding = new Thickness(5, 10);
                }

                outerButton.FontSize = buttonFontSize;
                outerButton.HeightRequest = 50;

                // The index is copied into a loop-local variable so that each click handler keeps
                // its own value. On click it indexes viewModel.ActionButtons, so it relies on the
                // list shown here having that collection's order.
                int actionButtonNumber = i;
                outerButton.Clicked += (sender, e) =>
                {
                    ActionButton_Clicked(actionButtonNumber);
                };

                Buttons.Children.Add(outerButton);
            }
        }

        /// <summary>
        /// The BtnContent.
        /// </summary>
        /// <param name="btnText">The btnText<see cref="string"/>.</param>
        /// <returns>The <see cref="string"/>.</returns>
        public string BtnContent(string btnText)
        {
            // Splits on single spaces. Above four words, the text is rebuilt with a space after
            // each word and a line break after every fourth word.
            string output = btnText;

            if (!string.IsNullOrEmpty(btnText))
            {
                string[] words = Regex.Split(btnText, " ");
                int count = words.Length;

                // Example: "a b c d e" has 5 words; after index 3 a break is added, giving "a b c
                // d \ne ". Four or fewer words are returned unchanged.
                if (count > wordsPerLine)
                {
                    int lines = 1;
                    List<string> strings = new List<string>();
                    for (int i = 0; i < count; i++)
                    {
                        strings.Add(words[i]);
                        strings.Add(" ");
                        if ((i + 1) % wordsPerLine == 0)
                        {
                            strings.Add("\n");
                            lines++;
                        }
                    }

                    output = string.Join(string.Empty, strings);
                }

                return output;
            }

            // Null or empty text yields null instead of the input.
            return null;
        }

        /// <summary>
        /// The ActionButton_Clicked.
        /// </summary>
        /// <param name="button">The button<see cref="int"/>.</param>
        public void ActionButton_Clicked(int button)
        {
            _keyBoardHelper?.HideKeyboard();

            // Nothing is sent while disconnected or when the view model holds no buttons, though
            // the keyboard is still hidden.
            if (!viewModel.IsConnectedToChatbot || viewModel.ActionButtons == null || viewModel.ActionButtons.Count < 1)
            {
                return;
            }

            var actionButton = viewModel.ActionButtons[button];
            // When the button's selection is Text, the chat shows the button's label; otherwise it
            // shows its Content. Content is always the command that is sent.
            bool isButtonTextWanted = actionButton.ActionButtonTextContent == Siemens.eaSieClient.DataModel.Selection.Text;
            string messageDisplayText = actionButton.DisplayText;
            if (!isButtonTextWanted)
            {
                messageDisplayText = actionButton.Content;
            }

            SendUserInputAndClearInputField(actionButton.Content, messageDisplayText);
        }

        /// <summary>
        /// The QR_Button_Clicked.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="EventArgs"/>.</param>
        public void QR_Button_Clicked(object sender, EventArgs e)
        {
            // A code is accepted after three identical reads in a row, provided its text is not
            // empty. The first read resets the counter to 2, and each repeat lowers it by one
            // until it reaches 0.
            int resultCount = 2;

            string oldResultText = "";

            // Continuous scanning waits 1000 ms between scans, so confirming one code takes
            // several scan cycles.
            var options = new MobileBarcodeScanningOptions
            {
                DelayBetweenContinuousScans = 1000
            };

            // The overlay shows the remaining count, which is updated after every read.
            ContentView scanView = new QRScanOverlay();

            ScanPage = new ZXingScannerPage(options, scanView);

            ScanPage.OnScanResult += (result) =>
            {
                // A different text restarts the count, so alternating between two codes never
                // reaches zero.
                if (string.Equals(result.Text, oldResultText, StringComparison.InvariantCulture))
                {
                    resultCount--;
                }
                else
                {
                    resultCount = 2;
                }

                (ScanPage.Overlay as QRScanOverlay)?.SetNewCounterValue(resultCount);

                oldResultText = result.Text;
                if (resultCount <= 0)
                {
                    // The scanner is closed and the text sent on the main thread; the scanned text
                    // serves as both the command and the display text.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Navigation.PopAsync();
                        SendUserInputAndClearInputField(result.Text, result.Text);
                    });
                }
            };

            Navigation.PushAsync(ScanPage);
        }

        /// <summary>
        /// The Speech_Button_Clicked.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="EventArgs"/>.</param>
        public void Speech_Button_Clicked(object sender, EventArgs e)
        {
            // A tap while disconnected does nothing, neither sending nor recording.
            if (!viewModel.IsConnectedToChatbot)
            {
                return;
            }

            // The button acts as send when the user has typed something, speech recognition is
            // turned off in the user settings, or the app behaves as a desktop app.
            if (hasTypedSth || !user.SpeechRecognitionEnabled || EaSiePlatformSupport.IsDesktopAppBehavior)
            {
                _logger?.LogTrace($"Speech_Button_Clicked invoked and this.hasTypedSth is {hasTypedSth}");

                var textToSend = chatInput.chatTextInput.Text;

                SendUserInputAndClearInputField(textToSend, textToSend);
            }
            else
            {
                // Clearing _speechFinished lets STT results fill the input and lets the Final
                // message send it.
                _speechFinished = false;
                // Stopping only flips the view-model flag; no method of the recognition service is
                // called on this branch.
                if (viewModel.IsMicrophoneRecordingMode)
                {
                    viewModel.IsMicrophoneRecordingMode = false;
                }
                else
                {
                    viewModel.IsMicrophoneRecordingMode = true;
                    try
                    {
                        _speechRecognitionInstance?.StartSpeechRecognition();
                    }
                    catch (MicNotFoundException ex)
                    {
                        // A missing microphone restores the idle state, so the button and the STT
                        // handling behave as they did before the tap.
                        _logger?.LogError("Failed to start speech recognition. Details: {0}", ex);
                        viewModel.IsMicrophoneRecordingMode = false;
                        _speechFinished = true;
                    }
                }
            }
        }

        /// <summary>
        /// The Editor_TextChanged.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="TextChangedEventArgs"/>.</param>
        public void Editor_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Events without a new text value are ignored entirely.
            if (e?.NewTextValue == null)
            {
                return;
            }

            // Text longer than 250 characters is cut to its first 250, so 260 characters keep
            // positions 0 to 249. The new value raises TextChanged again with the shortened text.
            chatInput.chatTextInput.Text = e.NewTextValue.Length > MaxLengthInputText ? 
                e.NewTextValue.Remove(MaxLengthInputText) : e.NewTextValue;
            _logger?.LogDebug("Editor_TextChanged to {0}", chatInput.chatTextInput.Text);

            // Logic for switching between microphone and send button is not needed when using desktop app.
            if (EaSiePlatformSupport.IsDesktopAppBehavior || !user.SpeechRecognitionEnabled)
            {
                return;
            }

            // Any text marks the input as typed, so Speech_Button_Clicked will send it instead of
            // recording.
            if (e.NewTextValue.Length > 0)
            {
                this.hasTypedSth = true;

                //To stop the appearing of a seperate entry window after pressing the last letter of the STT command
                if (Device.RuntimePlatform == Device.iOS && !_speechFinished)
                {
                    return;
                }

                _logger?.LogDebug("set IsMicrophoneInputMode to false as NewTextValue.Length is {0}", e.NewTextValue.Length);
                // Switches the button to send mode once the user, or finished dictation, has
                // produced text.
                viewModel.IsMicrophoneInputMode = false;
            }
            else
            {
                // Empty text switches back to microphone input; this also happens after sending,
                // when the input is cleared.
                this.hasTypedSth = false;
                _logger?.LogDebug("set IsMicrophoneInputMode to true as NewTextValue.Length is 0");
                viewModel.IsMicrophoneInputMode = true;
            }
        }

        /// <summary>
        /// The SendUserInputAndClearInputField.
        /// </summary>
        /// <param name="chatCommand">The chatCommand<see cref="string"/>.</param>
        /// <param name="messageDisplayText">The messageDisplayText<see cref="string"/>.</param>
        private void SendUserInputAndClearInputField(string chatCommand, string messageDisplayText)
        {
            // The command is logged before the checks, so rejected sends also appear in the trace.
            _logger?.LogTrace("SendUserInputAndClearInputField with command {0}", chatCommand);
            // An empty command or a disconnected chatbot leaves the input and the buttons
            // untouched.
            if (!String.IsNullOrEmpty(chatCommand) && viewModel.IsConnectedToChatbot)
            {
                hasTypedSth = false;

                // The input is cleared before SendUserInput is called. Clearing it raises
                // TextChanged, which restores microphone mode when speech is enabled.
                UpdateChatInputBeforeSending();

                viewModel.SendUserInput(chatCommand, messageDisplayText);
            }
        }

        /// <summary>
        /// The UpdateChatInputBeforeSending.
        /// </summary>
        private void UpdateChatInputBeforeSending()
        {
            chatInput.chatTextInput.Text = string.Empty;

            // After sending the users input, it is assumed that all action buttons will expire
            // therefore all action buttons are ("proactively") removed in the UI
            ClearActionButtons();

            _logger?.LogTrace("Cleared input after sending command.");
        }

        /// <summary>
        /// The SubscribeForEvents.
        /// </summary>
        private void SubscribeForEvents()
        {
            // The text handler enforces the length limit and the switch between microphone and
            // send mode.
            chatInput.chatTextInput.TextChanged += Editor_TextChanged;

            // Recognition text replaces the input only while a recording started by
            // Speech_Button_Clicked has not finished; results after Final are dropped.
            MessagingCenter.Subscribe<ISpeechRecognition, string>(this, "STT", (sender, args) =>
            {
                if (_speechFinished)
                {
                    _logger?.LogTrace("SST after _speechFinished is ignored: {0}", args);
                    return;
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.chatInput.chatTextInput.Text = args;
                    _logger?.LogDebug("STT:Editor_TextChanged to {0}", this.chatInput.chatTextInput.Text);
                });
            });

            // Final sends the current input once and sets _speechFinished, so later results are
            // ignored. On iOS it also ends recording mode, even when nothing was pending.
            MessagingCenter.Subscribe<ISpeechRecognition>(this, "Final", (sender) =>
            {
                if (!_speechFinished)
                {
                    _logger?.LogTrace("Speechrecognition received Final message and sends intput to Chatbot");
                    _speechFinished = true;

                    var textToSend = chatInput.chatTextInput.Text;

                    SendUserInputAndClearInputField(textToSend, textToSend);
                }

                if (Device.RuntimePlatform == Device.iOS)
                {
                    _logger?.LogTrace("set IsMicrophoneInputMode to true as SpeechRecognition received Final and Platform is iOS");
                    viewModel.IsMicrophoneRecordingMode = false;
                }
            });

            // STT messages from an IMessageSender are sent directly as commands, independent of
            // _speechFinished, because MessagingCenter separates them from the recognition ones by
            // sender type.
            MessagingCenter.Subscribe<IMessageSender, string>(this, "STT", (sender, args) =>
            {
                SendUserInputAndClearInputField(args, args);
            });

            // The page both publishes and receives ScrollToLastMessage; every request goes through
            // the debounced ScrollToMessage.
            MessagingCenter.Subscribe<object, string>(this, "ScrollToLastMessage", (sender, arg) =>
            {
                ScrollToMessage(this, MessageEventArgs.Default);
            });

            MessagesListView.ItemTapped += MessagesListView_ItemTappedAsync;

            // Loading, collection changes, new action buttons, detaching and token expiry of the
            // view model are all routed to this page.
            viewModel.ItemsLoaded += ViewModel_ItemsLoaded;
            viewModel.Messages.CollectionChanged += Messages_CollectionChanged;
            viewModel.NewActionButtonsAvailable += HandleActionButtons;
            // DetachedListeners is the only place where these subscriptions are removed again.
            viewModel.DetachedListeners += ViewModelDetachedListeners;
            viewModel.AccessTokenExpired += ViewModelOnAccessTokenExpired;

            // The input control's QR and speech buttons are wired here, not in the XAML.
            chatInput.Click_QR_Button += QR_Button_Clicked;
            chatInput.Click_Speech_Button += Speech_Button_Clicked;
        }

        /// <summary>
        /// The Messages_CollectionChanged.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="NotifyCollectionChangedEventArgs"/>.</param>
        private void Messages_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Changes without NewItems, such as removals and resets, do not trigger a scroll.
            if (e.NewItems != null)
            {
                MessagingCenter.Send<object, string>(this, "ScrollToLastMessage", string.Empty);
            }
        }

        /// <summary>
        /// The ViewModel_ItemsLoaded.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="EventArgs"/>.</param>
        private void ViewModel_ItemsLoaded(object sender, EventArgs e)
        {
            // After the view model reports loaded items, the list scrolls to the newest message.
            MessagingCenter.Send<object, string>(this, "ScrollToLastMessage", string.Empty);
        }

        /// <summary>
        /// The ViewModelOnAccessTokenExpired.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="EventArgs"/>.</param>
        private void ViewModelOnAccessTokenExpired(object sender, EventArgs e)
        {
            // The alert is shown on the main thread because the view model can raise this event
            // from another thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                DisplayAlert(AppResources.InfoHeader, AppResources.AccessTokenExpired, "Ok");
            });
        }

        /// <summary>
        /// The ViewModelDetachedListeners.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="EventArgs"/>.</param>
        private void ViewModelDetachedListeners(object sender, EventArgs e)
        {
            // Removes every handler added in SubscribeForEvents, including this one, so the page
            // stops reacting to the view model and to messages.
            chatInput.chatTextInput.TextChanged -= Editor_TextChanged;

            chatInput.Click_QR_Button -= QR_Button_Clicked;
            chatInput.Click_Speech_Button -= Speech_Button_Clicked;

            viewModel.ItemsLoaded -= ViewModel_ItemsLoaded;
            viewModel.Messages.CollectionChanged -= Messages_CollectionChanged;
            viewModel.NewActionButtonsAvailable -= HandleActionButtons;
            viewModel.AccessTokenExpired -= ViewModelOnAccessTokenExpired;
            MessagesListView.ItemTapped -= MessagesListView_ItemTappedAsync;
            viewModel.DetachedListeners -= ViewModelDetachedListeners;
            MessagingCenter.Unsubscribe<ISpeechRecognition, string>(this, "STT");
            MessagingCenter.Unsubscribe<ISpeechRecognition>(this, "Final");
            MessagingCenter.Unsubscribe<IMessageSender, string>(this, "STT");
            MessagingCenter.Unsubscribe<object, string>(this, "ScrollToLastMessage");

            // Cleared so that the next OnAppearing subscribes again.
            _eventsAreSubscribed = false;
        }

        /// <summary>
        /// Calculate the amount of chars for ChatMessage with 90% left space.
        /// imagebutton with
        /// padding bot with label
        /// message with relation.
        /// </summary>
        /// <returns>The <see cref="int"/>.</returns>
        int GetNumberOfMatchingChars()
        {
            // 50 is the fallback when the display info, the font calculator or a positive display
            // width is missing.
            var matchingCharsAmount = 50;

            var displayInfo = DependencyService.Resolve<IDisplayInfo>();
            var fontSizeCalculator = DependencyService.Resolve<IFontSizeCalc>();
            double? displayWidth = displayInfo?.Width;
            if (displayInfo != null && fontSizeCalculator != null && displayWidth > 0)
            {
                // The calculator returns the part of the long reference string that fits the
                // display width; the length of that part becomes the character count per line.
                string fitsIn90PerscentString = fontSizeCalculator.GetFittingSubstring("HHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHHH", 10, displayWidth.Value);

                matchingCharsAmount = fitsIn90PerscentString.Length;
            }

            return matchingCharsAmount;
        }

        /// <summary>
        /// The CustomPage_Appearing.
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/>.</param>
        /// <param name="e">The e<see cref="EventArgs"/>.</param>
        void CustomPage_Appearing(object sender, EventArgs e)
        {
        // Passes the iOS navigation bar height and width to the view model; a value that is not a
        // double becomes null through the as cast.
        viewModel.UpdateChatAreaBounds(GetValue(NavigationBarHeightProperty) as double?, GetValue(NavigationBarWidthProperty) as double?);
        }
    }
}
