/*
 * A ContentPage that loads its XAML and adds two bindable doubles, NavigationBarWidth and
 * NavigationBarHeight, each defaulting to TwoWay so a binding on either can push changes back to
 * its source. The CLR properties only wrap GetValue and SetValue, so values set in XAML, in code
 * or by bindings all land in the same store.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using eaSie.Services;

namespace eaSie.Views.CustomElements
{
    #pragma warning disable CS0108
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomPage : ContentPage
    {
        public static readonly BindableProperty NavigationBarWidthProperty =
            BindableProperty.Create("NavigationBarWidth", typeof(double), typeof(CustomPage), null, BindingMode.TwoWay);
        public static readonly BindableProperty NavigationBarHeightProperty =
            BindableProperty.Create("NavigationBarHeight", typeof(double), typeof(CustomPage), null, BindingMode.TwoWay);

        public double NavigationBarHeight
        {
            get => (double)GetValue(NavigationBarHeightProperty);
            set => SetValue(NavigationBarHeightProperty, value);
        }

        public double NavigationBarWidth
        {
            get => (double)GetValue(NavigationBarWidthProperty);
            set => SetValue(NavigationBarWidthProperty, value);
        }

        public CustomPage()
        {
            InitializeComponent();
        }
    }
}
