// Part of the stand-in for Xamarin.Forms (NuGet package Xamarin.Forms): pages (ContentPage, NavigationPage with its stack,
// FlyoutPage), navigation, Appearing/Disappearing as pages become or stop being visible, and the alerts a page asks the
// device to show (pending until the device answers them).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public interface INavigation
    {
        Task PushAsync(Page page);

        Task PushAsync(Page page, bool animated);

        Task<Page> PopAsync();

        Task<Page> PopAsync(bool animated);

        Task PopToRootAsync();

        Task PopToRootAsync(bool animated);
    }

    public class Page : VisualElement, IElementConfiguration<Page>
    {
        public const string AlertSignalName = "Xamarin.SendAlert";
        public const string ActionSheetSignalName = "Xamarin.ShowActionSheet";

        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);

        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(Page), null);

        public static readonly BindableProperty BackgroundImageSourceProperty = BindableProperty.Create(nameof(BackgroundImageSource), typeof(ImageSource), typeof(Page), null);

        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));

        /// <summary>
        /// Setting IsBusy only stores the value in this stub, while Xamarin.Forms also sends the
        /// "Xamarin.BusySet" message when the page has appeared, and on appearing and disappearing
        /// while busy.
        /// </summary>
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page), false);

        private static readonly List<object> pendingRequests = new List<object>();

        private readonly Dictionary<Type, object> platformConfigurations = new Dictionary<Type, object>();
        private bool hasAppeared;

        public Page()
        {
            var toolbarItems = new OwnedCollection<ToolbarItem>(this, false);
            ToolbarItems = toolbarItems;
            Navigation = new NavigationProxy(this);
        }

        public event EventHandler Appearing;

        public event EventHandler Disappearing;

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public ImageSource IconImageSource
        {
            get => (ImageSource)GetValue(IconImageSourceProperty);
            set => SetValue(IconImageSourceProperty, value);
        }

        public ImageSource BackgroundImageSource
        {
            get => (ImageSource)GetValue(BackgroundImageSourceProperty);
            set => SetValue(BackgroundImageSourceProperty, value);
        }

        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }

        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        public IList<ToolbarItem> ToolbarItems { get; }

        public INavigation Navigation { get; }

        // Whether the page is on the screen now (between Appearing and Disappearing).
        internal bool IsAppeared => hasAppeared;

        // The alerts and action sheets the app is waiting on, the oldest first; the device answers them with SetResult.
        public static IReadOnlyList<object> PendingRequests
        {
            get
            {
                lock (pendingRequests)
                    return pendingRequests.ToArray();
            }
        }

        public static AlertArguments PendingAlert => PendingRequests.OfType<AlertArguments>().FirstOrDefault();

        public static ActionSheetArguments PendingActionSheet => PendingRequests.OfType<ActionSheetArguments>().FirstOrDefault();

        public Task DisplayAlert(string title, string message, string cancel)
        {
            return DisplayAlert(title, message, null, cancel);
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            if (string.IsNullOrEmpty(cancel))
                throw new ArgumentNullException(nameof(cancel));
            var arguments = new AlertArguments(title, message, accept, cancel);
            AddPendingRequest(arguments);
            MessagingCenter.Send(this, AlertSignalName, arguments);
            return arguments.Result.Task;
        }

        public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
        {
            var arguments = new ActionSheetArguments(title, cancel, destruction, buttons);
            AddPendingRequest(arguments);
            MessagingCenter.Send(this, ActionSheetSignalName, arguments);
            return arguments.Result.Task;
        }

        public IPlatformElementConfiguration<T, Page> On<T>() where T : IConfigPlatform
        {
            lock (platformConfigurations)
            {
                if (!platformConfigurations.TryGetValue(typeof(T), out var configuration))
                {
                    configuration = new PlatformElementConfiguration<T, Page>(this);
                    platformConfigurations.Add(typeof(T), configuration);
                }
                return (IPlatformElementConfiguration<T, Page>)configuration;
            }
        }

        // The page became visible: OnAppearing, Appearing, then the same for the page it shows inside.
        public void SendAppearing()
        {
            if (hasAppeared)
                return;
            hasAppeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            foreach (var page in VisibleChildPages())
                page.SendAppearing();
            FindApplication()?.OnPageAppearing(this);
        }

        /// <summary>
        /// This stub does not tell the Application that the page disappeared, unlike Xamarin.Forms,
        /// which calls it so that the Application's PageDisappearing event is raised, as
        /// SendAppearing does for PageAppearing.
        /// </summary>
        public void SendDisappearing()
        {
            if (!hasAppeared)
                return;
            foreach (var page in VisibleChildPages())
                page.SendDisappearing();
            hasAppeared = false;
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        // The device's back button; true when the page handled it (e.g. a navigation page popped a page).
        public bool SendBackButtonPressed() => OnBackButtonPressed();

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }

        /// <summary>
        /// This always gives false in this stub, whereas in Xamarin.Forms a page whose parent is
        /// the Application, and which is not its MainPage, tries to pop a modal page and reports
        /// whether that went ahead.
        /// </summary>
        protected virtual bool OnBackButtonPressed() => false;

        internal virtual IEnumerable<Page> VisibleChildPages() => Enumerable.Empty<Page>();

        internal static void RemovePendingRequest(object request)
        {
            lock (pendingRequests)
                pendingRequests.Remove(request);
        }

        private static void AddPendingRequest(object request)
        {
            lock (pendingRequests)
                pendingRequests.Add(request);
        }

        private Application FindApplication()
        {
            for (Element element = this; element != null; element = element.Parent)
            {
                if (element is Application application)
                    return application;
            }
            return null;
        }

        // A page's navigation is that of the nearest navigation page holding it.
        private sealed class NavigationProxy : INavigation
        {
            private readonly Page owner;

            public NavigationProxy(Page owner)
            {
                this.owner = owner;
            }

            public Task PushAsync(Page page) => PushAsync(page, true);

            public Task PushAsync(Page page, bool animated) => Find().PushAsync(page, animated);

            public Task<Page> PopAsync() => PopAsync(true);

            public Task<Page> PopAsync(bool animated) => Find().PopAsync(animated);

            public Task PopToRootAsync() => PopToRootAsync(true);

            public Task PopToRootAsync(bool animated) => Find().PopToRootAsync(animated);

            private NavigationPage Find()
            {
                for (Element element = owner; element != null; element = element.Parent)
                {
                    if (element is NavigationPage navigationPage)
                        return navigationPage;
                }
                throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
            }
        }
    }

    [ContentProperty(nameof(Content))]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var page = (ContentPage)bindable;
                page.RemoveLogicalChild((View)oldValue);
                page.AddLogicalChild((View)newValue);
            });

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), Color.Default);

        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), Color.Default);

        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(Page), true);

        public static readonly BindableProperty TitleViewProperty = BindableProperty.CreateAttached("TitleView", typeof(View), typeof(NavigationPage), null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                if (bindable is Element owner)
                {
                    owner.RemoveInheritingChild((View)oldValue);
                    owner.AddInheritingChild((View)newValue);
                }
            });

        private readonly List<Page> pages = new List<Page>();

        public NavigationPage()
        {
        }

        public NavigationPage(Page root)
        {
            PushPage(root);
        }

        public Color BarBackgroundColor
        {
            get => (Color)GetValue(BarBackgroundColorProperty);
            set => SetValue(BarBackgroundColorProperty, value);
        }

        public Color BarTextColor
        {
            get => (Color)GetValue(BarTextColorProperty);
            set => SetValue(BarTextColorProperty, value);
        }

        public Page CurrentPage
        {
            get
            {
                lock (pages)
                    return pages.LastOrDefault();
            }
        }

        public Page RootPage
        {
            get
            {
                lock (pages)
                    return pages.FirstOrDefault();
            }
        }

        public IReadOnlyList<Page> Pages
        {
            get
            {
                lock (pages)
                    return pages.ToArray();
            }
        }

        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);

        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);

        public static View GetTitleView(BindableObject bindable) => (View)bindable.GetValue(TitleViewProperty);

        public static void SetTitleView(BindableObject bindable, View value) => bindable.SetValue(TitleViewProperty, value);

        public Task PushAsync(Page page) => PushAsync(page, true);

        /// <summary>
        /// The animated argument changes nothing here, and the returned task has already completed;
        /// in Xamarin.Forms the task ends only once the platform has finished the push.
        /// </summary>
        public Task PushAsync(Page page, bool animated)
        {
            var previous = CurrentPage;
            PushPage(page);
            if (IsAppeared)
            {
                previous?.SendDisappearing();
                page.SendAppearing();
            }
            OnPropertyChanged(nameof(CurrentPage));
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);

        public Task<Page> PopAsync(bool animated)
        {
            Page popped;
            lock (pages)
            {
                if (pages.Count <= 1)
                    return Task.FromResult<Page>(null);
                popped = pages[pages.Count - 1];
                pages.RemoveAt(pages.Count - 1);
            }
            RemoveLogicalChild(popped);
            if (IsAppeared)
            {
                popped.SendDisappearing();
                CurrentPage?.SendAppearing();
            }
            OnPropertyChanged(nameof(CurrentPage));
            return Task.FromResult(popped);
        }

        public Task PopToRootAsync() => PopToRootAsync(true);

        public Task PopToRootAsync(bool animated)
        {
            List<Page> popped;
            lock (pages)
            {
                if (pages.Count <= 1)
                    return Task.CompletedTask;
                popped = pages.Skip(1).ToList();
                pages.RemoveRange(1, pages.Count - 1);
            }
            var top = popped[popped.Count - 1];
            foreach (var page in popped)
                RemoveLogicalChild(page);
            if (IsAppeared)
            {
                top.SendDisappearing();
                CurrentPage?.SendAppearing();
            }
            OnPropertyChanged(nameof(CurrentPage));
            return Task.CompletedTask;
        }

        protected override bool OnBackButtonPressed()
        {
            var current = CurrentPage;
            if (current != null && current.SendBackButtonPressed())
                return true;
            if (Pages.Count > 1)
            {
                PopAsync();
                return true;
            }
            return base.OnBackButtonPressed();
        }

        internal override IEnumerable<Page> VisibleChildPages()
        {
            var current = CurrentPage;
            return current == null ? Enumerable.Empty<Page>() : new[] { current };
        }

        private void PushPage(Page page)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            if (page.Parent != null)
                throw new InvalidOperationException("Page must not already have a parent.");
            lock (pages)
                pages.Add(page);
            AddLogicalChild(page);
        }
    }

    public class FlyoutPage : Page
    {
        public static readonly BindableProperty IsPresentedProperty = BindableProperty.Create(nameof(IsPresented), typeof(bool), typeof(FlyoutPage), false);

        public static readonly BindableProperty FlyoutLayoutBehaviorProperty = BindableProperty.Create(nameof(FlyoutLayoutBehavior), typeof(FlyoutLayoutBehavior),
            typeof(FlyoutPage), FlyoutLayoutBehavior.Default);

        private Page flyout;
        private Page detail;

        public bool IsPresented
        {
            get => (bool)GetValue(IsPresentedProperty);
            set => SetValue(IsPresentedProperty, value);
        }

        public FlyoutLayoutBehavior FlyoutLayoutBehavior
        {
            get => (FlyoutLayoutBehavior)GetValue(FlyoutLayoutBehaviorProperty);
            set => SetValue(FlyoutLayoutBehaviorProperty, value);
        }

        public Page Flyout
        {
            get => flyout;
            set => ReplacePage(ref flyout, value, nameof(Flyout));
        }

        public Page Detail
        {
            get => detail;
            set => ReplacePage(ref detail, value, nameof(Detail));
        }

        protected override bool OnBackButtonPressed()
        {
            if (IsPresented && FlyoutLayoutBehavior != FlyoutLayoutBehavior.Split)
            {
                IsPresented = false;
                return true;
            }
            return detail?.SendBackButtonPressed() ?? false;
        }

        internal override IEnumerable<Page> VisibleChildPages() => new[] { flyout, detail }.Where(page => page != null);

        private void ReplacePage(ref Page field, Page value, string propertyName)
        {
            var old = field;
            if (old == value)
                return;
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            if (value.Parent != null)
                throw new InvalidOperationException($"{propertyName} must not already have a parent.");
            OnPropertyChanging(propertyName);
            if (old != null)
            {
                if (IsAppeared)
                    old.SendDisappearing();
                RemoveLogicalChild(old);
            }
            field = value;
            AddLogicalChild(value);
            if (IsAppeared)
                value.SendAppearing();
            OnPropertyChanged(propertyName);
        }
    }
}
