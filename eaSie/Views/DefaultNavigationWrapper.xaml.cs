/*
 * Navigation page whose constructor starts the navigation stack with the given page as root,
 * adding nothing else.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace eaSie.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DefaultNavigationWrapper : NavigationPage
    {
        public DefaultNavigationWrapper(Page rootPage) : base(rootPage)
        {
        }
    }
}
