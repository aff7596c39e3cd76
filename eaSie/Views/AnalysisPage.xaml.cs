/*
 * Shows an analysis view model built from the resolved IAppAnalysis service and reloads its log
 * file blocks whenever the page appears. The appearing handler sets the loading flag and clears
 * old blocks, then, after a short timer delay, loads content on a background task.
 */
using System;
using System.Threading.Tasks;
using eaSie.ViewModels;
using eaSieAppPlatforms.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace eaSie.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnalysisPage : ContentPage
    {
        private AnalysisViewModel vm;

        public AnalysisPage()
        {
            InitializeComponent();

            BindingContext = vm = new AnalysisViewModel(DependencyService.Resolve<IAppAnalysis>());

            this.Appearing += AnalysisPage_Appearing;
        }

        private void AnalysisPage_Appearing(object sender, EventArgs e)
        {
            vm.IsLoadingLogFileBlocks = true;
            vm.LogFileBlocks?.Clear();
            Device.StartTimer(TimeSpan.FromSeconds(0.1), () =>
            {
                var task = Task.Run(async () =>
                {
                    try
                    {
                        return await vm.LoadContentAsync();
                    }
                    catch (ArgumentNullException)
                    {
                        //This is a rare case - AnalysisPViewModel has no available content when our proceeding Task is executed already 
                        vm.IsLoadingLogFileBlocks = false;
                        // Clears the loading flag when loading throws, so the page does not stay
                        // in its loading state.
                        return 0;
                    }
                });
                // Returning false stops the timer, so loading starts only once per appearance.
                return false;
            });
        }
    }
}
