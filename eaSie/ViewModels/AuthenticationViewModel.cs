using System;
using System.ComponentModel;
using System.Windows.Input;
using eaSieAppPlatforms;
using eaSieAppPlatforms.Interfaces;
using Xamarin.Forms;

namespace eaSie.ViewModels
{
    /// <summary>
	/// View model specific to authentication, as it is pretty basic anyways
    /// It relies on the active UI solution to render its binding partner <see cref="AuthenticationPage"/>.
    /// </summary>
    /// <seealso cref="BaseViewModel" />
    /// <seealso cref="INotifyPropertyChanged" />
    public class AuthenticationViewModel : BaseViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Loaded into the web view to drop the provider page after authentication or logout.
        /// </summary>
        private const string EmptyPageAddress = "about:blank";

        /// <summary>
        /// The <see cref="ICommand" /> that resets the authentication process of the <see cref="IAuthenticatorEngine" />.
        /// </summary>
        /// <value>
        /// The restart authentication command.
        /// </value>
        public ICommand RestartAuthenticationCommand { get; protected set; }

        /// <summary>
        /// The current width of the <see cref="AuthenticationWebView"/>.
        /// </summary>
        private int webViewWidth = 900;

        /// <summary>
        /// The current height of the <see cref="AuthenticationWebView"/>
        /// </summary>
        private int webViewHeight = 625;

        /// <summary>
		/// Occurs when the authentication engine needs to be reset.
        /// </summary>
        public event EventHandler<EventArgs> Reset;

        private string authSource;

        private bool showLabel;

        private bool showAuthSucceededLabel;

        private bool showAuthWebView;

        private bool authenticationIsCompleted;

        private bool showLogoutSucceededLabel;

        private bool showLogoutInProgressLabel;

        private bool loggedOut;

        private bool showAuthFailedLabel;

        private bool showLogoutFailedLabel;

        private string resultData;

        private string authHost;

        private string authPageTitle = string.Empty;

        private readonly IAuthenticatorEngine authEngine;

        /// <summary>
		/// Gets a value indicating whether the authentication engine is working as user agent or native.
        /// </summary>
        /// <value>
		/// <c>true</c> if this engine works as user agent (integrated webview); otherwise, <c>false</c>.
        /// </value>
		public bool UseIntegratedWebView => this.authEngine.UseManualOidcClientMode;

        /// <summary>
		/// Gets or sets the authentication web view source.
        /// </summary>
        /// <value>
        /// The authentication web view source.
        /// </value>
        public string AuthenticationSource
        {
            get => this.authSource;
            set => this.SetProperty(ref this.authSource, value);
        }

        /// <summary>
		/// Gets or sets the result data of the authentication engine view.
        /// </summary>
        /// <value>
        /// The authenticate result data.
        /// </value>
        public string AuthenticateResultData
        {
            get => this.resultData;
            set => this.SetProperty(ref this.resultData, value);
        }

        /// <summary>
		/// Gets or sets the title of the page which is build by the authentication engine through the <see cref="IAuthenticatorEngine"/> API's.
        /// </summary>
        /// <value>
        /// The authentication page title.
        /// </value>
        public string AuthenticationPageTitle
        {
            get => this.authPageTitle;
            set => this.SetProperty(ref this.authPageTitle, value);
        }

        /// <summary>
        /// Gets or sets the authority to which the authentication relates to.
        /// </summary>
        /// <value>
        /// The authentication host.
        /// </value>
        public string Authority
        {
            get => this.authHost;
            set
            {
                this.SetProperty(ref this.authHost, value);
                // Bindings on AuthenticationPageTitle are refreshed on every set of Authority,
                // even when SetProperty found the value unchanged. The title itself only changes
                // through its own setter.
                this.OnPropertyChanged("AuthenticationPageTitle");
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the authentication is successfully completed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [authentication completed]; otherwise, <c>false</c>.
        /// </value>
        public bool AuthenticationCompleted
        {
            get => this.authenticationIsCompleted;
            set => this.SetProperty(ref this.authenticationIsCompleted, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether user is logged out.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [logged out]; otherwise, <c>false</c>.
        /// </value>
        public bool LoggedOut
        {
            get => this.loggedOut;
            set => this.SetProperty(ref this.loggedOut, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="AuthenticationWebView"/> is visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show authentication web view]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowAuthWebView
        {
            get => this.showAuthWebView;
            set => this.SetProperty(ref this.showAuthWebView, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the success label (indicating that a successful authentication happened).
        /// is visible or not.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show authentication success label]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowAuthSucceededLabel
        {
            get => this.showAuthSucceededLabel;
            set => this.SetProperty(ref this.showAuthSucceededLabel, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether the logout progress label is visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show logout in progress label]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowLogoutInProgressLabel
        {
            get => this.showLogoutInProgressLabel;
            set => this.SetProperty(ref this.showLogoutInProgressLabel, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether logout succeeded label (indicating that the user logged out successfully).
        /// is visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show logout success label]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowLogoutSucceededLabel
        {
            get => this.showLogoutSucceededLabel;
            set => this.SetProperty(ref this.showLogoutSucceededLabel, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether general authentication label is visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show authentication label]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowAuthLabel
        {
            get => this.showLabel;
            set => this.SetProperty(ref this.showLabel, value);
        }

        /// <summary>
        /// Gets or sets the current width of the <see cref="AuthenticationWebView"/>.
        /// </summary>
        /// <value>
        /// The width of the authentication web view.
        /// </value>
        public int WebViewWidth
        {
            get => this.webViewWidth;
            set => this.SetProperty(ref this.webViewWidth, value);
        }

        /// <summary>
        /// Gets or sets the current height of the <see cref="AuthenticationWebView" />.
        /// </summary>
        /// <value>
        /// The height of the authentication web view.
        /// </value>
        public int WebViewHeight
        {
            get => this.webViewHeight;
            set => this.SetProperty(ref this.webViewHeight, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether authentication failed label is visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show authentication failed label]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowAuthFailedLabel
        {
            get => this.showAuthFailedLabel;
            set => this.SetProperty(ref this.showAuthFailedLabel, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether  logout failed label is visible.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show logout failed label]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowLogoutFailedLabel
        {
            get => this.showLogoutFailedLabel;
            set => this.SetProperty(ref this.showLogoutFailedLabel, value);
        }

        /// <summary>
		/// Initializes a new instance of the <see cref="AuthenticationViewModel"/> class.
        /// </summary>
        /// <param name="authEng">The <see cref="IAuthenticatorEngine" />.</param>
        public AuthenticationViewModel(IAuthenticatorEngine authEng)
        {
            // Busy from construction onward. Within this class only an authentication error clears
            // it, and a new init sets it again.
            this.IsBusy = true;
            this.authEngine = authEng;

            // The command parameter is passed to RestartAuthentication but not used there.
            this.RestartAuthenticationCommand = new Command(this.RestartAuthentication);

            // Engine events are subscribed before this view model listens to its own changes.
            // Neither subscription is removed in this class.
            this.SubscribeToAuthEngineevents();
            // Lets a LoggedOut change coming from the view report completion back to the engine.
            this.PropertyChanged += this.HandleViewPropertyChanged;
        }

        /// <summary>
        /// Forwards whatever result data the view has set. This is an empty string right after
        /// ApplyAuthBeginViewSettings.
        /// </summary>
        public void CompleteAuthentication() => this.authEngine.CompleteAuthentication(this.AuthenticateResultData);

        /// <summary>
        /// Engine events may arrive on any thread, and every handler sets bound properties. Each
        /// one is therefore posted to the main thread without waiting, and the handlers run later
        /// in posting order.
        /// </summary>
        private void SubscribeToAuthEngineevents()
        {
            this.authEngine.AuthenticationInit += (sender, args) 
                => Device.BeginInvokeOnMainThread(() 
                    => this.AuthEngineOnAuthenticationInit(sender, args));

            this.authEngine.AuthenticationStart += (sender, args)
                => Device.BeginInvokeOnMainThread(()
                    => this.AuthEngineOnAuthenticationStart(sender, args));

            this.authEngine.AuthenticationCompleted += (sender, args) 
                => Device.BeginInvokeOnMainThread(() 
                    => this.AuthEngineOnAuthenticationCompleted(sender, args));

            this.authEngine.AuthenticationError += (sender, args) 
                => Device.BeginInvokeOnMainThread(() 
                    => this.AuthEngineOnAuthenticationError(sender, args));

            this.authEngine.LogOutStart += (sender, args) 
                => Device.BeginInvokeOnMainThread(() 
                    => this.AuthEngineOnLogoutStart(sender, args));

            this.authEngine.LoggedOut += (sender, args) 
                => Device.BeginInvokeOnMainThread(() 
                    => this.AuthEngineOnLoggedOut(sender, args));

            this.authEngine.LogOutError += (sender, args) 
                => Device.BeginInvokeOnMainThread(() 
                    => this.AuthEngineOnLogOutError(sender, args));
        }

        /// <summary>
        /// Keeps the first 15 characters and appends "..." when the authority is longer than 15.
        /// Example: "login.example-host.com" (22) gives "login.example-h...". A null or shorter
        /// value is returned as is.
        /// </summary>
        private string GetShortenedAuthority()
        {
            string returnValue = this.Authority;
            if (this.Authority != null)
            {
                var length = this.Authority.Length;
                if (length > 15)
                {
                    returnValue = this.Authority.Substring(0, 15);
                    returnValue += "...";
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Prepares all views properties for a new authentication process.
        /// </summary>
        public void AuthenticationStart()
        {
            this.ShowAuthLabel = true;
            this.ShowAuthFailedLabel = false;
            this.ShowAuthSucceededLabel = false;
            this.ShowLogoutInProgressLabel = false;
            this.ShowLogoutSucceededLabel = false;
            this.ShowLogoutFailedLabel = false;
        }

        private void AuthEngineOnAuthenticationStart(object sender, AuthenticationStartEventArgs e)
        {
            // A cancelled start shows the failure label and hides the web view instead of loading
            // the authentication URL.
            if (e.IsCancelled)
            {
                this.ShowAuthLabel = false;
                this.ShowAuthSucceededLabel = false;
                this.ShowAuthFailedLabel = true;
                this.ShowAuthWebView = false;
                return;
            }

            this.ApplyAuthBeginViewSettings();
        }

        private void ApplyAuthBeginViewSettings()
        {
            this.ShowAuthLabel = false;
            this.ShowAuthWebView = true;
            this.ShowAuthSucceededLabel = false;
            this.ShowAuthFailedLabel = false;
            // AuthenticationUrl must be a non-null absolute Uri here, since AbsoluteUri throws for
            // a relative one.
            this.AuthenticationSource = this.authEngine.AuthenticationUrl.AbsoluteUri;
            this.AuthenticationCompleted = false;
            // Cleared so that CompleteAuthentication cannot forward data from an earlier attempt.
            this.AuthenticateResultData = string.Empty;
        }

        private void AuthEngineOnAuthenticationCompleted(object sender, AuthBrowserResultDataEventArgs e)
        {
            this.ShowAuthWebView = false;
            this.ShowAuthLabel = false;
            this.ShowAuthFailedLabel = false;
            this.ShowAuthSucceededLabel = true;
            this.AuthenticationCompleted = true;
            // Navigating to the blank page unloads the provider page once authentication is done.
            this.AuthenticationSource = AuthenticationViewModel.EmptyPageAddress;
        }

        private void AuthEngineOnLogoutStart(object sender, LogoutStartEventArgs args)
        {
            this.ShowAuthSucceededLabel = false;
            this.ShowLogoutInProgressLabel = true;
            this.ShowLogoutSucceededLabel = false;
            this.ShowLogoutFailedLabel = false;
            this.LoggedOut = false;

            // With a logout URI, the web view navigates to it and its visibility is left as is.
            // Without one, the view is cleared and hidden.
            if (args?.LogoutUri != null)
            {
                this.AuthenticationSource = args.LogoutUri.AbsoluteUri;
            }
            else
            {
                this.AuthenticationSource = AuthenticationViewModel.EmptyPageAddress;
                this.ShowAuthWebView = false;
            }
        }

        private void AuthEngineOnLoggedOut(object sender, EventArgs e)
        {
            this.ShowLogoutSucceededLabel = true;
            this.ShowLogoutInProgressLabel = false;
            this.AuthenticationSource = AuthenticationViewModel.EmptyPageAddress;

            // A completed logout raises Reset so that listeners can start over.
            this.OnReset();
        }

        private void AuthEngineOnLogOutError(object sender, EventArgs args)
        {
            this.ShowAuthSucceededLabel = false;
            this.ShowLogoutInProgressLabel = false;
            this.ShowLogoutFailedLabel = true;
        }

        private void AuthEngineOnAuthenticationError(object sender, AuthenticationFeedbackEventArgs e)
        {
            this.IsBusy = false;

            // Only timeouts and connections that were never established switch to the failure
            // label. Other statuses just clear the busy state.
            if (e.NetworkStatus == NetworkCodeEnum.Timeout || e.NetworkStatus == NetworkCodeEnum.ConnectionNotEstablished)
            {
                this.ShowAuthLabel = false;
                this.ShowAuthFailedLabel = true;
            }
        }

        private void HandleViewPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Fires only on a change to true, because SetProperty raises nothing for an equal
            // value. The reset to false in AuthEngineOnLogoutStart therefore never calls the
            // engine.
            if (e.PropertyName.Equals("LoggedOut", StringComparison.InvariantCulture) && this.loggedOut)
            {
                this.authEngine.LogoutComplete(string.Empty);
            }
        }

        /// <summary>
        /// Called when the Authentication engine initiates its authentication process .
        /// Authentication engines return the authority here.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">eaSieAppPlatforms.AuthenticationStartEventArgs event arguments provided
        /// by the authentication engine (<see cref="AuthenticationStartEventArgs"/>.</param>
        private void AuthEngineOnAuthenticationInit(object sender, AuthenticationStartEventArgs e)
        {
            this.IsBusy = true;

            // Only the host part is kept. A malformed or relative authority leaves Authority and
            // the page title unchanged.
            if (Uri.TryCreate(e.Authority, UriKind.Absolute, out var result))
            {
                this.Authority = result.Host;
                // Must follow the Authority assignment, because GetShortenedAuthority reads
                // Authority.
                this.AuthenticationPageTitle = "Authenticate with " + this.GetShortenedAuthority();
            }
        }

        /// <summary>
        /// Resets the current authentication process - and restart <see cref="AuthenticationViewModel"/>.
        /// </summary>
        /// <param name="status">The status.</param>
        private void RestartAuthentication(object status)
        {
            // The labels are reset and Reset is raised before the engine is aborted.
            this.AuthenticationStart();
            this.OnReset();

            this.authEngine.Abort();
        }

        /// <summary>
        /// Triggers the <see cref="Reset" /> event.
        /// </summary>
        private void OnReset()
        {
            this.Reset?.Invoke(this, EventArgs.Empty);
        }
    }
}
