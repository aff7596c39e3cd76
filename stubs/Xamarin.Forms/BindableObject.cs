// Part of the stand-in for Xamarin.Forms (NuGet package Xamarin.Forms): bindable objects and properties with change
// notification, value priorities (default < inherited < implicit style < style < local), bindings and dynamic resources
// held per property, and the binding context handed down to children.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public enum BindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneWayToSource,
        OneTime
    }

    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

        public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);

        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);

        public delegate object CoerceValueDelegate(BindableObject bindable, object value);

        public delegate object CreateDefaultValueDelegate(BindableObject bindable);

        private BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode,
            ValidateValueDelegate validateValue, BindingPropertyChangedDelegate propertyChanged, BindingPropertyChangingDelegate propertyChanging,
            CoerceValueDelegate coerceValue, CreateDefaultValueDelegate defaultValueCreator)
        {
            if (string.IsNullOrEmpty(propertyName))
                throw new ArgumentNullException(nameof(propertyName));
            PropertyName = propertyName;
            ReturnType = returnType ?? throw new ArgumentNullException(nameof(returnType));
            DeclaringType = declaringType ?? throw new ArgumentNullException(nameof(declaringType));
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            else if (defaultValue != null && !returnType.IsInstanceOfType(defaultValue) && !TypeConversion.TryConvert(ref defaultValue, returnType, false))
                throw new ArgumentException($"Default value did not match return type of {propertyName}", nameof(defaultValue));
            DefaultValue = defaultValue;
            DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
            ValidateValue = validateValue;
            PropertyChanged = propertyChanged;
            PropertyChanging = propertyChanging;
            CoerceValue = coerceValue;
            DefaultValueCreator = defaultValueCreator;
        }

        public string PropertyName { get; }

        public Type ReturnType { get; }

        public Type DeclaringType { get; }

        public object DefaultValue { get; }

        public BindingMode DefaultBindingMode { get; }

        internal ValidateValueDelegate ValidateValue { get; }

        internal BindingPropertyChangedDelegate PropertyChanged { get; }

        internal BindingPropertyChangingDelegate PropertyChanging { get; }

        internal CoerceValueDelegate CoerceValue { get; }

        internal CreateDefaultValueDelegate DefaultValueCreator { get; }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            return new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
                propertyChanged, propertyChanging, coerceValue, defaultValueCreator);
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
        {
            return new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
                propertyChanged, propertyChanging, coerceValue, defaultValueCreator);
        }

        public override string ToString() => $"{DeclaringType.Name}.{PropertyName}";
    }

    // Where a property's value comes from; a source never replaces a value set by a stronger one.
    internal enum ValuePriority
    {
        Default = 0,
        Inherited = 1,
        ImplicitStyle = 2,
        Style = 3,
        Local = 4
    }

    public abstract class BindableObject : INotifyPropertyChanged
    {
        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object),
            typeof(BindableObject), null, propertyChanged: (bindable, oldValue, newValue) => bindable.BindingContextChangedCore());

        private readonly Dictionary<BindableProperty, Slot> slots = new Dictionary<BindableProperty, Slot>();

        public event PropertyChangedEventHandler PropertyChanged;

        public event PropertyChangingEventHandler PropertyChanging;

        public event EventHandler BindingContextChanged;

        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        public object GetValue(BindableProperty property)
        {
            if (property == null)
                throw new ArgumentNullException(nameof(property));
            Slot slot;
            lock (slots)
            {
                if (slots.TryGetValue(property, out slot) && slot.HasValue)
                    return slot.Value;
                if (property.DefaultValueCreator == null)
                    return property.DefaultValue;
                slot = GetSlot(property);
                slot.Value = property.DefaultValueCreator(this);
                slot.HasValue = true;
                return slot.Value;
            }
        }

        public void SetValue(BindableProperty property, object value)
        {
            if (property == null)
                throw new ArgumentNullException(nameof(property));
            SetValueCore(property, value, ValuePriority.Local, SetValueFlags.ClearOneWayBindings | SetValueFlags.ClearDynamicResource);
        }

        public void ClearValue(BindableProperty property)
        {
            Slot slot;
            lock (slots)
            {
                if (!slots.TryGetValue(property, out slot))
                    return;
            }
            slot.Expression?.Unapply();
            slot.Expression = null;
            slot.DynamicResourceKey = null;
            var restored = slot.HasStyleValue ? slot.StyleValue : property.DefaultValue;
            slot.Priority = ValuePriority.Default;
            SetValueCore(property, restored, slot.HasStyleValue ? slot.StylePriority : ValuePriority.Default, SetValueFlags.None);
        }

        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (targetProperty == null)
                throw new ArgumentNullException(nameof(targetProperty));
            if (binding == null)
                throw new ArgumentNullException(nameof(binding));
            var slot = GetSlot(targetProperty);
            slot.Expression?.Unapply();
            slot.DynamicResourceKey = null;
            slot.Expression = new BindingExpression(binding, this, targetProperty);
            slot.Expression.Apply();
        }

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            if (bindable == null)
                return;
            bindable.SetValueCore(BindingContextProperty, value, ValuePriority.Inherited, SetValueFlags.None);
        }

        protected virtual void OnBindingContextChanged()
        {
            BindingContextChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
        {
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));
        }

        // ---- Used by bindings, styles and dynamic resources of this assembly ----

        internal void SetValueFromBinding(BindableProperty property, object value)
        {
            SetValueCore(property, value, ValuePriority.Local, SetValueFlags.FromBinding);
        }

        internal void SetStyleValue(BindableProperty property, object value, ValuePriority priority)
        {
            var slot = GetSlot(property);
            if (!TypeConversion.TryConvert(ref value, property.ReturnType, false))
                return;
            slot.StyleValue = value;
            slot.StylePriority = priority;
            slot.HasStyleValue = true;
            SetValueCore(property, value, priority, SetValueFlags.None);
        }

        internal void ClearStyleValue(BindableProperty property, ValuePriority priority)
        {
            Slot slot;
            lock (slots)
            {
                if (!slots.TryGetValue(property, out slot) || !slot.HasStyleValue || slot.StylePriority != priority)
                    return;
            }
            slot.HasStyleValue = false;
            if (slot.DynamicResourceKey != null && slot.DynamicResourcePriority == priority)
                slot.DynamicResourceKey = null;
            if (slot.Priority <= priority)
            {
                slot.Priority = ValuePriority.Default;
                SetValueCore(property, property.DefaultValue, ValuePriority.Default, SetValueFlags.None);
            }
        }

        internal void SetDynamicResourceKey(BindableProperty property, string key, ValuePriority priority)
        {
            var slot = GetSlot(property);
            if (priority == ValuePriority.Local)
            {
                slot.Expression?.Unapply();
                slot.Expression = null;
            }
            slot.DynamicResourceKey = key;
            slot.DynamicResourcePriority = priority;
        }

        internal IEnumerable<KeyValuePair<BindableProperty, string>> DynamicResourceKeys()
        {
            lock (slots)
                return slots.Where(pair => pair.Value.DynamicResourceKey != null)
                    .Select(pair => new KeyValuePair<BindableProperty, string>(pair.Key, pair.Value.DynamicResourceKey)).ToList();
        }

        internal void ApplyDynamicResourceValue(BindableProperty property, object value)
        {
            Slot slot;
            lock (slots)
            {
                if (!slots.TryGetValue(property, out slot) || slot.DynamicResourceKey == null)
                    return;
            }
            if (slot.DynamicResourcePriority == ValuePriority.Local)
                SetValueCore(property, value, ValuePriority.Local, SetValueFlags.FromBinding);
            else
                SetStyleValue(property, value, slot.DynamicResourcePriority);
        }

        internal void ReapplyBindings(Func<BindingExpression, bool> which)
        {
            foreach (var slot in SnapshotSlots())
            {
                if (slot.Expression != null && which(slot.Expression))
                    slot.Expression.Apply();
            }
        }

        [Flags]
        internal enum SetValueFlags
        {
            None = 0,
            ClearOneWayBindings = 1,
            ClearDynamicResource = 2,
            FromBinding = 4
        }

        internal void SetValueCore(BindableProperty property, object value, ValuePriority priority, SetValueFlags flags)
        {
            // A value that cannot be converted to the property's return type is dropped silently
            // in this stub; Xamarin.Forms drops it too but logs a warning first.
            if (!TypeConversion.TryConvert(ref value, property.ReturnType, false))
                return;
            if (property.ValidateValue != null && !property.ValidateValue(this, value))
                throw new ArgumentException($"Value was an invalid value for {property.PropertyName}", nameof(value));
            if (property.CoerceValue != null)
                value = property.CoerceValue(this, value);

            var slot = GetSlot(property);
            object oldValue;
            bool changed;
            lock (slots)
            {
                if (priority < slot.Priority)
                    return;
                if ((flags & SetValueFlags.ClearOneWayBindings) != 0 && slot.Expression != null && !slot.Expression.PushesToSource)
                {
                    slot.Expression.Unapply();
                    slot.Expression = null;
                }
                if ((flags & SetValueFlags.ClearDynamicResource) != 0)
                    slot.DynamicResourceKey = null;
                oldValue = slot.HasValue ? slot.Value : property.DefaultValue;
                changed = !Equals(oldValue, value);
                slot.Priority = priority;
                if (!changed)
                {
                    slot.Value = value;
                    slot.HasValue = true;
                }
            }
            if (!changed)
                return;

            OnPropertyChanging(property.PropertyName);
            property.PropertyChanging?.Invoke(this, oldValue, value);
            lock (slots)
            {
                slot.Value = value;
                slot.HasValue = true;
            }
            // As Xamarin.Forms does: a two-way binding updates its source before the change is notified (Toggled, TextChanged, ...).
            if ((flags & SetValueFlags.FromBinding) == 0)
                slot.Expression?.OnTargetChanged(value);
            OnPropertyChanged(property.PropertyName);
            property.PropertyChanged?.Invoke(this, oldValue, value);
        }

        private void BindingContextChangedCore()
        {
            ReapplyBindings(expression => expression.DependsOnBindingContext);
            OnBindingContextChanged();
        }

        private Slot GetSlot(BindableProperty property)
        {
            lock (slots)
            {
                if (!slots.TryGetValue(property, out var slot))
                {
                    slot = new Slot();
                    slots.Add(property, slot);
                }
                return slot;
            }
        }

        private List<Slot> SnapshotSlots()
        {
            lock (slots)
                return slots.Values.ToList();
        }

        private sealed class Slot
        {
            public object Value;
            public bool HasValue;
            public ValuePriority Priority;
            public object StyleValue;
            public bool HasStyleValue;
            public ValuePriority StylePriority;
            public BindingExpression Expression;
            public string DynamicResourceKey;
            public ValuePriority DynamicResourcePriority;
        }
    }

    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, string stringFormat = null)
        {
            self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
        }
    }
}
