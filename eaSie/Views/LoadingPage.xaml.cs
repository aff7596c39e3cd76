/*
 * Content page whose constructor only loads its compiled XAML layout, with no further code.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using eaSie.Resources;

namespace eaSie.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoadingPage : ContentPage
    {
        public LoadingPage()
        {
            InitializeComponent();
        }
    }
}
