/*
 * Runs the Xamarin.Forms application lifecycle and decides which root page is shown. The
 * constructor registers services through DefaultDependencyService using the last stored username,
 * and builds lazy factories for the login, authentication and main entry pages. OnStart shows a
 * loading page, resolves settings and platform services, wires login provider events that swap
 * MainPage, and then shows the login page. OnSleep and OnResume pause and resume the SSE stream
 * while logged in, flip IsBackground, and move the "Notification" subscription so that on
 * non-desktop platforms messages become system notifications only while the app is backgrounded.
 */
using System;
using System.Globalization;
using System.Threading;
using eaSie.Views;
using Xamarin.Forms;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using eaSie.Services;
using eaSie.Interfaces;
using eaSie.Resources;
using eaSie.Models;
using System.Threading.Tasks;
using eaSieAppPlatforms.Interfaces;
using eaSieAppPlatforms.Services;

namespace eaSie
{
    public partial class App : Xamarin.Forms.Application, IDisposable
    {
        /// <summary>
        /// Set to true at the end of OnSleep and back to false in OnResume; Notify reads it to
        /// decide whether a message becomes a system notification.
        /// </summary>
        public static bool IsBackground { get; private set; }
        public const string MIME_TYPE = "application/com.siemens.easie";
        /// <summary>
        /// Handed to DefaultDependencyService in the constructor and disposed in Dispose(bool).
        /// </summary>
        private CancellationTokenSource _asyncCancellationSource = new CancellationTokenSource();

        private IUserSettings _userSettings = null;
        bool disposedValue;

        private NavigationPage navigationPage;
        public NavigationPage ApplicationPage
        {
            get
            {
                // Built on first access only, so every later read returns the same wrapper around
                // the loading page with its bar hidden.
                if (navigationPage == null)
                {
                    var loadingPage = new LoadingPage();
                    var defaultPage = new DefaultNavigationWrapper(loadingPage);

                    NavigationPage.SetHasNavigationBar(loadingPage, false);
                    navigationPage = defaultPage;
                }

                return navigationPage;
            }
        }

        private static ISettings AppSettings => CrossSettings.Current;

        private readonly Lazy<AppEntryPages> lazyAppNavPages;
        private readonly Lazy<Page> lazyAuthenticationPage;
        private readonly Lazy<Page> lazyLoginPage;
        public App()
        {
            InitializeComponent();

            // Falls back to "eaSie" when no username has been stored yet.
            string lastUsername = AppSettings.GetValueOrDefault(UserSettings.UsernameString, "eaSie");

            // The instance is not kept, so it must be constructed before any
            // DependencyService.Resolve call made later in this class.
            new DefaultDependencyService(lastUsername, false, _asyncCancellationSource);

            // Resource strings follow the device's installed UI culture, not the current thread's
            // culture.
            AppResources.Culture = CultureInfo.InstalledUICulture;

            // Lazy-load the pages to optimize memory usage.
            lazyAppNavPages = new Lazy<AppEntryPages>(() => new AppEntryPages());
            // Built on the first Authenticate event and reused afterwards, with the navigation bar
            // shown.
            lazyAuthenticationPage = new Lazy<Page>(() =>
            {
                var page = new AuthenticationView();
                var navPage = new NavigationPage(page);
                NavigationPage.SetHasNavigationBar(navPage, true);
                return navPage;
            });
            // The same login page instance is reused across sign-in and sign-out cycles, which is
            // why SignOut pops its navigation stack.
            lazyLoginPage = new Lazy<Page>(() =>
            {
                var loginPage = new LoginPage();
                NavigationPage.SetHasNavigationBar(loginPage, false);
                return new NavigationPage(loginPage);
            });
        }

        protected override void OnStart()
        {
            var displayStates = Models.Settings.DisplayStates;

            // The loading page is shown first; UpdateMainPage below queues the swap to the login
            // page on the main thread.
            MainPage = ApplicationPage;

            var eaSieSettings = DependencyService.Resolve<IEaSieSettings>();
            _userSettings = eaSieSettings.CurUserSettings;

            // Drops any earlier "Notification" subscription before the platform check below
            // decides whether to subscribe again.
            HandleMessagingCenterSubscriptions();

            var nfcService = DependencyService.Resolve<INfcService>();
            // NFC listeners start only when the service resolves and NFC is enabled.
            if (nfcService != null && nfcService.IsNfcEnabled)
            {
                nfcService.StartServiceListeners();
            }

            var mediaAccess = DependencyService.Resolve<IMediaAccess>();
            if (mediaAccess != null)
            {
                mediaAccess.OnActivate();
            }

            var loginProvider = DependencyService.Resolve<ILoginProvider>();
            SubscribeToLoginProviderEvents(loginProvider);

            // Not awaited, so OnStart carries on while the permission request runs.
            RequestNotificationPermissionsAsync().ConfigureAwait(false);

            UpdateMainPage(lazyLoginPage.Value);

            // On desktop the subscription lasts for the app's lifetime and Notify always notifies.
            // On other platforms it is removed here and only added back in OnSleep.
            if (EaSiePlatformSupport.IsDesktopAppBehavior)
            {
                MessagingCenter.Subscribe<object, string>(this, "Notification", (sender, args) =>
                {
                    Notify(args);
                });
            }
            else
            {
                MessagingCenter.Unsubscribe<object, string>(this, "Notification");
            }

            // Clear existing notifications on the app start/resume
            MessagingCenter.Send<object, string>(this, "ClearNotifications", "ClearNotifications");

            // When the user has turned off local caching, stored messages are deleted on every
            // start; null settings skip this.
            if (_userSettings != null && _userSettings.LocalCacheEnabled == false)
            {
                var msgRepo = DependencyService.Resolve<IMessagesRepository>();
                msgRepo.DeleteAllMessages();
            }
        }

        protected override async void OnSleep()
        {
            // The hold is set first here and cleared last in OnResume, covering the whole time the
            // stream is down.
            Models.Settings.ConnectionState.SetConnectionOnHold(true);
            var loginProvider = DependencyService.Resolve<ILoginProvider>();
            if (loginProvider != null && loginProvider.IsLoggedIn)
            {
                var connectionService = DependencyService.Resolve<IConnectionService>();
                if (connectionService != null)
                {
                    // Because this method is async void, IsBackground only becomes true after the
                    // disconnect completes.
                    await connectionService.DisconnectSseStreamAsync();
                }
            }

            // on the desktop the subscription made in OnStart stays
            if (!EaSiePlatformSupport.IsDesktopAppBehavior)
            {
                // On non-desktop platforms this subscription exists only while the app is
                // backgrounded; OnResume removes it.
                MessagingCenter.Subscribe<object, string>(this, "Notification", (sender, args) =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Notify(args);
                    });
                });
            }

            IsBackground = true;
        }

        protected override async void OnResume()
        {
            if (!EaSiePlatformSupport.IsDesktopAppBehavior)
            {
                MessagingCenter.Unsubscribe<object, string>(this, "Notification");
            }

            var loginProvider = DependencyService.Resolve<ILoginProvider>();
            if (loginProvider != null && loginProvider.IsLoggedIn)
            {
                var connectionService = DependencyService.Resolve<IConnectionService>();
                if (connectionService != null)
                {
                    await connectionService.ResumeSseStreamAsync();
                }
            }

            // Clear existing notifications on the app start/resume
            MessagingCenter.Send<object, string>(this, "ClearNotifications", "ClearNotifications");

            IsBackground = false;
            Models.Settings.ConnectionState.SetConnectionOnHold(false);
        }

        /// <summary>
        /// Authenticate pushes the authentication page, SignIn sets the current user and shows the
        /// entry pages on the chat view, OnSignOutStart shows the login page at once, and SignOut
        /// tears down the chat view and user before returning to login.
        /// </summary>
        private void SubscribeToLoginProviderEvents(ILoginProvider loginProvider)
        {
            loginProvider.Authenticate += (sender, e) => NavigateToPage(lazyAuthenticationPage.Value);
            loginProvider.SignIn += (sender, id) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Models.Settings.SetCurrentUser();
                    var appEntryPages = lazyAppNavPages.Value;
                    appEntryPages.SwitchToChatView();

                    UpdateMainPage(appEntryPages);
                });
            };

            loginProvider.OnSignOutStart += (sender, Id) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    UpdateMainPage(lazyLoginPage.Value);
                });
            };

            loginProvider.SignOut += (sender, id) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    var appEntryPages = lazyAppNavPages.Value;
                    appEntryPages.RemoveChatView();
                    Models.Settings.RemoveUser();
                    UpdateMainPage(lazyLoginPage.Value);
                    // Both pops are started without being awaited, so any pages pushed on the
                    // login stack are cleared back to the root page.
                    lazyLoginPage.Value.Navigation.PopAsync(true).ConfigureAwait(false);
                    lazyLoginPage.Value.Navigation.PopToRootAsync().ConfigureAwait(false);
                });
            };
        }

        /// <summary>
        /// Null is ignored; the assignment is queued on the main thread even when the caller is
        /// already on it, so it runs after the current work finishes.
        /// </summary>
        private static void UpdateMainPage(Page newMainPage)
        {
            if (newMainPage != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Xamarin.Forms.Application.Current.MainPage = newMainPage;
                });
            }
        }

        /// <summary>
        /// Pushes onto the navigation of whatever MainPage is current when the queued action runs,
        /// not when it was queued.
        /// </summary>
        private static void NavigateToPage(Page newPage)
        {
            if (newPage != null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Xamarin.Forms.Application.Current.MainPage.Navigation.PushAsync(newPage);
                });
            }
        }

        private void HandleMessagingCenterSubscriptions()
        {
            MessagingCenter.Unsubscribe<object, string>(this, "Notification");
        }

        private void Notify(string message)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // For example, a phone in the foreground has IsBackground false and is not a
                // desktop, so the message raises no notification.
                if (IsBackground || EaSiePlatformSupport.IsDesktopAppBehavior)
                {
                    var service = DependencyService.Resolve<INotificationService>();
                    if (service != null)
                    {
                        service.Notify("eaSie", message);
                    }
                }
            });
        }

        /// <summary>
        /// disposedValue makes repeated calls do nothing; managed resources are released only when
        /// disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _asyncCancellationSource?.Dispose();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // No finalizer work remains once Dispose has run.
            GC.SuppressFinalize(this);
        }
    }
}
