namespace eaSie.Views
{
    using System;
    using System.Globalization;
    using System.Threading.Tasks;

    using eaSie.Services;

    using eaSieAppPlatforms.Interfaces;

    using Xamarin.Forms;
    using Xamarin.Forms.PlatformConfiguration;
    using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
    using Xamarin.Forms.Xaml;

    /// <summary>
    /// Page to display privacy statement, license and terms of use.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PrivacyPage : ContentPage
    {
        /// <summary>
        /// The file access to open the resources.
        /// </summary>
        private readonly IFileAccess fileAccess;

        /// <summary>
        /// The resource path of the privacy statement.
        /// </summary>
        private readonly string PrivacyPathLocal = "eaSie.Resources.Privacy.statement.pdf";

        /// <summary>
        /// The file name for privacy statement file.
        /// </summary>
        private readonly string PrivacyFileName = "eaSie_privacy_statement.pdf";

        /// <summary>
        /// The resource name of the license statement.
        /// </summary>
        private readonly string LicensePathLocal = "eaSie.Resources.License.apple_licensed_agreement.pdf";

        /// <summary>
        /// The file name for license statement file.
        /// </summary>
        private readonly string LicenseFileName = "eaSie_licensed_agreement_apple.pdf";

        /// <summary>
        /// The resource name format of the terms of use, filled with the language code.
        /// </summary>
        private readonly string TermsOfUsePathLocal = "eaSie.Resources.TermsOfUse.termsOfUse_{0}.pdf";

        /// <summary>
        /// The file name for terms of use file.
        /// </summary>
        private readonly string TermsOfUseFileName = "eaSie_terms_of_use.pdf";

        /// <summary>
        /// Initializes a new instance of the <see cref="PrivacyPage"/> class.
        /// </summary>
        public PrivacyPage()
        {
            // Resolved before the buttons get their handlers, since every handler opens its
            // document through fileAccess.
            this.fileAccess = DependencyService.Resolve<IFileAccess>();
            this.InitializeComponent();

            this.PrivacyButton.Clicked += this.OpenPrivacyStatement;
            this.LicenseButton.Clicked += this.OpenLicense;
            this.TermsOfUseButton.Clicked += this.OpenTermsOfUse;

            // Runs after InitializeComponent, so the buttons exist. Each font is capped at the
            // largest size that fits the button's WidthRequest. The smaller of the current and
            // maximum size is kept, so a font can shrink here but never grow.
            FontSizeCalculator fontSizeCalculator = new FontSizeCalculator();
            var maxFontSizePrivacyButton = fontSizeCalculator.CalculateMaxFontSize(this.Content, this.PrivacyButton.WidthRequest, this.PrivacyButton.Text);
            this.PrivacyButton.FontSize = this.PrivacyButton.FontSize < maxFontSizePrivacyButton ? this.PrivacyButton.FontSize : maxFontSizePrivacyButton;

            var maxFontSizeLicenseButton = fontSizeCalculator.CalculateMaxFontSize(this.Content, this.LicenseButton.WidthRequest, this.LicenseButton.Text);
            this.LicenseButton.FontSize = this.LicenseButton.FontSize < maxFontSizeLicenseButton ? this.LicenseButton.FontSize : maxFontSizeLicenseButton;

            var maxFontSizeTermsOfUseButton = fontSizeCalculator.CalculateMaxFontSize(this.Content, this.TermsOfUseButton.WidthRequest, this.TermsOfUseButton.Text);
            this.TermsOfUseButton.FontSize = this.TermsOfUseButton.FontSize < maxFontSizeTermsOfUseButton ? this.TermsOfUseButton.FontSize : maxFontSizeTermsOfUseButton;
        }

        /// <summary>
        /// Opens the privacy statement.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event argument.</param>
        private void OpenPrivacyStatement(object sender, EventArgs e)
        {
            this.LoadAndOpenResource(this.PrivacyPathLocal, this.PrivacyFileName);
        }

        /// <summary>
        /// Opens the license statement.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event argument.</param>
        private void OpenLicense(object sender, EventArgs e)
        {
            this.LoadAndOpenResource(this.LicensePathLocal, this.LicenseFileName);
        }

        /// <summary>
        /// Opens the terms of use.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event argument.</param>
        private void OpenTermsOfUse(object sender, EventArgs e)
        {
            // The terms of use are chosen by the upper-cased two-letter language of the current
            // culture. For example, "de" becomes "DE" and loads
            // "eaSie.Resources.TermsOfUse.termsOfUse_DE.pdf". Invariant casing keeps the name
            // independent of the current culture's casing rules.
            var culture = CultureInfo.CurrentCulture.TwoLetterISOLanguageName.ToUpper(CultureInfo.InvariantCulture);
            var pathLocal = string.Format(CultureInfo.InvariantCulture, this.TermsOfUsePathLocal, culture);

            this.LoadAndOpenResource(pathLocal, this.TermsOfUseFileName);
        }

        /// <summary>
        /// Loads and opens the resource.
        /// </summary>
        /// <param name="resourceName">Name of the resource.</param>
        /// <param name="fileName">Name of the file.</param>
        private void LoadAndOpenResource(string resourceName, string fileName)
        {
            // Opening is deferred by a 0.1 s timer. Loading runs on a thread-pool task, and the
            // loaded file is then opened on the main thread.
            Device.StartTimer(TimeSpan.FromSeconds(0.1), () =>
            {
                var task = Task.Run(async () =>
                {
                    return await this.fileAccess.GetAsync(resourceName, fileName);
                });

                task.ConfigureAwait(false);

                task.ContinueWith(t =>
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.fileAccess.OpenAsync(t.Result);
                    });
                });

                // Returning false stops the timer, so it fires exactly once per click.
                return false;
            });
        }
    }
}
