/*
 * Connects an NFC screen's buttons to an NfcViewModel and turns the view model's write, clear and
 * error events into alerts. The constructor builds the view model and attaches every handler once.
 * OnAppearing refreshes the status label on each display.
 */
using eaSie.Resources;
using eaSie.ViewModels;
using eaSieAppPlatforms;
using eaSieAppPlatforms.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace eaSie.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NfcPage : ContentPage
    {
        private readonly NfcViewModel vm;

        public NfcPage()
        {

            InitializeComponent();

            // The same view model instance is the binding context and the target of every handler
            // below.
            BindingContext = vm = new NfcViewModel(DependencyService.Resolve<INfcService>());

            // The manual read button is shown only on iOS and hidden on every other platform.
            if (Device.RuntimePlatform == Device.iOS)
                ReadNfcTagButton.IsVisible = true;
            else ReadNfcTagButton.IsVisible = false;

            WriteNfcTagButton.Clicked += async (sender, e) =>
            {
                var readOnly = false;
                // A read-only write first needs confirmation; declining unchecks the box and
                // cancels the write entirely.
                if (ChkReadOnly.IsChecked)
                {
                    var isReadOnly = await DisplayAlert(AppResources.WarningHeader, AppResources.NfcReadOnlyConfirmation, AppResources.Yes, AppResources.No);
                    if (!isReadOnly)
                    {
                        ChkReadOnly.IsChecked = false;
                        return;
                    }

                    readOnly = true;
                }
                else readOnly = false;
                vm.WriteNfc(readOnly);
            };

            ClearNfcTagButton.Clicked += (sender, e) =>
            {
                vm.ClearNfc();
            };

            ReadNfcTagButton.Clicked += (sender, e) =>
            {
                vm.StartManualListeners();
            };

            vm.NfcWriteFinished += async (sender, e) =>
            {
                await DisplayAlert("NFC", AppResources.NfcWriteSuccess, AppResources.OK);
            };

            vm.NfcClearFinished += async (sender, e) =>
            {
                await DisplayAlert("NFC", AppResources.NfcClearSuccess, AppResources.OK);
            };

            // The alert text comes from the event arguments' ReadErrorMessage.
            vm.NfcTagError += async (sender, e) =>
            {
                await DisplayAlert("NFC", e.ReadErrorMessage, AppResources.OK);
            };
        }


        protected override void OnAppearing()
        {
            base.OnAppearing();
            NfcText.Text = "";
            // Availability is checked before enablement, so the unavailable message wins when both
            // fail; the label is cleared only when both pass.
            if (!vm.NfcAvailable)
            {
                NfcErrorLabel.Text = AppResources.NfcUnavailableLabel;
                return;
            }

            if (!vm.NfcEnabled)
            {
                NfcErrorLabel.Text = AppResources.NfcDisabledLabel;
                return;
            }

            NfcErrorLabel.Text = "";
        }
        
    }
}
