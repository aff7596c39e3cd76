/*
 * Hosts a login web view bound to a view model from DependencyService. It watches navigation for
 * the custom callback scheme, recording a logout or handing the callback URL to the view model to
 * finish authentication, and cancels those loads. IsBusy is set while pages load and cleared once
 * navigation finishes or the page disappears.
 */
using System;
using eaSie.ViewModels;
using eaSie.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace eaSie.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AuthenticationView : ContentPage
	{
		private AuthenticationViewModel vm;

		public AuthenticationView()
		{
			InitializeComponent();

			this.vm = DependencyService.Resolve<AuthenticationViewModel>();
			BindingContext = vm;

			vm.ShowAuthLabel = true;

			AuthenticationBrowser.Navigating += AuthenticationBrowser_Navigating;
			IsBusy = true;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// Busy is only forced here when the integrated web view is off.
			if(!this.vm.UseIntegratedWebView)
				IsBusy = true;
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			IsBusy = false;
		}

		/// <summary>
		/// Handles the authentication and logout callbacks of the login browser.
		/// </summary>
		private void AuthenticationBrowser_Navigating(object sender, WebNavigatingEventArgs e)
		{
			// The logout prefix must be tested first, since it also starts with the plain callback
			// prefix and would otherwise be handled as a login.
			if (e.Url.StartsWith("xamarinformsclients://callback-logout", StringComparison.InvariantCultureIgnoreCase))
			{
				this.vm.LoggedOut = true;
				// Cancelling keeps the web view from trying to load the custom scheme URL.
				e.Cancel = true;

				return;
			}

			if (e.Url.StartsWith("xamarinformsclients://callback", StringComparison.InvariantCultureIgnoreCase))
			{
				// The full callback URL is stored before the completion flag and call.
				this.vm.AuthenticateResultData = e.Url;
				this.vm.AuthenticationCompleted = true;
				this.vm.CompleteAuthentication();
				e.Cancel = true;
			}
		}

		private void WebView_OnNavigated(object sender, WebNavigatedEventArgs e)
		{
			IsBusy = false;
		}

		private void MenuItem_Back_Action(object sender, EventArgs e)
		{
			// The sender is passed on as the command parameter.
			this.vm.RestartAuthenticationCommand.Execute(sender);
		}

		private void AuthenticationBrowser_OnNavigating(object sender, WebNavigatingEventArgs e)
		{
			IsBusy = true;
		}
	}
}
