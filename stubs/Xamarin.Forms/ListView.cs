// Part of the stand-in for Xamarin.Forms (NuGet package Xamarin.Forms): ListView, realising a cell from its ItemTemplate
// for each item of ItemsSource (the item as the cell's binding context) and following the collection's changes; the
// realised cells are TemplatedItems; a tap on a row is NotifyRowTapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex)
        {
            SelectedItem = selectedItem;
            SelectedItemIndex = selectedItemIndex;
        }

        public object SelectedItem { get; }

        public int SelectedItemIndex { get; }
    }

    public class ItemTappedEventArgs : EventArgs
    {
        public ItemTappedEventArgs(object group, object item, int itemIndex)
        {
            Group = group;
            Item = item;
            ItemIndex = itemIndex;
        }

        public object Group { get; }

        public object Item { get; }

        public int ItemIndex { get; }
    }

    /// <summary>
    /// Cell has no members of its own in this stub, whereas the Xamarin.Forms Cell carries Height,
    /// IsEnabled, ContextActions and a Tapped event.
    /// </summary>
    public abstract class Cell : Element
    {
    }

    [ContentProperty(nameof(View))]
    public class ViewCell : Cell
    {
        private View view;

        public View View
        {
            get => view;
            set
            {
                if (view == value)
                    return;
                OnPropertyChanging(nameof(View));
                RemoveLogicalChild(view);
                view = value;
                AddLogicalChild(value);
                OnPropertyChanged(nameof(View));
            }
        }
    }

    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextCell), null);

        public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(TextCell), null);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string Detail
        {
            get => (string)GetValue(DetailProperty);
            set => SetValue(DetailProperty, value);
        }

    }

    public abstract class ItemsView<TVisual> : View where TVisual : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView<TVisual>), null,
            propertyChanged: (bindable, oldValue, newValue) => ((ItemsView<TVisual>)bindable).OnItemsSourceChanged((IEnumerable)oldValue, (IEnumerable)newValue));

        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView<TVisual>), null,
            propertyChanged: (bindable, oldValue, newValue) => ((ItemsView<TVisual>)bindable).ResetItems());

        private readonly List<TVisual> items = new List<TVisual>();
        private readonly object gate = new object();

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        // The cells realised for the items, in the items' order.
        public IReadOnlyList<TVisual> TemplatedItems
        {
            get
            {
                lock (gate)
                    return items.ToArray();
            }
        }

        protected abstract TVisual CreateDefault(object item);

        private void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            if (oldValue is INotifyCollectionChanged oldNotifying)
                oldNotifying.CollectionChanged -= OnCollectionChanged;
            if (newValue is INotifyCollectionChanged newNotifying)
                newNotifying.CollectionChanged += OnCollectionChanged;
            ResetItems();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            lock (gate)
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add when e.NewStartingIndex >= 0 && e.NewStartingIndex <= items.Count:
                        InsertCells(e.NewStartingIndex, e.NewItems);
                        return;
                    case NotifyCollectionChangedAction.Remove when e.OldStartingIndex >= 0 && e.OldStartingIndex + e.OldItems.Count <= items.Count:
                        RemoveCells(e.OldStartingIndex, e.OldItems.Count);
                        return;
                    case NotifyCollectionChangedAction.Replace when e.OldStartingIndex >= 0 && e.OldStartingIndex + e.OldItems.Count <= items.Count:
                        RemoveCells(e.OldStartingIndex, e.OldItems.Count);
                        InsertCells(e.OldStartingIndex, e.NewItems);
                        return;
                }
            }
            ResetItems();
        }

        /// <summary>
        /// Every item gets its cell at once on each reset here, whereas Xamarin.Forms creates a
        /// ListView's cells only as rows are asked for.
        /// </summary>
        private void ResetItems()
        {
            var source = ItemsSource;
            var snapshot = new List<object>();
            if (source != null)
                BindingBase.AccessCollection(source, () => snapshot.AddRange(source.Cast<object>()));
            lock (gate)
            {
                RemoveCells(0, items.Count);
                InsertCells(0, snapshot);
            }
        }

        private void InsertCells(int index, IList newItems)
        {
            foreach (var item in newItems)
            {
                var cell = CreateCell(item);
                items.Insert(index, cell);
                if (cell is Element element)
                    AddLogicalChild(element, index);
                index++;
            }
        }

        private void RemoveCells(int index, int count)
        {
            for (var remaining = 0; remaining < count; remaining++)
            {
                var cell = items[index];
                items.RemoveAt(index);
                if (cell is Element element)
                    RemoveLogicalChild(element);
            }
        }

        private TVisual CreateCell(object item)
        {
            var template = ItemTemplate;
            TVisual cell;
            if (template == null)
            {
                cell = CreateDefault(item);
            }
            else
            {
                var content = template.CreateContent();
                cell = content as TVisual ?? throw new InvalidOperationException($"{content?.GetType().Name ?? "null"} is not a {typeof(TVisual).Name}");
            }
            cell.BindingContext = item;
            return cell;
        }
    }

    public class ListView : ItemsView<Cell>
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
            propertyChanged: (bindable, oldValue, newValue) => ((ListView)bindable).OnSelectedItemChanged(newValue));

        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(ListViewSelectionMode), typeof(ListView),
            ListViewSelectionMode.Single);

        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);

        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create(nameof(SeparatorVisibility), typeof(SeparatorVisibility), typeof(ListView),
            SeparatorVisibility.Default);

        public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(ListView), false);

        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);

        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(ListView), null);

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;

        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public ListViewSelectionMode SelectionMode
        {
            get => (ListViewSelectionMode)GetValue(SelectionModeProperty);
            set => SetValue(SelectionModeProperty, value);
        }

        public bool HasUnevenRows
        {
            get => (bool)GetValue(HasUnevenRowsProperty);
            set => SetValue(HasUnevenRowsProperty, value);
        }

        public SeparatorVisibility SeparatorVisibility
        {
            get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty);
            set => SetValue(SeparatorVisibilityProperty, value);
        }

        public bool IsPullToRefreshEnabled
        {
            get => (bool)GetValue(IsPullToRefreshEnabledProperty);
            set => SetValue(IsPullToRefreshEnabledProperty, value);
        }

        public bool IsRefreshing
        {
            get => (bool)GetValue(IsRefreshingProperty);
            set => SetValue(IsRefreshingProperty, value);
        }

        public ICommand RefreshCommand
        {
            get => (ICommand)GetValue(RefreshCommandProperty);
            set => SetValue(RefreshCommandProperty, value);
        }

        // Nothing is drawn: there is nothing to scroll.
        public void ScrollTo(object item, ScrollToPosition position, bool animated)
        {
        }

        // The user tapped the row at that index: it becomes the selected item (unless selection is off), then ItemTapped
        // is raised.
        public void NotifyRowTapped(int index, Cell cell = null)
        {
            cell = cell ?? TemplatedItems[index];
            var item = cell.BindingContext;
            if (SelectionMode != ListViewSelectionMode.None)
            {
                if (Equals(SelectedItem, item))
                    OnSelectedItemChanged(item);
                else
                    SetValue(SelectedItemProperty, item);
            }
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item, index));
        }

        protected override Cell CreateDefault(object item)
        {
            return new TextCell { Text = item?.ToString() };
        }

        private void OnSelectedItemChanged(object item)
        {
            var index = item == null ? -1 : TemplatedItems.Select(cell => cell.BindingContext).ToList().IndexOf(item);
            ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(item, index));
        }
    }
}
