/*
 * Builds the flyout menu page. It resolves the settings view model and an optional logger factory
 * from DependencyService, creates a MenuPageViewModel from them and makes it the binding context.
 * A ListView then shows that view model's FlyoutPageItems, each cell displaying the item's Title.
 * The list is exposed through ListView so the hosting page can react to selections.
 */
namespace eaSie.Views {
  using Microsoft.Extensions.Logging;
  using eaSie.Resources;
  using Xamarin.Forms;

  /// <summary>
  /// Menu page with navigation.
  /// </summary>
  public class MenuPage : ContentPage {
    const int FirstColGridLength = 15;
    const int SecondColGridLength = 200;
    const int PageLeftSideThickness = 5;
    const int PageTopSideThickness = 60;

    readonly ListView listView;

    #region -- Public properties --

    /// <summary>
    /// The <see cref="ListView"/> of the <see cref="MenuPage"/>.
    /// </summary>
    public ListView ListView { get { return listView; } }

    #endregion

    #region -- Constructor --

    /// <summary>
    /// The constructor.
    /// </summary>
    public MenuPage() {
      var settings = DependencyService.Resolve<ViewModels.SettingsViewModel>();
      var loggerFactory = DependencyService.Resolve<ILoggerFactory>();
      // Stays null when no ILoggerFactory is registered, so the view model is then constructed
      // without a logger.
      ILogger vmLogger = null;

      if (loggerFactory != null) {
        vmLogger = loggerFactory.CreateLogger("MenuPageViewModel");
      }

      var menuPageViewModel = new ViewModels.MenuPageViewModel(settings, vmLogger);
      BindingContext = menuPageViewModel;

      listView = new ListView {
        ItemTemplate = new DataTemplate(() => {
          var grid = new Grid() {
            HorizontalOptions = LayoutOptions.StartAndExpand,
            VerticalOptions = LayoutOptions.CenterAndExpand,
          };
          // The 15-unit first column holds nothing and acts as an indent; the label sits in the
          // 200-unit second column, so long titles are limited to 200 units of width.
          grid.ColumnDefinitions.Add(new ColumnDefinition { Width = FirstColGridLength });
          grid.ColumnDefinitions.Add(new ColumnDefinition { Width = SecondColGridLength });

          var menuItemLabel = new LabelFactory().CreateLabel();
          menuItemLabel.SetBinding(Label.TextProperty, "Title");
          // Grid.Children.Add takes column then row, so this places the label in column 1, row 0.
          grid.Children.Add(menuItemLabel, 1, 0);

          return new ViewCell() {
            View = grid,
          };
        }),
        SeparatorVisibility = SeparatorVisibility.None,
        IsPullToRefreshEnabled = false,
      };

      // A binding with a Source and no path binds ItemsSource to the FlyoutPageItems collection
      // object itself.
      var source = new Binding() {
        Source = menuPageViewModel.FlyoutPageItems
      };
      listView.SetBinding(ItemsView<Cell>.ItemsSourceProperty, source);

      Title = AppResources.MenuTitle;
      // The 60-unit top padding pushes the menu list down, and the 5-unit left padding adds to the
      // label's 15-unit column indent.
      Padding = new Thickness(PageLeftSideThickness, PageTopSideThickness, 0, 0);

      var flyoutMenuStackLayout = new StackLayout();
      flyoutMenuStackLayout.Children.Add(listView);
      flyoutMenuStackLayout.HorizontalOptions = LayoutOptions.Start;

      Content = flyoutMenuStackLayout;
    }

    #endregion
  }
}
