/*
 * Login screen that binds to a LoginViewModel obtained from DependencyService, shows an error
 * alert whenever that view model raises LoginFailure, and opens an imprint document through
 * IFileAccess. The constructor resolves both services and subscribes to LoginFailure before the
 * page is shown. Dispose removes that subscription so the view model stops referencing the page.
 */
using eaSie.Resources;
using eaSie.ViewModels;
using eaSieAppPlatforms;
using eaSieAppPlatforms.Interfaces;
using System;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace eaSie.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage, IDisposable
    {
        /// <summary>
        /// Embedded resource path handed to GetAsync together with ImprintFileName; the returned
        /// path is then passed to OpenAsync.
        /// </summary>
        readonly string ImprintPathLocal = "eaSie.Resources.Imprint.imprint.html";
        readonly string ImprintFileName = "eaSie_imprint.html";
        private LoginViewModel loginViewModel;
        private bool disposedValue;
        private readonly IFileAccess _fileAccess;

        public LoginPage()
        {
            _fileAccess = DependencyService.Resolve<IFileAccess>();
#pragma warning disable CS0618 // Type or member is obsolete

            On<Xamarin.Forms.PlatformConfiguration.iOS>().SetUseSafeArea(true);
#pragma warning restore CS0618 // Type or member is obsolete

            loginViewModel = DependencyService.Resolve<LoginViewModel>();
            // Set before InitializeComponent so bindings created from the XAML already see the
            // view model.
            BindingContext = loginViewModel;
            InitializeComponent();

            SetLoginPageBehavior();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Clears a busy state left over from an earlier attempt each time the page appears.
            loginViewModel.IsBusy = false;
        }

        private void SetLoginPageBehavior()
        {
            loginViewModel.LoginFailure += LoginFailed;
        }

        private void LoginFailed(Object sender, ReportAppStateEventArgs args)
        {
            if (sender != null)
            {
                var msg = args.MessageRepresentation;
                // DisplayAlert touches the UI, so it is queued on the main thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    DisplayAlert(AppResources.Error, msg, "Ok");
                });
            }
        }

        private async void OpenImprintAsync(object sender, EventArgs e)
        {
            var imprintPath = await _fileAccess.GetAsync(ImprintPathLocal, ImprintFileName);
            await _fileAccess.OpenAsync(imprintPath);
        }

        protected virtual void Dispose(bool disposing)
        {
            // disposedValue makes repeated Dispose calls no-ops.
            if(!disposedValue)
            {
                if(disposing)
                {
                    if (null != loginViewModel)
                        loginViewModel.LoginFailure -= LoginFailed;
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
