// Part of the stand-in for Xamarin.Forms (NuGet package Xamarin.Forms): layouts and content views (StackLayout, Grid with
// its definitions and attached Row/Column, FlexLayout, AbsoluteLayout, ScrollView, ContentView with ControlTemplate and
// ContentPresenter, Frame) and the templates that create elements on demand. Nothing is measured or drawn.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Xamarin.Forms
{
    // Creates its content anew each time it is asked: a DataTemplate for a list's cells, a ControlTemplate for a view.
    public class ElementTemplate
    {
        private readonly Func<object> loadTemplate;

        internal ElementTemplate()
        {
        }

        internal ElementTemplate(Func<object> loadTemplate)
        {
            this.loadTemplate = loadTemplate ?? throw new ArgumentNullException(nameof(loadTemplate));
        }

        public object CreateContent()
        {
            if (loadTemplate == null)
                throw new InvalidOperationException("LoadTemplate should not be null");
            return loadTemplate();
        }
    }

    public class DataTemplate : ElementTemplate
    {
        public DataTemplate()
        {
        }

        public DataTemplate(Func<object> loadTemplate) : base(loadTemplate)
        {
        }
    }

    public class ControlTemplate : ElementTemplate
    {
        public ControlTemplate()
        {
        }

        public ControlTemplate(Func<object> createTemplate) : base(createTemplate)
        {
        }
    }

    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness));

        public Thickness Padding
        {
            get => (Thickness)GetValue(PaddingProperty);
            set => SetValue(PaddingProperty, value);
        }
    }

    [ContentProperty(nameof(Children))]
    public abstract class Layout<T> : Layout where T : View
    {
        private readonly OwnedCollection<T> children;

        protected Layout()
        {
            children = CreateChildren();
        }

        public IList<T> Children => children;

        internal virtual OwnedCollection<T> CreateChildren() => new OwnedCollection<T>(this, true);
    }

    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);

        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackLayout), 6d);

        public StackOrientation Orientation
        {
            get => (StackOrientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public double Spacing
        {
            get => (double)GetValue(SpacingProperty);
            set => SetValue(SpacingProperty, value);
        }
    }

    public interface IGridList<T> : IList<T> where T : View
    {
        void Add(View view, int left, int top);
    }

    public sealed class RowDefinition : BindableObject
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star);

        public GridLength Height
        {
            get => (GridLength)GetValue(HeightProperty);
            set => SetValue(HeightProperty, value);
        }
    }

    public sealed class ColumnDefinition : BindableObject
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);

        public GridLength Width
        {
            get => (GridLength)GetValue(WidthProperty);
            set => SetValue(WidthProperty, value);
        }
    }

    public class RowDefinitionCollection : ObservableCollection<RowDefinition>
    {
    }

    public class ColumnDefinitionCollection : ObservableCollection<ColumnDefinition>
    {
    }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0,
            validateValue: (bindable, value) => (int)value >= 0);

        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0,
            validateValue: (bindable, value) => (int)value >= 0);

        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid), 6d);

        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 6d);

        private RowDefinitionCollection rowDefinitions;
        private ColumnDefinitionCollection columnDefinitions;

        public Grid()
        {
            RowDefinitions = new RowDefinitionCollection();
            ColumnDefinitions = new ColumnDefinitionCollection();
        }

        public new IGridList<View> Children => (IGridList<View>)base.Children;

        // The definitions take the grid's binding context, so their sizes can be bound.
        public RowDefinitionCollection RowDefinitions
        {
            get => rowDefinitions;
            set => rowDefinitions = ReplaceDefinitions(rowDefinitions, value);
        }

        public ColumnDefinitionCollection ColumnDefinitions
        {
            get => columnDefinitions;
            set => columnDefinitions = ReplaceDefinitions(columnDefinitions, value);
        }

        public double RowSpacing
        {
            get => (double)GetValue(RowSpacingProperty);
            set => SetValue(RowSpacingProperty, value);
        }

        public double ColumnSpacing
        {
            get => (double)GetValue(ColumnSpacingProperty);
            set => SetValue(ColumnSpacingProperty, value);
        }

        public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);

        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);

        public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);

        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);

        internal override OwnedCollection<View> CreateChildren() => new GridChildren(this);

        private TCollection ReplaceDefinitions<TCollection>(TCollection old, TCollection value) where TCollection : class, INotifyCollectionChanged, IEnumerable<BindableObject>
        {
            if (old != null)
            {
                old.CollectionChanged -= OnDefinitionsChanged;
                foreach (var definition in old)
                    RemoveInheritingChild(definition);
            }
            if (value != null)
            {
                value.CollectionChanged += OnDefinitionsChanged;
                foreach (var definition in value)
                    AddInheritingChild(definition);
            }
            return value;
        }

        private void OnDefinitionsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (BindableObject definition in e.OldItems ?? new BindableObject[0])
                RemoveInheritingChild(definition);
            foreach (BindableObject definition in e.NewItems ?? new BindableObject[0])
                AddInheritingChild(definition);
        }

        private sealed class GridChildren : OwnedCollection<View>, IGridList<View>
        {
            public GridChildren(Grid owner) : base(owner, true)
            {
            }

            /// <summary>
            /// Negative left or top gets no range check of its own before SetRow and SetColumn,
            /// unlike Xamarin.Forms, which throws ArgumentOutOfRangeException for either before it
            /// touches the view.
            /// </summary>
            public void Add(View view, int left, int top)
            {
                SetRow(view, top);
                SetColumn(view, left);
                Add(view);
            }
        }
    }

    public class FlexLayout : Layout<View>
    {
        public static readonly BindableProperty DirectionProperty = BindableProperty.Create(nameof(Direction), typeof(FlexDirection), typeof(FlexLayout), FlexDirection.Row);

        public static readonly BindableProperty WrapProperty = BindableProperty.Create(nameof(Wrap), typeof(FlexWrap), typeof(FlexLayout), FlexWrap.NoWrap);

        public FlexDirection Direction
        {
            get => (FlexDirection)GetValue(DirectionProperty);
            set => SetValue(DirectionProperty, value);
        }

        public FlexWrap Wrap
        {
            get => (FlexWrap)GetValue(WrapProperty);
            set => SetValue(WrapProperty, value);
        }
    }

    public class AbsoluteLayout : Layout<View>
    {
        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.CreateAttached("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout),
            new Rectangle(0, 0, -1, -1));

        public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.CreateAttached("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout),
            AbsoluteLayoutFlags.None);

        /// <summary>
        /// The converter named on this method is RectangleTypeConverter, while Xamarin.Forms puts
        /// BoundsTypeConverter on GetLayoutBounds, which also accepts AutoSize as a width or
        /// height.
        /// </summary>
        [TypeConverter(typeof(RectangleTypeConverter))]
        public static Rectangle GetLayoutBounds(BindableObject bindable) => (Rectangle)bindable.GetValue(LayoutBoundsProperty);

        public static void SetLayoutBounds(BindableObject bindable, Rectangle bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);

        public static AbsoluteLayoutFlags GetLayoutFlags(BindableObject bindable) => (AbsoluteLayoutFlags)bindable.GetValue(LayoutFlagsProperty);

        public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);
    }

    [ContentProperty(nameof(Content))]
    public class ScrollView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ScrollView), null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var scrollView = (ScrollView)bindable;
                scrollView.RemoveLogicalChild((View)oldValue);
                scrollView.AddLogicalChild((View)newValue);
            });

        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(ScrollOrientation), typeof(ScrollView), ScrollOrientation.Vertical);

        public static readonly BindableProperty VerticalScrollBarVisibilityProperty = BindableProperty.Create(nameof(VerticalScrollBarVisibility),
            typeof(ScrollBarVisibility), typeof(ScrollView), ScrollBarVisibility.Default);

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public ScrollOrientation Orientation
        {
            get => (ScrollOrientation)GetValue(OrientationProperty);
            set => SetValue(OrientationProperty, value);
        }

        public ScrollBarVisibility VerticalScrollBarVisibility
        {
            get => (ScrollBarVisibility)GetValue(VerticalScrollBarVisibilityProperty);
            set => SetValue(VerticalScrollBarVisibilityProperty, value);
        }
    }

    // A view that shows its ControlTemplate's content when it has one, else its Content.
    public class TemplatedView : Layout
    {
        public static readonly BindableProperty ControlTemplateProperty = BindableProperty.Create(nameof(ControlTemplate), typeof(ControlTemplate), typeof(TemplatedView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((TemplatedView)bindable).ApplyTemplate());

        private Element shown;

        public ControlTemplate ControlTemplate
        {
            get => (ControlTemplate)GetValue(ControlTemplateProperty);
            set => SetValue(ControlTemplateProperty, value);
        }

        internal virtual View UntemplatedContent => null;

        internal void ApplyTemplate()
        {
            if (shown != null)
            {
                shown.TemplatedParentOwner = null;
                RemoveLogicalChild(shown);
            }
            shown = null;
            var template = ControlTemplate;
            if (template != null)
            {
                var root = template.CreateContent() as Element;
                if (root != null)
                {
                    root.TemplatedParentOwner = this;
                    shown = root;
                    AddLogicalChild(root);
                }
            }
            else if (UntemplatedContent != null)
            {
                shown = UntemplatedContent;
                AddLogicalChild(shown);
            }
        }
    }

    [ContentProperty(nameof(Content))]
    public class ContentView : TemplatedView
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView), null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                var contentView = (ContentView)bindable;
                if (contentView.ControlTemplate == null)
                    contentView.ApplyTemplate();
            });

        public View Content
        {
            get => (View)GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        internal override View UntemplatedContent => Content;
    }

    public class Frame : ContentView
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Frame), Color.Default);

        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), true);

        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1f);

        public Frame()
        {
            SetValueCore(PaddingProperty, new Thickness(20), ValuePriority.Default, SetValueFlags.None);
        }

        public Color BorderColor
        {
            get => (Color)GetValue(BorderColorProperty);
            set => SetValue(BorderColorProperty, value);
        }

        public bool HasShadow
        {
            get => (bool)GetValue(HasShadowProperty);
            set => SetValue(HasShadowProperty, value);
        }

        public float CornerRadius
        {
            get => (float)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }
    }
}
