using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

using eaSie.Interfaces;
using eaSie.Models;
using eaSie.Models.EventArgs;
using eaSie.Resources;

using eaSieAppPlatforms;
using eaSieAppPlatforms.Interfaces;
using eaSieAppPlatforms.Services;

using Microsoft.Extensions.Logging;

using Siemens.evviMex.ClientServices.Contracts;

using Xamarin.Forms;

namespace eaSie.ViewModels
{
    /// <summary>
    /// ChatViewModel
    /// </summary>
    public class ChatViewModel : BaseViewModel
    {
        /// <summary>
        /// One lock guards every Messages access that goes through ExecuteOnCollectionViewSync.
        /// This includes the accesses Xamarin.Forms makes through the synchronization callback.
        /// </summary>
        private readonly object collectionViewSync = new object();

        private readonly IConnectionService connection;
        private readonly IMessagesRepository dataAccess;
        private readonly IEaSieSettings eaSieSettings;
        private readonly ISpeechSynthesis speechSynthesis;
        private readonly INfcService nfcService;
        private readonly IDisplayInfo displayInfo;
        private bool hasChatbotConnection = true;
        private bool isChatInputEnabled = true;
        private bool isSendButtontInputMode;
        private bool isMicrophoneInputMode;
        private bool isMicrophoneRecordingMode;
        private ImageSource inputBtnImageSrc = new FileImageSource { File = LayoutConst.SendButtonImage };
        private ImageSource qrBtnImageSrc = new FileImageSource { File = LayoutConst.QrButtonImage };
        private bool isQRInputButtonEnabled = true;
        private bool isQRInputButtonVisible = true;
        private string chatBtnsBackgroundResourceName = ResourceKeys.DefaultButtonBackground;
        private string backgroundResourceNameOfQrButton = ResourceKeys.DefaultButtonBackground;
        private string backgroundResourceNameOfChatInputBar = ResourceKeys.BackgroundChatInputBar;

        private readonly bool hasCamera;
        private Task _serializeAddingNewMessageTask;
        private CancellationTokenSource _addingNewMessageCancellation;
        private GridLength chatviewHeight;
        private readonly ILogger _logger;

        private bool _listenerAttached;
        private bool areListenersRegistered;

        /// <summary>
        /// Gets the messages.
        /// </summary>
        /// <value>The messages.</value>
        public ObservableCollection<IMessage> Messages { get; private set; }

        /// <summary>
        /// Gets or sets the action buttons.
        /// </summary>
        /// <value>The action buttons.</value>
        public IList<IActionButton> ActionButtons { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is connected to chatbot.
        /// </summary>
        /// <value><c>true</c> if this instance is connected to chatbot; otherwise, <c>false</c>.</value>
        public bool IsConnectedToChatbot
        {
            // The setter raises no change for IsConnectedToChatbot itself. Only the dependent
            // button properties set by SetEnabledStateOfChat notify the view.
            get => this.hasChatbotConnection;
            set
            {
                this.hasChatbotConnection = value;
                this.SetEnabledStateOfChat(value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is input button enabled.
        /// </summary>
        /// <value><c>true</c> if this instance is input button enabled; otherwise, <c>false</c>.</value>
        public bool IsInputButtonEnabled
        {
            get => this.isChatInputEnabled;

            set => this.SetProperty(ref this.isChatInputEnabled, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is send button input mode.
        /// </summary>
        /// <value><c>true</c> if this instance is send button input mode; otherwise, <c>false</c>.</value>
        public bool IsSendButtontInputMode
        {
            get => this.isSendButtontInputMode;

            set
            {
                // The send image is set on every assignment, including false, and before the flag
                // changes.
                this.InputButtonImageSource = new FileImageSource { File = LayoutConst.SendButtonImage };
                this.SetProperty(ref this.isSendButtontInputMode, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is microphone input mode.
        /// </summary>
        /// <value><c>true</c> if this instance is microphone input mode; otherwise, <c>false</c>.</value>
        public bool IsMicrophoneInputMode
        {
            get => this.isMicrophoneInputMode;

            set
            {
                // Only true loads the microphone image. False clears send mode, and that setter
                // loads the send image.
                if (value)
                {
                    this.InputButtonImageSource = new FileImageSource { File = LayoutConst.MicButtonImage };
                }
                else
                {
                    this.IsSendButtontInputMode = value;
                }

                this.SetProperty(ref this.isMicrophoneInputMode, value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is microphone recording mode.
        /// </summary>
        /// <value><c>true</c> if this instance is microphone recording mode; otherwise, <c>false</c>.</value>
        public bool IsMicrophoneRecordingMode
        {
            get => this.isMicrophoneRecordingMode;

            set
            {
                // The microphone image is always set. Only the background depends on whether
                // recording is active.
                this.InputButtonImageSource = new FileImageSource { File = LayoutConst.MicButtonImage };
                if (value)
                {
                    this.BackgroundResourceNameOfChatButtons = ResourceKeys.RecordingIsActiveBackgroundColor;
                }
                else
                {
                    this.BackgroundResourceNameOfChatButtons = ResourceKeys.ChatButtonDefaultBackgroundColor;
                }

                this.SetProperty(ref this.isMicrophoneRecordingMode, value);
            }
        }

        /// <summary>
        /// Gets or sets the input button image source.
        /// </summary>
        /// <value>The input button image source.</value>
        public ImageSource InputButtonImageSource
        {
            get => this.inputBtnImageSrc;

            set
            {
                // Always raises a change, since callers assign a new image instance each time.
                this.inputBtnImageSrc = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the QR scan button image source.
        /// </summary>
        /// <value>
        /// The QR scan button image source.
        /// </value>
        public ImageSource QRScanButtonImageSource
        {
            get => this.qrBtnImageSrc;

            set
            {
                this.qrBtnImageSrc = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [qr code scan enabled].
        /// </summary>
        /// <value><c>true</c> if [qr code scan enabled]; otherwise, <c>false</c>.</value>
        public bool IsQRCodeScanEnabled
        {
            get => this.isQRInputButtonEnabled;

            set => this.SetProperty(ref this.isQRInputButtonEnabled, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is qr code scan visible.
        /// </summary>
        /// <value><c>true</c> if this instance is qr code scan visible; otherwise, <c>false</c>.</value>
        public bool IsQRCodeScanVisible
        {
            get => this.isQRInputButtonVisible;

            set => this.SetProperty(ref this.isQRInputButtonVisible, value);
        }

        /// <summary>
        /// Gets or sets the resource name of the background of the chat buttons.
        /// </summary>
        /// <value>The resource name of the background of the chat buttons.</value>
        public string BackgroundResourceNameOfChatButtons
        {
            get => this.chatBtnsBackgroundResourceName;

            set => this.SetProperty(ref this.chatBtnsBackgroundResourceName, value);
        }

        /// <summary>
        /// Gets or sets the name of the resource name of the background of the qr button.
        /// </summary>
        /// <value>
        /// The name of the resource name of the background of the qr button.
        /// </value>
        public string BackgroundResourceNameOfQrButton
        {
            get => this.backgroundResourceNameOfQrButton;

            set => this.SetProperty(ref this.backgroundResourceNameOfQrButton, value);
        }

        /// <summary>
        /// Gets or sets the name of the resource name of the chat input bar.
        /// </summary>
        /// <value>
        /// The name of the resource name of the chat input bar.
        /// </value>
        public string BackgroundResourceNameOfChatInputBar
        {
            get => this.backgroundResourceNameOfChatInputBar;

            set => this.SetProperty(ref this.backgroundResourceNameOfChatInputBar, value);
        }

        /// <summary>
        /// Gets or sets the height of the chat view.
        /// </summary>
        /// <value>
        /// The height of the chat view.
        /// </value>
        public GridLength ChatViewHeight
        {
            get => this.chatviewHeight;

            set => this.SetProperty(ref this.chatviewHeight, value);
        }

        /// <summary>
        /// Gets the command view height.
        /// </summary>
        /// <value>
        /// The command view height.
        /// </value>
        public GridLength CommandViewHeight => new GridLength(0.0, GridUnitType.Auto);

        /// <summary>
        /// Gets or sets the refresh items command.
        /// </summary>
        public ICommand RefreshItemsCommand { get; protected set; }

        /// <summary>
        /// Gets or sets the attach listeners.
        /// </summary>
        /// <value>
        /// The attach listeners.
        /// </value>
        public ICommand AttachListeners { get; protected set; }

        /// <summary>
        /// Gets or sets the detach listeners.
        /// </summary>
        /// <value>
        /// The detach listeners.
        /// </value>
        public ICommand DetachListeners { get; protected set; }

        /// <summary>
        /// Wrapper for accessing methods with access to message collection.
        /// </summary>
        /// <param name="accessMethod">Function which accesses the message collection.</param>
        public void ExecuteOnCollectionViewSync(Action accessMethod)
        {
            // A null action does nothing. Only argument and invalid-operation failures are logged;
            // any other exception leaves the lock and propagates.
            lock (this.collectionViewSync)
            {
                try
                {
                    accessMethod?.Invoke();
                }
                catch (Exception e) when (e is ArgumentException || e is InvalidOperationException)
                {
                    this._logger.LogError("Failure in warpper ExecuteOnCollectionViewSync: {0}", e.Message);
                }
            }
        }

        /// <summary>
        /// Occurs when [new action buttons available].
        /// </summary>
        public event EventHandler<ActionButtonEventArgs> NewActionButtonsAvailable;

        /// <summary>
        /// Occurs when [detached listeners].
        /// </summary>
        public event EventHandler<EventArgs> DetachedListeners;

        /// <summary>
        /// Occurs when [items loaded].
        /// </summary>
        public event EventHandler<EventArgs> ItemsLoaded;

        /// <summary>
        /// Occurs when [access token expired].
        /// </summary>
        public event EventHandler AccessTokenExpired;

        public ChatViewModel(IEaSieSettings settings, IMessagesRepository msgRepo, ISpeechSynthesis speech, INfcService nfcSer, IDisplayInfo displayInfo, ILogger log)
        {
            this.speechSynthesis = speech;
            this.nfcService = nfcSer;
            this.displayInfo = displayInfo;
            this._logger = log;
            // Resolved here rather than injected, and may be null. Listener registration checks
            // for that.
            this.connection = DependencyService.Resolve<IConnectionService>();
            // Without a camera service, hasCamera stays false and the QR button keeps its initial
            // visible state.
            var camera = DependencyService.Resolve<ICameraService>();
            if (camera != null)
            {
                this.hasCamera = camera.IsCameraAvailable();
                this.IsQRCodeScanVisible = this.hasCamera;
            }

            this.Messages = new ObservableCollection<IMessage>();
            // The collection is registered for synchronization only once this posted action runs
            // on the main thread. From then on, Xamarin.Forms accesses it through the callback
            // under collectionViewSync.
            Device.BeginInvokeOnMainThread(() =>
            {
                BindingBase.EnableCollectionSynchronization(
                     this.Messages, null, this.MessagesObservableCollectionCallback);
            });

            this.RefreshItemsCommand = new Command(() =>
            {
                try
                {
                    // Both IsBusy changes are posted to the main thread. The refresh itself runs
                    // synchronously on the calling thread, so the posted true and false are
                    // applied after it has already finished.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.IsBusy = true;
                    });
                    _ = this.ExecuteRefreshItemsCommand();
                }
                finally
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.IsBusy = false;
                    });
                }
            });

            this.AttachListeners = new Command(() =>
            {
                // Together with areListenersRegistered, this makes a repeated attach a no-op.
                if (!this._listenerAttached)
                {
                    this.RegisterListener();
                    this._listenerAttached = true;
                }
            });

            this.DetachListeners = new Command(() =>
            {
                if (this._listenerAttached)
                {
                    this.UnregisterListener();
                    this._listenerAttached = false;
                }

                // Raised on every detach, even when nothing was attached.
                this.OnDetachListener();
            });
            this.eaSieSettings = settings;
            // An empty language is replaced with English and written back into the current user
            // settings.
            if (string.IsNullOrEmpty(this.eaSieSettings.CurUserSettings.Language))
            {
                this.eaSieSettings.CurUserSettings.Language = SettingsConverter.LangValEnglish;
            }

            this.dataAccess = msgRepo;
            // Runs the mode setter's side effects, which set the input image and send mode from
            // the stored speech setting.
            this.IsMicrophoneInputMode = eaSieSettings.CurUserSettings.SpeechRecognitionEnabled;
            this.BackgroundResourceNameOfChatButtons = ResourceKeys.ChatButtonDefaultBackgroundColor;
        }

        /// <summary>
        /// Called when [detach listener].
        /// </summary>
        private void OnDetachListener()
        {
            this.DetachedListeners?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Only on iOS with a positive height, the chat gets 80% of the screen height in
        /// device-independent units minus height. Example: Height 2436, Density 3 gives 812, and
        /// height 300 gives (812 - 300) * 0.8 = 409.6. Otherwise star sizing fills the remaining
        /// space. The height must stay below the screen height, or the GridLength constructor
        /// throws on the negative value.
        /// </summary>
        internal void UpdateChatAreaBounds(double? height, double? width)
        {
            GridLength chatAreaHeight = new GridLength(1, GridUnitType.Star);
            bool iOS = Device.RuntimePlatform == Device.iOS;
            if (iOS && this.displayInfo != null && height.HasValue && height > 0)
            {
                var actualHeight = this.displayInfo.Height / this.displayInfo.Density;
                var availableHeightForChat = (actualHeight - height) * 0.8;
                chatAreaHeight = new GridLength(availableHeightForChat.Value);
            }

            this.ChatViewHeight = chatAreaHeight;
        }

        /// <summary>
        /// Messagess the observable collection callback.
        /// </summary>
        /// <param name="collection">The collection.</param>
        /// <param name="context">The context.</param>
        /// <param name="accessMethod">The access method.</param>
        /// <param name="writeAccess">if set to <c>true</c> [write access].</param>
        private void MessagesObservableCollectionCallback(
            IEnumerable collection, object context, Action accessMethod, bool writeAccess)
        {
            // The writeAccess flag is ignored, so reads and writes take the same lock.
            this.ExecuteOnCollectionViewSync(accessMethod);
        }

        /// <summary>
        /// Starts the message.
        /// </summary>
        private void StartMessage()
        {
            var welcomeMessage = new Message(
                AppResources.eaSieWelcomeMessage, "eaSie", true, false, string.Empty, this._logger);
            // The welcome message is both shown and stored, so it is loaded from storage on the
            // next refresh.
            this.AddMessageToCollection(welcomeMessage);
            this.AddMessageToDB(welcomeMessage);
        }

        /// <summary>
        /// Registers the listener.
        /// </summary>
        private void RegisterListener()
        {
            if (this.areListenersRegistered)
            {
                return;
            }

            // Subscribes only when the current settings object supports change notification. The
            // same instance must still be current at unregister for the handler to be removed.
            if (this.eaSieSettings.CurUserSettings is INotifyPropertyChanged notifier)
            {
                notifier.PropertyChanged += this.UserSettingsChanged;
            }

            this.dataAccess.MessagesCleared += this.ClearMessagesView;

            if (this.connection != null)
            {
                this.connection.MessageReceived += this.OnMessageReceived;
                this.connection.ConnectionStateChanged += this.OnConnectionStateChanged;
            }

            if (this.nfcService != null)
            {
                this.nfcService.NFCReceived += this.OnNFCMessageReceived;
            }

            this.areListenersRegistered = true;
        }

        /// <summary>
        /// Unregisters the listener.
        /// </summary>
        private void UnregisterListener()
        {
            if (this.eaSieSettings.CurUserSettings is INotifyPropertyChanged notifier)
            {
                notifier.PropertyChanged -= this.UserSettingsChanged;
            }

            this.dataAccess.MessagesCleared -= this.ClearMessagesView;

            if (this.connection != null)
            {
                this.connection.MessageReceived -= this.OnMessageReceived;
                this.connection.ConnectionStateChanged -= this.OnConnectionStateChanged;
            }

            if (this.nfcService != null)
            {
                this.nfcService.NFCReceived -= this.OnNFCMessageReceived;
            }

            this.areListenersRegistered = false;
        }

        /// <summary>
        /// Users the settings changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="PropertyChangedEventArgs"/> instance containing the event data.</param>
        private void UserSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if ("SpeechRecognitionEnabled".Equals(e.PropertyName, StringComparison.InvariantCulture))
            {
                this.IsMicrophoneInputMode = this.eaSieSettings.CurUserSettings.SpeechRecognitionEnabled;
            }
        }

        /// <summary>
        /// Clears the messages view.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">EventArgs of clear messages action.</param>
        private void ClearMessagesView(object sender, EventArgs e)
        {
            // Runs on whichever thread raises MessagesCleared and is not posted to the main
            // thread.
            this.Messages.Clear();
        }

        /// <summary>
        /// Called when [message received].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="MessageEventArgs"/> instance containing the event data.</param>
        private void OnMessageReceived(object sender, MessageEventArgs e)
        {
            var message = e.Message;
            // Messages with an empty Id are dropped entirely: not spoken, stored or shown.
            if (message.Id == Guid.Empty)
            {
                return;
            }

            IUserSettings currentSettings = this.eaSieSettings.CurUserSettings;
            if (this.speechSynthesis != null && currentSettings.SpeechEnabled &&
                !string.IsNullOrEmpty(message.TextToSpeech))
            {
                speechSynthesis.Speak(message.TextToSpeech);
            }

            // Stored right away, but shown only once the posted main-thread add runs.
            AddMessageToDB(message);
            AddMessageToCollection(message);

            if (message.IsNotification && currentSettings.PushNotificationEnabled)
            {
                // Android uses the "LocalNotification" key; every other platform uses
                // "Notification".
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        MessagingCenter.Send<object, string>(this, "LocalNotification", message.Text);
                        break;
                    case Device.UWP:
                        MessagingCenter.Send<object, string>(this, "Notification", message.Text);
                        break;
                    default:
                        MessagingCenter.Send<object, string>(this, "Notification", message.Text);
                        break;
                }
            }

            // Replaced on every message, even with null. The event is raised only when buttons
            // exist and someone is subscribed.
            this.ActionButtons = message.ActionButtons;
            if (this.NewActionButtonsAvailable != null && this.ActionButtons != null &&
                this.ActionButtons.Count != 0)
            {
                this.OnNewActionButtonsAvailable(this.ActionButtons);
            }
        }

        /// <summary>
        /// Called when [new action buttons available].
        /// </summary>
        /// <param name="buttons">The buttons.</param>
        private void OnNewActionButtonsAvailable(IList<IActionButton> buttons)
        {
            if (buttons != null && buttons.Count != 0)
            {
                var handler = this.NewActionButtonsAvailable;
                handler?.Invoke(this, new ActionButtonEventArgs(buttons));
            }
        }

        /// <summary>
        /// Adds the message to db.
        /// </summary>
        /// <param name="message">The message.</param>
        private void AddMessageToDB(IMessage message)
        {
            this.dataAccess.Add(message);
        }

        /// <summary>
        /// Adds the message to collection.
        /// </summary>
        /// <param name="message">The message.</param>
        private void AddMessageToCollection(IMessage message)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    this.Messages.Add(message);
                }
                catch (InvalidOperationException ex)
                {
                    // Only an invalid-operation failure is caught. It is logged, and the message
                    // stays stored but unshown.
                    this._logger.LogError("Could not add message to chat. Details: {0}", ex.Message);
                }
            });
        }

        /// <summary>
        /// Called when [message received].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="NfcReceivedEventArgs"/> instance containing the event data.</param>
        internal void OnNFCMessageReceived(object sender, NfcReceivedEventArgs e)
        {
            // The tag content is treated as typed input: shown, stored and sent.
            this.SendUserInput(e.TagMessage);
            this._logger.LogInformation("OnNFCMessageReceived");
        }

        /// <summary>
        /// Downloads the document.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <returns>Task with tuple containing filename, server document ID, error text</returns>
        internal Task<Tuple<string, string, string>> DownloadDocument(IMessage message)
        {
            return this.connection.DownloadDocument(message);
        }

        /// <summary>
        /// Sends the user input.
        /// </summary>
        /// <param name="userInput">The user input.</param>
        internal void SendUserInput(string userInput)
        {
            // The displayed text and the sent text are the same.
            this.SendUserInput(userInput, userInput);
        }

        /// <summary>
        /// Sends a user input overload (which uses a different display text).
        /// </summary>
        /// <param name="userInput">The user input.</param>
        /// <param name="messageDisplayText">The message display text.</param>
        internal void SendUserInput(string userInput, string messageDisplayText)
        {
            // Blank or whitespace-only input is ignored, and nothing is shown, stored or sent.
            if (string.IsNullOrWhiteSpace(userInput))
            {
                return;
            }

            IMessage newUserMessage = new Message(
                messageDisplayText, eaSieSettings.CurUserSettings.Name, false, this._logger);
            this.AddMessageToCollection(newUserMessage);
            this.AddMessageToDB(newUserMessage);

            // Sending runs on the thread pool and is not awaited, so its outcome is not observed
            // here.
            _ = Task.Run(() => this.connection.SendAsync(userInput));
        }

        /// <summary>
        /// Executes the refresh items command.
        /// </summary>
        public IEnumerable<IMessage> ExecuteRefreshItemsCommand()
        {
            // An empty list is returned when loading fails before the stored items are read.
            IEnumerable<IMessage> saveditems = new List<IMessage>();

            try
            {
                saveditems = this.dataAccess.GetUserItems(this.eaSieSettings.CurUserSettings.Name);
                foreach (var item in saveditems)
                {
                    // A link or a path marks the message as a document. The document details come
                    // from its name and link.
                    if (!string.IsNullOrEmpty(item.Link) || !string.IsNullOrEmpty(item.Path))
                    {
                        item.IsDocument = true;
                        item.DocumentDetails = new Document { FileName = item.DocumentName, DocumentUriDetails = item.Link };
                    }

                    // Added directly on the calling thread, not posted to the main thread.
                    this.Messages.Add(item);
                }

                // The welcome message is added only when the user has no stored messages.
                if (!saveditems.Any())
                {
                    this.StartMessage();
                }

                // Not raised when loading fails.
                this.OnItemsLoaded();
            }
            catch (Exception ex) when (ex is SQLite.SQLiteException || ex is NullReferenceException)
            {
                this._logger.LogError("Failed to load items for chat-viewModel{0}", ex);
            }

            return saveditems;
        }

        /// <summary>
        /// Runs the in synchronize with message collection.
        /// </summary>
        /// <param name="synchronizedFunc">The synchronized function.</param>
        /// <exception cref="ArgumentNullException"/>
        public void RunInSyncWithMessageCollection(Func<Task> synchronizedFunc)
        {
            if (synchronizedFunc == null)
            {
                throw new ArgumentNullException(nameof(synchronizedFunc));
            }

            // Each function is chained after the previous task, so they run one at a time in call
            // order. ContinueWith without options runs the next function even when the previous
            // one failed or was cancelled.
            if (this._serializeAddingNewMessageTask != null)
            {
                this._serializeAddingNewMessageTask = this._serializeAddingNewMessageTask.ContinueWith(task => synchronizedFunc.Invoke()).Unwrap();
            }
            else
            {
                // The token source is created only for the first function, and the cancellation
                // check applies only to that first run.
                this._addingNewMessageCancellation = new CancellationTokenSource();
                this._serializeAddingNewMessageTask = Task.Run(() => this._addingNewMessageCancellation.IsCancellationRequested
                                                                                                 ? Task.FromCanceled(this._addingNewMessageCancellation.Token)
                                                                                                 : synchronizedFunc.Invoke());
            }
        }

        /// <summary>
        /// Sets the state of the enabled.
        /// </summary>
        /// <param name="enabled">if set to <c>true</c> [enabled].</param>
        private void SetEnabledStateOfChat(bool enabled)
        {
            string colorResource = ResourceKeys.DefaultButtonBackground;
            // The image follows the current microphone mode in both states, and the background is
            // greyed only when disabled.
            var imgResource = this.IsMicrophoneInputMode ? LayoutConst.MicButtonImage : LayoutConst.SendButtonImage;
            if (enabled)
            {
                this.IsInputButtonEnabled = true;
                this.IsQRCodeScanEnabled = this.hasCamera;
            }
            else
            {
                this.IsInputButtonEnabled = false;
                colorResource = ResourceKeys.ButtonDisabledBackgroundColor;

                // When disconnected, a device with a camera still shows the QR button, but it is
                // disabled.
                if (this.hasCamera)
                {
                    this.IsQRCodeScanVisible = true;
                }

                this.IsQRCodeScanEnabled = false;
            }

            this.InputButtonImageSource = new FileImageSource { File = imgResource };
            this.BackgroundResourceNameOfChatButtons = colorResource;
        }

        /// <summary>
        /// Called when [connection state changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="ReportAppStateEventArgs"/> instance containing the event data.</param>
        private void OnConnectionStateChanged(object sender, ReportAppStateEventArgs args)
        {
            // Codes not listed leave the state unchanged. Token expiry does not disable the chat;
            // it only raises AccessTokenExpired.
            switch (args.InternalCode)
            {
                case ConnectionCodeEnum.Connected:
                case ConnectionCodeEnum.ConnectionRestored:
                    this.IsConnectedToChatbot = true;
                    break;

                case ConnectionCodeEnum.ConnectionLost:
                case ConnectionCodeEnum.ServiceCommunicationError:
                case ConnectionCodeEnum.Unauthorized:
                case ConnectionCodeEnum.AuthenticationFailed:
                    this.IsConnectedToChatbot = false;
                    break;

                case ConnectionCodeEnum.AccessTokenExpired:
                    this.OnAccessTokenExpiry();
                    break;
            }
        }

        /// <summary>
        /// Called when [access token expiry].
        /// </summary>
        private void OnAccessTokenExpiry()
        {
            this.AccessTokenExpired?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when [items loaded].
        /// </summary>
        private void OnItemsLoaded()
        {
            this.ItemsLoaded?.Invoke(this, EventArgs.Empty);
        }
    }
}
