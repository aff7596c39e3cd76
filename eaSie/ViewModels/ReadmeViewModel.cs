using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using eaSie.Annotations;
using eaSie.Resources;
using eaSieAppPlatforms.Interfaces;
using Microsoft.Extensions.Logging;
using Xamarin.Forms;

namespace eaSie.ViewModels
{
    public class ReadmeViewModel : INotifyPropertyChanged
    {
        private bool isShowLicensesState;

        public event PropertyChangedEventHandler PropertyChanged;

        public string VersionString { get; }
        public string BuildnumberString { get; }

        public string CopyrightString { get; }

        /// <summary>
        /// The setter notifies both properties, since they read the same flag and are always
        /// opposite.
        /// </summary>
        public bool IsShowLicenses
        {
            get => isShowLicensesState;

            set
            {
                isShowLicensesState = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsShowVersion));
            }
        }

        public bool IsShowVersion
        {
            get => !isShowLicensesState;
            // This setter raises no notification. Bound views update only through the
            // IsShowLicenses setter.
            set => isShowLicensesState = !value;
        }

        // Shaping commands for the buttons
        public ICommand ShowLicensesCommand { get; protected set; }

        public ICommand HideLicensesCommand { get; protected set; }

        public HtmlWebViewSource LicensesWebViewSource { get; set; }

        public ReadmeViewModel()
        {
            var appInfo = DependencyService.Resolve<IAppInfo>();
            VersionString = $"{AppResources.VersionPrefix} {appInfo.Version}";
            BuildnumberString = $"{AppResources.BuildPrefix} {appInfo.Build}";
            CopyrightString = $"{AppResources.AppCopyrightString} {DateTime.Today.Year}";

            ShowLicensesCommand = new Command(ShowLicensesCommandHandler);
            HideLicensesCommand = new Command(HideLicensesCommandHandler);
        }

        private void ShowLicensesCommandHandler()
        {
            if (LicensesWebViewSource == null)
            {
                LicensesWebViewSource = CreateReadMeSource();
            }

            IsShowLicenses = true;

            // Raised here because the auto-property setter notifies nothing.
            OnPropertyChanged(nameof(LicensesWebViewSource));
        }

        private void HideLicensesCommandHandler()
        {
            IsShowLicenses = false;
        }

        /// <summary>
        /// Returns null when no embedded resource has exactly this manifest name. Otherwise it
        /// reads the whole stream as text.
        /// </summary>
        private static string GetFileContent(string fileName)
        {
            var assembly = typeof(ReadmeViewModel).GetTypeInfo().Assembly;
            using (var stream = assembly.GetManifestResourceStream(fileName))
            {
                if (stream == null)
                {
                    return null;
                }

                using (var sr = new StreamReader(stream))
                {
                    return sr.ReadToEnd();
                }
            }
        }

        private HtmlWebViewSource CreateReadMeSource()
        {
            // Manifest names use dots, so slashes become dots. For example, "/en/readme.html"
            // gives "eaSie.Resources.Readme.en.readme.html".
            var fileName = $"eaSie.Resources.Readme{AppResources.ReadMePath.Replace('/', '.')}";
            var fileContent = GetFileContent(fileName);
            // A missing or empty resource is only logged, and the page still gets a source with no
            // HTML.
            if (string.IsNullOrEmpty(fileContent))
            {
                var loggerFactory = DependencyService.Resolve<ILoggerFactory>();
                var logger = loggerFactory.CreateLogger("ReadmeViewModel");
                logger.LogError($"could not find resource stream `{fileName}`");
            }

            return new HtmlWebViewSource {Html = fileContent};
        }

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
