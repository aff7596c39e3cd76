using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using eaSie.Interfaces;
using eaSie.Resources;

using eaSieAppPlatforms;
using eaSieAppPlatforms.Interfaces;

using selnoVik;

using Microsoft.Extensions.Logging;

using Xamarin.Forms;

namespace eaSie.ViewModels
{
    public class LoginViewModel : BasicUserViewModel, IDisposable
    {
        private readonly IEaSieSettings settingsAccess;
        private readonly Lazy<IAppStateService> stateService;
        private bool _wrongPasswordIsVisible;
        private Color _textColorUser;
        private Color _textColorPassword;
        private bool _IsLoginFailed;
        private CancellationTokenSource cts;

        private readonly ILoginProvider loginProvider;
        private readonly ILogger logger;
        private bool disposedValue;

        public event EventHandler<ReportAppStateEventArgs> LoginFailure;

        /// <summary>
        /// eaSieSettings and loginProv must not be null. The constructor reads
        /// CurConnectionSettings and subscribes to SignInError without checks.
        /// </summary>
        public LoginViewModel(IEaSieSettings eaSieSettings, ILoginProvider loginProv, ILogger log) : base(eaSieSettings?.CurUserSettings)
        {
            this.logger = log;
            this.settingsAccess = eaSieSettings;
            this.loginProvider = loginProv;
            // The state service is resolved only on first use, after a successful sign-in.
            this.stateService = new Lazy<IAppStateService>(() => DependencyService.Resolve<IAppStateService>());
            // Provider sign-in errors go through the same path as local validation failures.
            this.loginProvider.SignInError += this.OnLoginFailedEvent;

            this.cts = new CancellationTokenSource();
            this.SubmitCommand = new Command(() =>
            {
                // The timer callback returns false, so it fires once, 0.1 s after the command
                // runs. Each tap starts a separate one-shot submit.
                Device.StartTimer(TimeSpan.FromSeconds(0.1), () =>
                {
                    try
                    {
                        // a failure outside OnSubmit's own catch comes back with the task
                        Task.Run(async () => await this.OnSubmit()).ContinueWith(
                            task =>
                            {
                                // This runs on a pool thread, like all of OnSubmit under Task.Run.
                                // So LoginFailure and the property-changed events may be raised
                                // off the UI thread.
                                this.logger?.LogError(task.Exception, nameof(this.OnSubmit));
                                // GetBaseException unwraps the AggregateException, so subscribers
                                // get the innermost message.
                                this.OnLoginFailedEvent(this, new ReportAppStateEventArgs(ConnectionCodeEnum.Disconnected, AppResources.ChatbotNotAvailable, task.Exception.GetBaseException().Message));
                            },
                            TaskContinuationOptions.OnlyOnFaulted);
                    }
                    catch (Exception exc) when (exc is InvalidOperationException || exc is NullReferenceException || exc is AggregateException)
                    {
                        this.logger?.LogError(exc, ".ctor");
                    }

                    return false;
                });
            });

            var connSettings = this.settingsAccess.CurConnectionSettings;
            this.EaSieServerAddress = connSettings.ServerAddress;
            this.HttpsPort = connSettings.Port;

            IUserSettings userSettings = this.settingsAccess.CurUserSettings;
            if (userSettings != null)
            {
                this.AutoLogInEnabled = userSettings.AutoLogInEnabled;
            }

            MessagingCenter.Send<object, string>(loginProvider, AppResources.StoragePermission, AppResources.StoragePermission);

            if (userSettings != null && userSettings.Locale != null)
            {
                AppResources.Culture = new CultureInfo(userSettings.Locale);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether [automatic log in enabled].
        /// </summary>
        /// <value><c>true</c> if [automatic log in enabled]; otherwise, <c>false</c>.</value>
        public bool AutoLogInEnabled { get; set; }

        /// <summary>
        /// Gets or sets the ea sie server address.
        /// </summary>
        /// <value>The ip.</value>
        public string EaSieServerAddress { get; set; }

        /// <summary>
        /// Gets or sets the HTTPS port.
        /// </summary>
        /// <value>The port.</value>
        public int HttpsPort { get; set; }

        /// <summary>
        /// Gets or sets the submit command.
        /// </summary>
        public System.Windows.Input.ICommand SubmitCommand { get; protected set; }

        /// <summary>
        /// Gets or sets a value indicating whether [wrong password is visible].
        /// </summary>
        /// <value><c>true</c> if [wrong password is visible]; otherwise, <c>false</c>.</value>
        public bool WrongPasswordIsVisible
        {
            get => _wrongPasswordIsVisible;

            set
            {
                _wrongPasswordIsVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the color of the text user.
        /// </summary>
        /// <value>The color of the text user.</value>
        public Color TextColorUser
        {
            get => _textColorUser;

            set
            {
                _textColorUser = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the color of the text password.
        /// </summary>
        /// <value>The color of the text password.</value>
        public Color TextColorPassword
        {
            get => _textColorPassword;

            set
            {
                _textColorPassword = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is login failed.
        /// </summary>
        /// <value><c>true</c> if this instance is login failed; otherwise, <c>false</c>.</value>
        public bool IsLoginFailed
        {
            get => _IsLoginFailed;

            set
            {
                _IsLoginFailed = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Called when [submit].
        /// </summary>
        public async Task OnSubmit()
        {
            // Any sign-in still in flight is cancelled before validation. This happens even when
            // the new input turns out invalid and no new attempt starts.
            this.cts?.Cancel();

            if (!this.CheckInputParameters())
            {
                return;
            }

            // IsBusy is set only once validation has passed, and the finally block always clears
            // it.
            this.IsBusy = true;
            // The old source is disposed only after it was cancelled. Each attempt then gets a
            // fresh, uncancelled token.
            this.cts?.Dispose();
            this.cts = new CancellationTokenSource();
            try
            {
                // Saving settings of connection
                IConnectionSettings connSettings = this.settingsAccess.CurConnectionSettings;
                connSettings.ServerAddress = this.EaSieServerAddress;
                connSettings.Port = this.HttpsPort;

                // Saving settings of user
                IUserSettings userSettings = this.settingsAccess.CurUserSettings;
                userSettings.Name = this.User;
                userSettings.Password = this.Password;
                userSettings.AutoLogInEnabled = this.AutoLogInEnabled;

                var cancelToken = this.cts.Token;
                var result = await this.loginProvider.SignInAsync(
                    userSettings, connSettings, this.settingsAccess.CurBackendConnectionCtx, cancelToken);
                // A false result raises nothing here. Only the provider's SignInError or a caught
                // exception reaches LoginFailure.
                if (result)
                {
                    this.stateService.Value?.SaveUser(userSettings, false);
                    // After sign-in the culture comes from Language, while at construction it came
                    // from Locale.
                    AppResources.Culture = new CultureInfo(userSettings.Language);
                    this.settingsAccess.CurUserSettings.LoggedIn = true;

                    INfcService nfcService = DependencyService.Resolve<INfcService>();
                    // Listeners start only when the service resolves and NFC is enabled. Otherwise
                    // they are stopped, and nothing happens if the service is null.
                    if (nfcService != null && nfcService.IsNfcEnabled)
                    {
                        nfcService.StartServiceListeners();
                    }
                    else
                    {
                        this.logger.LogInformation("LoginViewModel: try to stop nfc listening", nameof(this.OnSubmit));
                        nfcService?.StopServiceListeners();
                    }
                }
            }
            catch (Exception exc) when (exc is HttpRequestException || exc is IOException || exc is NullReferenceException || exc is InvalidOperationException)
            {
                this.OnLoginFailedEvent(
                    this,
                    new ReportAppStateEventArgs(
                        ConnectionCodeEnum.Disconnected,
                        AppResources.ChatbotNotAvailable,
                        this.settingsAccess.CurBackendConnectionCtx.LastBackendErrorMessage));

                this.logger?.LogError(exc, nameof(this.OnSubmit));
            }
            finally
            {
                this.IsBusy = false;
            }
        }

        /// <summary>
        /// Invokes all subscriber to handle the sign in error.
        /// </summary>
        /// <param name="args">The <see cref="ReportAppStateEventArgs"/> instance containing the event data.</param>
        private void InvokeSignInError(ReportAppStateEventArgs args)
        {
            this.LoginFailure?.Invoke(this, args);
        }

        /// <summary>
        /// Called when [login failed event].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void OnLoginFailedEvent(object sender, ReportAppStateEventArgs args)
        {
            // The flag is set before subscribers run, so handlers already see IsLoginFailed as
            // true.
            this.IsLoginFailed = true;
            this.InvokeSignInError(args);
        }

        /// <summary>
        /// Checks the input parameters.
        /// </summary>
        /// <returns>True if all inputs are valid.</returns>
        private bool CheckInputParameters()
        {
            var isSuccess = true;
            // Both checks run, so a blank address raises LoginFailure twice, first with WrongIP
            // and then with DnsNotAvailable.
            if (string.IsNullOrEmpty(this.EaSieServerAddress) || string.IsNullOrWhiteSpace(this.EaSieServerAddress))
            {
                this.OnLoginFailedEvent(this, new ReportAppStateEventArgs(ConnectionCodeEnum.AuthenticationError, AppResources.WrongIP));
                isSuccess = false;
            }

            if (!AdressIsValidHostFormat(EaSieServerAddress))
            {
                this.OnLoginFailedEvent(this, new ReportAppStateEventArgs(ConnectionCodeEnum.AuthenticationError, AppResources.DnsNotAvailable));
                isSuccess = false;
            }

            return isSuccess;
        }

        private static bool AdressIsValidHostFormat(string eaSieServer)
        {
            if (string.IsNullOrWhiteSpace(eaSieServer))
            {
                return false;
            }

            // Only a bare host name, IPv4 or IPv6 address passes. A value with a scheme, path or
            // spaces is Unknown, and the port is kept separately in HttpsPort.
            return Uri.CheckHostName(eaSieServer) != UriHostNameType.Unknown;
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    cts?.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
