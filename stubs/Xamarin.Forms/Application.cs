// Part of the stand-in for Xamarin.Forms (NuGet package Xamarin.Forms): the application - Current, MainPage (the page on
// the screen: it appears when set), the application-wide resources, and the lifecycle the platform drives through
// SendStart, SendSleep and SendResume.
using System;

namespace Xamarin.Forms
{
    public class Application : Element
    {
        private Page mainPage;

        public Application()
        {
            Current = this;
        }

        public static Application Current { get; set; }

        public event EventHandler<Page> PageAppearing;

        public Page MainPage
        {
            get => mainPage;
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                if (mainPage == value)
                    return;
                OnPropertyChanging(nameof(MainPage));
                var old = mainPage;
                if (old != null)
                {
                    old.SendDisappearing();
                    RemoveLogicalChild(old);
                }
                mainPage = value;
                AddLogicalChild(value);
                // The page gets its appearing call here, as soon as it is assigned. In
                // Xamarin.Forms the platform sends that call when it shows the page.
                value.SendAppearing();
                OnPropertyChanged(nameof(MainPage));
            }
        }

        public ResourceDictionary Resources
        {
            get => GetOrCreateResources();
            set => SetResources(value);
        }

        // Called by the platform when the app starts, goes to the background and comes back.
        public void SendStart() => OnStart();

        public void SendSleep() => OnSleep();

        public void SendResume() => OnResume();

        protected virtual void OnStart()
        {
        }

        protected virtual void OnSleep()
        {
        }

        protected virtual void OnResume()
        {
        }

        internal void OnPageAppearing(Page page) => PageAppearing?.Invoke(this, page);
    }
}
