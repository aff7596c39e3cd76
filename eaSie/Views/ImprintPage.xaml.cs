/*
 * Builds a page that shows a fixed corporate imprint as HTML inside a web view. The markup is held
 * in one static string. The constructor wraps it in an HTML source whose base URL comes from a
 * platform service, so relative links in the markup resolve against that location. The web view
 * becomes the page content before the compiled XAML is loaded.
 */
using eaSie.Interfaces;
using eaSie.Resources;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace eaSie.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImprintPage : ContentPage
    {
        /// <summary>
        /// Static, so every page instance shows the same markup. The relative stylesheet link only
        /// loads if the base URL points at a folder that holds that file.
        /// </summary>
        private static string htmlTemplate = @"
                    <html>
                        <head>
                        <link rel=""stylesheet"" href=""styles.css"">
                        </head>
                        <body>
                            <h1>Corporate Information</h1>
                            <p><b>Corporate Headquarters<br/><br/>
                            </b>Example Aktiengesellschaft<br/>
                            Musterstraße 1<br/>
                            80000 Munich<br/>
                            Germany<br/>
                            <br/>
                            <a href=""mailto:contact@company.example"">contact@company.example</a><br/>
                            Tel. +49 89 000-00<br/>
                            Fax +49 69 0000-0000<br/>
                            <br/>
                            <b>Chairman of the Supervisory Board</b><br/>
                            John Doe<br/>
                            <br/>
                            <b>Managing Board</b><br/>
                            Dr. Jane Roe (President and CEO)<br/>
                            Max Mustermann<br/>
                            Erika Musterfrau<br/>
                            Prof. Dr. Alex Sample<br/>
                            Chris Placeholder<br/>
                            <br />
                            <b>Registered offices</b><br/>
                            Berlin and Munich, Germany<br/>
                            <br/>
                            <b>Commercial registries</b><br/>
                            Berlin-Charlottenburg, HRB 00000<br/>
                            Munich, HRB 0000<br/>
                            <br/>
                            <b>VAT registration number</b><br/>
                            DE000000000<br/>
                            <br/>
                            <b>Responsible according to Paragraph 55, <br/>
                             Section 2 of the German Interstate Broadcasting Agreement (Rundfunkstaatsvertrag)</b><br/>
                            Sam Example<br/>
                            Example Aktiengesellschaft<br/>
                            Communications<br/>
                            Musterstraße 1<br/>
                            80000 Munich<br/>
                            Germany</p>
                        </body>
                    </html>";

        /// <summary>
        /// Created in the constructor and then used as the page's whole content.
        /// </summary>
        readonly WebView m_browser;

        public ImprintPage()
        {
            m_browser = new WebView();

            // The HTML is given inline rather than as a URL, so nothing is fetched for the page
            // body itself.
            m_browser.Source = new HtmlWebViewSource
            {
                Html = htmlTemplate,
                BaseUrl = DependencyService.Resolve<IBaseUrl>().Get()
            };

            // Set before the XAML is loaded.
            Content = m_browser;

            InitializeComponent();
        }
    }
}
