// Part of the stand-in for Xamarin.Forms (NuGet package Xamarin.Forms): the element tree (parents, logical children, the
// binding context handed down), resources (static lookup up the tree then the application's, dynamic resources that
// follow changes), styles with setters (keyed and implicit), and the base classes of every visual element.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>
    /// Imitates the Xamarin.Forms element tree. Elements link to a parent, keep logical and
    /// inheriting children, and hand their binding context down to them. Resources are looked up in
    /// the element's own dictionary, then in each parent's, then in the current application's, and
    /// styles are applied through their setters. A new parent, or a change to a resource
    /// dictionary, runs RefreshFromTree over the subtree, which looks dynamic resources and the
    /// implicit style up again. OwnedCollection attaches and detaches its items as children of its
    /// owner.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public abstract class Element : BindableObject
    {
        private readonly List<Element> logicalChildren = new List<Element>();
        private readonly List<BindableObject> inheritingChildren = new List<BindableObject>();
        private Element parent;

        public Element Parent
        {
            get => parent;
            set
            {
                if (parent == value)
                    return;
                OnPropertyChanging(nameof(Parent));
                // In this stub, assigning Parent hands down no binding context, and setting it to
                // null keeps the old inherited one. In Xamarin.Forms the setter itself gives the
                // child the new parent's BindingContext, and clears the inherited context when the
                // parent becomes null.
                parent = value;
                OnParentSet();
                OnPropertyChanged(nameof(Parent));
            }
        }

        /// <summary>
        /// Setting StyleId raises no change notification in this stub, whereas Xamarin.Forms raises
        /// PropertyChanging and PropertyChanged for it.
        /// </summary>
        public string StyleId { get; set; }

        // The children that make up what this element shows, in order.
        public IReadOnlyList<Element> LogicalChildren
        {
            get
            {
                lock (logicalChildren)
                    return logicalChildren.ToArray();
            }
        }

        // The view whose ControlTemplate created this element (set on the template's root).
        internal Element TemplatedParentOwner { get; set; }

        internal ResourceDictionary ResourcesCore { get; private set; }

        public object FindByName(string name)
        {
            for (Element element = this; element != null; element = element.Parent)
            {
                var scope = NameScope.GetNameScope(element);
                if (scope != null)
                    return scope.FindByName(name);
            }
            // With no name scope on this element or on any parent, this stub returns null, whereas
            // Xamarin.Forms throws InvalidOperationException.
            return null;
        }

        // A resource by key: this element's resources, its parents', then the application's.
        public bool TryGetResource(string key, out object value)
        {
            var applicationSeen = false;
            for (var element = this; element != null; element = element.Parent)
            {
                applicationSeen |= element is Application;
                if (element.ResourcesCore != null && element.ResourcesCore.TryGetValue(key, out value))
                    return true;
            }
            var application = Application.Current;
            if (!applicationSeen && application?.ResourcesCore != null && application.ResourcesCore.TryGetValue(key, out value))
                return true;
            value = null;
            return false;
        }

        public void SetDynamicResource(BindableProperty property, string key)
        {
            SetDynamicResource(property, key, ValuePriority.Local);
        }

        internal void SetDynamicResource(BindableProperty property, string key, ValuePriority priority)
        {
            SetDynamicResourceKey(property, key, priority);
            if (TryGetResource(key, out var value))
                ApplyDynamicResourceValue(property, value);
        }

        internal static Element FindTemplatedParent(Element element)
        {
            for (; element != null; element = element.Parent)
            {
                if (element.TemplatedParentOwner != null)
                    return element.TemplatedParentOwner;
            }
            return null;
        }

        // The element's own resources, made empty on first use (which changes no lookup).
        internal ResourceDictionary GetOrCreateResources()
        {
            if (ResourcesCore == null)
            {
                ResourcesCore = new ResourceDictionary();
                ResourcesCore.ValuesChanged += OnOwnResourcesChanged;
            }
            return ResourcesCore;
        }

        internal void SetResources(ResourceDictionary resources)
        {
            if (ResourcesCore == resources)
                return;
            if (ResourcesCore != null)
                ResourcesCore.ValuesChanged -= OnOwnResourcesChanged;
            ResourcesCore = resources;
            if (resources != null)
                resources.ValuesChanged += OnOwnResourcesChanged;
            RefreshFromTree(false);
        }

        internal void AddLogicalChild(Element child, int index = -1)
        {
            if (child == null)
                return;
            lock (logicalChildren)
            {
                if (index < 0 || index > logicalChildren.Count)
                    logicalChildren.Add(child);
                else
                    logicalChildren.Insert(index, child);
            }
            child.Parent = this;
            SetInheritedBindingContext(child, BindingContext);
        }

        internal void RemoveLogicalChild(Element child)
        {
            if (child == null)
                return;
            bool removed;
            lock (logicalChildren)
                removed = logicalChildren.Remove(child);
            if (removed && child.Parent == this)
                child.Parent = null;
        }

        internal void AddInheritingChild(BindableObject child)
        {
            if (child == null)
                return;
            lock (inheritingChildren)
                inheritingChildren.Add(child);
            if (child is Element element)
                element.Parent = this;
            SetInheritedBindingContext(child, BindingContext);
        }

        internal void RemoveInheritingChild(BindableObject child)
        {
            if (child == null)
                return;
            lock (inheritingChildren)
                inheritingChildren.Remove(child);
            if (child is Element element && element.Parent == this)
                element.Parent = null;
        }

        protected virtual void OnParentSet()
        {
            RefreshFromTree(true);
        }

        protected override void OnBindingContextChanged()
        {
            var context = BindingContext;
            foreach (var child in AllChildren())
                SetInheritedBindingContext(child, context);
            base.OnBindingContextChanged();
        }

        // Called when this element's place in the tree or the resources above it changed: dynamic resources and implicit
        // styles are looked up again, and template bindings find their templated parent.
        internal void RefreshFromTree(bool templateBindings)
        {
            foreach (var pair in DynamicResourceKeys())
            {
                if (TryGetResource(pair.Value, out var value))
                    ApplyDynamicResourceValue(pair.Key, value);
            }
            if (this is VisualElement visual)
                visual.ApplyImplicitStyle();
            if (templateBindings)
                ReapplyBindings(expression => expression.IsTemplated);
            foreach (var child in AllChildren().OfType<Element>())
                child.RefreshFromTree(templateBindings);
        }

        private void OnOwnResourcesChanged(object sender, EventArgs e)
        {
            RefreshFromTree(false);
        }

        private List<BindableObject> AllChildren()
        {
            var children = new List<BindableObject>();
            lock (logicalChildren)
                children.AddRange(logicalChildren);
            lock (inheritingChildren)
                children.AddRange(inheritingChildren);
            return children;
        }
    }

    // A collection whose items become children of its owner (logical ones, or ones that only inherit the binding context).
    internal class OwnedCollection<T> : ObservableCollection<T>
    {
        private readonly Element owner;
        private readonly bool logical;

        public OwnedCollection(Element owner, bool logical)
        {
            this.owner = owner;
            this.logical = logical;
        }

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            Attach(item, index);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            Detach(item);
        }

        protected override void SetItem(int index, T item)
        {
            var old = this[index];
            base.SetItem(index, item);
            Detach(old);
            Attach(item, index);
        }

        protected override void ClearItems()
        {
            var old = this.ToList();
            base.ClearItems();
            foreach (var item in old)
                Detach(item);
        }

        private void Attach(T item, int index)
        {
            if (logical && item is Element element)
                owner.AddLogicalChild(element, index);
            else if (item is BindableObject bindable)
                owner.AddInheritingChild(bindable);
        }

        private void Detach(T item)
        {
            if (logical && item is Element element)
                owner.RemoveLogicalChild(element);
            else if (item is BindableObject bindable)
                owner.RemoveInheritingChild(bindable);
        }
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name)
        {
            return (T)element.FindByName(name);
        }
    }

    public class ResourceDictionary : IDictionary<string, object>
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();
        private readonly ObservableCollection<ResourceDictionary> mergedDictionaries = new ObservableCollection<ResourceDictionary>();

        public ResourceDictionary()
        {
            mergedDictionaries.CollectionChanged += (sender, e) =>
            {
                foreach (ResourceDictionary merged in e.OldItems ?? new ResourceDictionary[0])
                    merged.ValuesChanged -= OnMergedValuesChanged;
                foreach (ResourceDictionary merged in e.NewItems ?? new ResourceDictionary[0])
                    merged.ValuesChanged += OnMergedValuesChanged;
                OnValuesChanged();
            };
        }

        internal event EventHandler ValuesChanged;

        public ICollection<ResourceDictionary> MergedDictionaries => mergedDictionaries;

        public int Count => values.Count;

        public ICollection<string> Keys => values.Keys;

        public ICollection<object> Values => values.Values;

        bool ICollection<KeyValuePair<string, object>>.IsReadOnly => false;

        public object this[string key]
        {
            get
            {
                if (TryGetValue(key, out var value))
                    return value;
                throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            }
            set
            {
                values[key] = value;
                OnValuesChanged();
            }
        }

        public void Add(string key, object value)
        {
            if (values.ContainsKey(key))
                throw new ArgumentException($"A resource with the key '{key}' is already present in the ResourceDictionary.");
            values.Add(key, value);
            OnValuesChanged();
        }

        // An implicit style: applied to every element of its target type below this dictionary.
        public void Add(Style style)
        {
            if (style == null)
                throw new ArgumentNullException(nameof(style));
            // Here a second implicit style for the same target type silently replaces the first.
            // In Xamarin.Forms this goes through Add(key, value) and throws ArgumentException for
            // the duplicate key.
            values[style.TargetType.FullName] = style;
            OnValuesChanged();
        }

        public void Add(ResourceDictionary mergedResourceDictionary)
        {
            MergedDictionaries.Add(mergedResourceDictionary);
        }

        public bool ContainsKey(string key) => values.ContainsKey(key);

        public bool TryGetValue(string key, out object value)
        {
            if (key != null && values.TryGetValue(key, out value))
                return true;
            for (var index = mergedDictionaries.Count - 1; index >= 0; index--)
            {
                if (mergedDictionaries[index].TryGetValue(key, out value))
                    return true;
            }
            value = null;
            return false;
        }

        public bool Remove(string key)
        {
            var removed = values.Remove(key);
            if (removed)
                OnValuesChanged();
            return removed;
        }

        public void Clear()
        {
            values.Clear();
            OnValuesChanged();
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => values.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);

        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)values).Contains(item);

        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) =>
            ((ICollection<KeyValuePair<string, object>>)values).CopyTo(array, arrayIndex);

        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => Remove(item.Key);

        private void OnMergedValuesChanged(object sender, EventArgs e) => OnValuesChanged();

        private void OnValuesChanged() => ValuesChanged?.Invoke(this, EventArgs.Empty);
    }

    [ContentProperty(nameof(Setters))]
    public sealed class Style
    {
        public Style(Type targetType)
        {
            TargetType = targetType ?? throw new ArgumentNullException(nameof(targetType));
        }

        public Type TargetType { get; }

        public IList<Setter> Setters { get; } = new List<Setter>();

        public Style BasedOn { get; set; }

        public bool ApplyToDerivedTypes { get; set; }

        internal void Apply(BindableObject target, ValuePriority priority)
        {
            BasedOn?.Apply(target, priority);
            foreach (var setter in Setters)
                setter.Apply(target, priority);
        }

        internal void Unapply(BindableObject target, ValuePriority priority)
        {
            foreach (var setter in Setters)
                target.ClearStyleValue(setter.Property, priority);
            BasedOn?.Unapply(target, priority);
        }
    }

    [ContentProperty(nameof(Value))]
    public sealed class Setter
    {
        public BindableProperty Property { get; set; }

        public object Value { get; set; }

        internal void Apply(BindableObject target, ValuePriority priority)
        {
            if (Property == null)
                return;
            if (Value is DynamicResource dynamicResource)
            {
                // A target that is not an Element gets nothing from a DynamicResource value in
                // this stub, whereas Xamarin.Forms sets the dynamic resource on any
                // BindableObject.
                if (target is Element element)
                    element.SetDynamicResource(Property, dynamicResource.Key, priority);
                return;
            }
            if (Value is BindingBase binding)
            {
                // This stub hands the same binding instance to every styled target and ignores the
                // priority, whereas Xamarin.Forms gives each target its own clone of the binding.
                target.SetBinding(Property, binding);
                return;
            }
            target.SetStyleValue(Property, Value, priority);
        }
    }

    public class VisualElement : Element
    {
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);

        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);

        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true);

        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d);

        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);

        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);

        public static readonly BindableProperty ScaleProperty = BindableProperty.Create(nameof(Scale), typeof(double), typeof(VisualElement), 1d);

        public static readonly BindableProperty FlowDirectionProperty = BindableProperty.Create(nameof(FlowDirection), typeof(FlowDirection), typeof(VisualElement), FlowDirection.MatchParent);

        public static readonly BindableProperty IsFocusedProperty = BindableProperty.Create(nameof(IsFocused), typeof(bool), typeof(VisualElement), false);

        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement), null,
            propertyChanged: (bindable, oldValue, newValue) =>
            {
                ((Style)oldValue)?.Unapply(bindable, ValuePriority.Style);
                ((Style)newValue)?.Apply(bindable, ValuePriority.Style);
            });

        private Style implicitStyle;
        private Rectangle bounds = new Rectangle(0, 0, -1, -1);

        public Color BackgroundColor
        {
            get => (Color)GetValue(BackgroundColorProperty);
            set => SetValue(BackgroundColorProperty, value);
        }

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        public bool IsEnabled
        {
            get => (bool)GetValue(IsEnabledProperty);
            set => SetValue(IsEnabledProperty, value);
        }

        public double Opacity
        {
            get => (double)GetValue(OpacityProperty);
            set => SetValue(OpacityProperty, value);
        }

        public double WidthRequest
        {
            get => (double)GetValue(WidthRequestProperty);
            set => SetValue(WidthRequestProperty, value);
        }

        public double HeightRequest
        {
            get => (double)GetValue(HeightRequestProperty);
            set => SetValue(HeightRequestProperty, value);
        }

        public double Scale
        {
            get => (double)GetValue(ScaleProperty);
            set => SetValue(ScaleProperty, value);
        }

        public FlowDirection FlowDirection
        {
            get => (FlowDirection)GetValue(FlowDirectionProperty);
            set => SetValue(FlowDirectionProperty, value);
        }

        public bool IsFocused => (bool)GetValue(IsFocusedProperty);

        public Style Style
        {
            get => (Style)GetValue(StyleProperty);
            set => SetValue(StyleProperty, value);
        }

        public ResourceDictionary Resources
        {
            get => GetOrCreateResources();
            set => SetResources(value);
        }

        public double Width => bounds.Width;

        public double Height => bounds.Height;

        // Where the platform placed the element (nothing is drawn: the size only feeds code that reads Width/Height).
        public void Layout(Rectangle bounds)
        {
            // Only Width and Height change notifications follow. Xamarin.Forms also updates
            // Bounds, X and Y and raises SizeChanged, none of which this stub has.
            this.bounds = bounds;
            OnPropertyChanged(nameof(Width));
            OnPropertyChanged(nameof(Height));
        }

        public bool Focus()
        {
            if (!IsEnabled || !IsVisible)
                return false;
            // This stub marks the element focused whenever it is enabled and visible.
            // Xamarin.Forms instead asks the platform through FocusChangeRequested and returns
            // false when nothing answers.
            SetValueCore(IsFocusedProperty, true, ValuePriority.Local, SetValueFlags.None);
            return true;
        }

        // The style keyed by this element's type in the resources above it (a base type's only if it applies to derived types).
        internal void ApplyImplicitStyle()
        {
            Style found = null;
            for (var type = GetType(); type != null && type != typeof(Element) && found == null; type = type.BaseType)
            {
                if (TryGetResource(type.FullName, out var value) && value is Style style && (type == GetType() || style.ApplyToDerivedTypes))
                    found = style;
            }
            if (found == implicitStyle)
                return;
            implicitStyle?.Unapply(this, ValuePriority.ImplicitStyle);
            implicitStyle = found;
            found?.Apply(this, ValuePriority.ImplicitStyle);
        }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));

        public View()
        {
            GestureRecognizers = new OwnedCollection<IGestureRecognizer>(this, false);
        }

        public LayoutOptions HorizontalOptions
        {
            get => (LayoutOptions)GetValue(HorizontalOptionsProperty);
            set => SetValue(HorizontalOptionsProperty, value);
        }

        public LayoutOptions VerticalOptions
        {
            get => (LayoutOptions)GetValue(VerticalOptionsProperty);
            set => SetValue(VerticalOptionsProperty, value);
        }

        public Thickness Margin
        {
            get => (Thickness)GetValue(MarginProperty);
            set => SetValue(MarginProperty, value);
        }

        public IList<IGestureRecognizer> GestureRecognizers { get; }
    }
}
