using System;
using Plugin.LocalNotifications;
using Siemens.Welrator.eaSie.BackendContracts;
using Siemens.Welrator.eaSie.BackendContracts.Constants;
using eaSie.ClientAppPlatform;
using eaSie.Extensions;
using eaSie.Services;
using eaSie.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace eaSie
{
    public partial class App : Application, IDisposable
    {
        public App()
        {
            InitializeComponent();

            if (Current.Resources.TryGetValue("DefaultLabelStyle", out var defaultLabelStyle))
            {
                SetParentOfResourcesHierarchy(defaultLabelStyle, Current.Resources);
            }

            MainPage =
                CLogger.TryLog(
                    () =>
                    {
                        return PlatformServices.IsInitialized
                            ? new AppEntryPages()
                            : new NavigationPage(new LoadingPage());
                    },
                    () => new MainPage(Configuration.RestUri))
                .Value;
        }

        protected override void OnResume()
        {
            Configuration.InformationText = null;
            base.OnResume();
        }

        protected override void OnSleep()
        {
            Configuration.InformationText = null;
            base.OnSleep();
        }

        protected override async void OnStart()
        {
            await RequestNotificationPermissionsAsync();
        }

        private async System.Threading.Tasks.Task RequestNotificationPermissionsAsync()
        {
            if (await CrossLocalNotifications.Current.AreNotificationsEnabledAsync() == false)
            {
                await CrossLocalNotifications.Current.RequestPermissionAsync();
            }
        }
    }
}
