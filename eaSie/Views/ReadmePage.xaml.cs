/*
 * Readme page binds to a ReadmeViewModel and hands a BackButtonViewSupport the IsShowLicenses name
 * and getter, a back action and the page's toolbar items, feeding it the view model's
 * PropertyChanged events; the back action runs HideLicensesCommand.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using eaSie.ViewModels;
using eaSie.Models;

namespace eaSie.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReadmePage : ContentPage
    {
        BackButtonViewSupport viewSupport;
        ReadmeViewModel vm;

        public ReadmePage()
        {
            // The view model becomes the binding context before InitializeComponent, so XAML
            // bindings have it when they are created.
            BindingContext = vm = new ReadmeViewModel();
            viewSupport = new BackButtonViewSupport(nameof(vm.IsShowLicenses),
                                                    () => vm.IsShowLicenses,
                                                    MenuItem_Back_Action,
                                                    this.ToolbarItems);
            vm.PropertyChanged += viewSupport.PropertyChangedInView;

            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, so the version is shown again each time the page returns.
            vm.IsShowVersion = true;
        }

        void MenuItem_Back_Action(object sender, EventArgs e)
        {
            // The sender is passed on as the command parameter.
            vm.HideLicensesCommand.Execute(sender);
        }
    }
}
