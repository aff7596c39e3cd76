/*
 * Subclass of WebView adding a bindable string Uri with TwoWay default binding; the class itself
 * only stores it through GetValue and SetValue.
 */
using Xamarin.Forms;

namespace eaSie.Views.CustomElements
{
    public class CustomWebView : WebView
    {
        public static readonly BindableProperty UriProperty =
            BindableProperty.Create("Uri", typeof(string), typeof(CustomWebView), null, BindingMode.TwoWay);

        public string Uri
        {
            get => (string)GetValue(UriProperty);
            set => SetValue(UriProperty, value);
        }
    }
}
