/*
 * Hosts the menu page as a flyout and swaps the Detail page when a menu entry is picked. Selected
 * page types are created on first use, wrapped in a DefaultNavigationWrapper with a bound bar
 * colour, and cached by type so later selections reuse the same instance. Entries without a target
 * type but with the DirectAction id run their action instead of navigating.
 */
namespace eaSie.Views {
  using eaSie.Models;
  using System;
  using System.Collections.Generic;
  using Xamarin.Forms;

  /// <summary>
  /// Navigation class respectively base class to navigate to pages.
  /// </summary>
  public abstract class NavPagesBase : FlyoutPage {

    const string MenuIcon = "menu.png";

    readonly MenuPage flyoutPage;
    /// <summary>
    /// Keyed by the menu item's page type; the values are the navigation wrappers, not the inner
    /// pages.
    /// </summary>
    internal readonly Dictionary<Type, Page> loadedPages = new Dictionary<Type, Page>();

    private protected NavPagesBase() {
      IsPresented = false;

      flyoutPage = new MenuPage() {
        IconImageSource = new FileImageSource() {
          File = MenuIcon
        }
      };

      Flyout = flyoutPage;

      flyoutPage.ListView.ItemSelected += OnItemSelected;

      FlyoutLayoutBehavior = FlyoutLayoutBehavior.Popover;
    }

    internal void SwitchToPage(Page detailPage) {
      Detail = detailPage;
    }

    void SetNavigationBarBinding(BindableObject page) {
      ResourceDictionary resources = Application.Current.Resources;

      // Binds the bar background one-way to the display states' resource name, which the app-level
      // converter turns into a colour, so changes there recolour the bar.
      var binding = new Binding("NavigationBackgroundResourceName", BindingMode.Default, null, null, null, null) {
        Source = Settings.DisplayStates,
        Mode = BindingMode.OneWay,
        Converter = resources[ResourceKeys.ResourceToColorConverter] as IValueConverter
      };

      page.SetBinding(NavigationPage.BarBackgroundColorProperty, binding);
    }

    void OnItemSelected(object sender, SelectedItemChangedEventArgs e) {

      // Nulling the selection lets the same entry be picked again; it also raises ItemSelected
      // with a null item, which the type check below ignores.
      void ClearItemSelection() {
        IsPresented = false;
        flyoutPage.ListView.SelectedItem = null;
      }

      if (!(e.SelectedItem is HomeMenuItem item)) {
        return;
      }

      Type page = item.TargetType;

      if (page != null) {
        // Only the first selection of a type creates a page; later selections show the cached
        // instance.
        if (!loadedPages.ContainsKey(page)) {
          loadedPages[page] = CreatePageForMenuItem(page, out _);
        }

        Page newPage = loadedPages[page];

        SwitchToPage(newPage);

        ClearItemSelection();
      }
      else if (item.Id == MenuItemType.DirectAction) {
        // The flyout is closed and the selection reset before the action runs.
        ClearItemSelection();

        item.TargetAction?.Invoke();
      }
    }

    internal Page CreatePageForMenuItem(Type itemPageType, out Page detailPage) {
      // The page type needs a public parameterless constructor, otherwise Activator throws.
      detailPage = (Page)Activator.CreateInstance(itemPageType);
      DefaultNavigationWrapper navigationPage = new DefaultNavigationWrapper(detailPage);

      ResourceDictionary resources = Application.Current.Resources;
      navigationPage.BarTextColor = (Color)resources[ResourceKeys.AppBarTextColorName];
      SetNavigationBarBinding(navigationPage);

      NavigationPage.SetHasNavigationBar(navigationPage, true);

      // Caching here means callers of this method also fill the cache; detailPage returns the
      // unwrapped page.
      loadedPages[itemPageType] = navigationPage;

      return navigationPage;
    }
  }
}
