// Part of the stand-in for Xamarin.Forms (NuGet package Xamarin.Forms): bindings (path through INotifyPropertyChanged
// objects, modes, converter, string format, Source, TemplateBinding to the templated parent), the value conversions a
// binding makes, and collection synchronization.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Xamarin.Forms
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);

        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public delegate void CollectionSynchronizationCallback(IEnumerable collection, object context, Action accessMethod, bool writeAccess);

    public abstract class BindingBase
    {
        private static readonly ConditionalWeakTable<IEnumerable, CollectionSynchronization> synchronizedCollections =
            new ConditionalWeakTable<IEnumerable, CollectionSynchronization>();

        /// <summary>
        /// Any value can be stored here at any time. Xamarin.Forms throws ArgumentException for a
        /// value outside BindingMode. It throws InvalidOperationException when Mode, StringFormat
        /// or Binding's Path, Converter and Source are set after the binding has been applied.
        /// </summary>
        public BindingMode Mode { get; set; }

        public string StringFormat { get; set; }

        internal abstract string BindingPath { get; }

        internal abstract IValueConverter BindingConverter { get; }

        internal abstract object BindingConverterParameter { get; }

        public static void EnableCollectionSynchronization(IEnumerable collection, object context, CollectionSynchronizationCallback callback)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));
            synchronizedCollections.AddOrUpdate(collection, new CollectionSynchronization(context, callback));
        }

        // Reads a collection the way a list view does: through the callback its owner registered, if any.
        internal static void AccessCollection(IEnumerable collection, Action accessMethod)
        {
            if (collection != null && synchronizedCollections.TryGetValue(collection, out var synchronization))
                synchronization.Callback(collection, synchronization.Context, accessMethod, false);
            else
                accessMethod();
        }

        private sealed class CollectionSynchronization
        {
            public CollectionSynchronization(object context, CollectionSynchronizationCallback callback)
            {
                Context = context;
                Callback = callback;
            }

            public object Context { get; }

            public CollectionSynchronizationCallback Callback { get; }
        }
    }

    public sealed class Binding : BindingBase
    {
        public const string SelfPath = ".";

        public Binding()
        {
        }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
            string stringFormat = null, object source = null)
        {
            // This stub stores a null or blank path as given, and that path later binds to the
            // source object itself. Xamarin.Forms throws ArgumentNullException for a null path and
            // ArgumentException for a blank one in this constructor.
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            Source = source;
        }

        public string Path { get; set; }

        public IValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }

        public object Source { get; set; }

        internal override string BindingPath => Path;

        internal override IValueConverter BindingConverter => Converter;

        internal override object BindingConverterParameter => ConverterParameter;
    }

    // Binds to a member of the templated parent: the view whose ControlTemplate made the target.
    public class TemplateBinding : BindingBase
    {
        public TemplateBinding()
        {
        }

        public TemplateBinding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
            string stringFormat = null)
        {
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
        }

        public string Path { get; set; }

        public IValueConverter Converter { get; set; }

        public object ConverterParameter { get; set; }

        internal override string BindingPath => Path;

        internal override IValueConverter BindingConverter => Converter;

        internal override object BindingConverterParameter => ConverterParameter;
    }

    // One binding applied to one target property: follows its path, listening to every INotifyPropertyChanged part.
    internal sealed class BindingExpression
    {
        private readonly BindingBase binding;
        private readonly BindableObject target;
        private readonly BindableProperty property;
        private readonly string[] parts;
        private readonly List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>> subscriptions =
            new List<KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>>();
        private readonly object gate = new object();
        private bool applied;
        private int applying;

        public BindingExpression(BindingBase binding, BindableObject target, BindableProperty property)
        {
            this.binding = binding;
            this.target = target;
            this.property = property;
            var path = binding.BindingPath?.Trim();
            // Parts come only from splitting on dots, and FindProperty passes over indexed
            // properties. So a part such as Items[0] never resolves in this stub, and the target
            // gets the property's default value. Xamarin.Forms paths can index into lists and
            // dictionaries.
            parts = string.IsNullOrEmpty(path) || path == Binding.SelfPath
                ? new string[0]
                : path.Split('.').Select(part => part.Trim()).Where(part => part.Length > 0).ToArray();
        }

        public BindingMode Mode => binding.Mode == BindingMode.Default ? property.DefaultBindingMode : binding.Mode;

        public bool IsTemplated => binding is TemplateBinding;

        public bool DependsOnBindingContext => binding is Binding plain && plain.Source == null;

        public bool PushesToSource => Mode == BindingMode.TwoWay || Mode == BindingMode.OneWayToSource;

        public void Apply()
        {
            lock (gate)
            {
                Unsubscribe();
                applied = true;
            }
            var root = FindRoot(out var found);
            if (Mode == BindingMode.OneWayToSource)
            {
                if (found)
                    PushToSource(root, target.GetValue(property));
                return;
            }
            ApplyToTarget(root, found, Mode != BindingMode.OneTime);
        }

        public void Unapply()
        {
            lock (gate)
            {
                applied = false;
                Unsubscribe();
            }
        }

        public void OnTargetChanged(object value)
        {
            if (!PushesToSource || applying > 0)
                return;
            var root = FindRoot(out var found);
            if (found)
                PushToSource(root, value);
        }

        private object FindRoot(out bool found)
        {
            found = true;
            if (binding is Binding plain && plain.Source != null)
                return plain.Source;
            if (binding is TemplateBinding)
            {
                var templatedParent = Element.FindTemplatedParent(target as Element);
                found = templatedParent != null;
                return templatedParent;
            }
            return target.BindingContext;
        }

        private void ApplyToTarget(object root, bool found, bool listen)
        {
            var current = root;
            var resolved = found;
            for (var index = 0; index <= parts.Length && resolved; index++)
            {
                if (listen && current is INotifyPropertyChanged notifying && index < parts.Length)
                    Subscribe(notifying, parts[index]);
                if (index == parts.Length)
                    break;
                if (current == null || !TryGetMember(current, parts[index], out current))
                    resolved = false;
            }
            object value;
            if (!resolved || (root == null && parts.Length > 0))
            {
                value = property.DefaultValue;
            }
            else
            {
                value = current;
                var converter = binding.BindingConverter;
                if (converter != null)
                    value = converter.Convert(value, property.ReturnType, binding.BindingConverterParameter, CultureInfo.CurrentUICulture);
                if (binding.StringFormat != null && value != null)
                    value = string.Format(CultureInfo.CurrentCulture, binding.StringFormat, value);
                if (!TypeConversion.TryConvert(ref value, property.ReturnType, true))
                    return;
            }
            applying++;
            try
            {
                target.SetValueFromBinding(property, value);
            }
            finally
            {
                applying--;
            }
        }

        private void PushToSource(object root, object value)
        {
            if (root == null)
                return;
            object owner = root;
            for (var index = 0; index < parts.Length - 1; index++)
            {
                if (owner == null || !TryGetMember(owner, parts[index], out owner))
                    return;
            }
            if (owner == null || parts.Length == 0)
                return;
            var member = FindProperty(owner.GetType(), parts[parts.Length - 1]);
            if (member == null || !member.CanWrite)
                return;
            var converter = binding.BindingConverter;
            if (converter != null)
                value = converter.ConvertBack(value, member.PropertyType, binding.BindingConverterParameter, CultureInfo.CurrentUICulture);
            if (!TypeConversion.TryConvert(ref value, member.PropertyType, true))
                return;
            applying++;
            try
            {
                member.SetValue(owner, value);
            }
            finally
            {
                applying--;
            }
        }

        private void Subscribe(INotifyPropertyChanged source, string part)
        {
            // This handler holds the source and this expression by strong references, and Apply
            // runs on whichever thread raised PropertyChanged. Xamarin.Forms listens through weak
            // references and moves a change raised off the main thread onto the main thread.
            PropertyChangedEventHandler handler = (sender, e) =>
            {
                if (!string.IsNullOrEmpty(e.PropertyName) && e.PropertyName != part && !e.PropertyName.StartsWith(part + "[", StringComparison.Ordinal))
                    return;
                if (applying > 0)
                    return;
                lock (gate)
                {
                    if (!applied)
                        return;
                }
                Apply();
            };
            lock (gate)
                subscriptions.Add(new KeyValuePair<INotifyPropertyChanged, PropertyChangedEventHandler>(source, handler));
            source.PropertyChanged += handler;
        }

        private void Unsubscribe()
        {
            foreach (var subscription in subscriptions)
                subscription.Key.PropertyChanged -= subscription.Value;
            subscriptions.Clear();
        }

        internal static bool TryGetMember(object owner, string name, out object value)
        {
            value = null;
            var member = FindProperty(owner.GetType(), name);
            if (member == null || !member.CanRead)
                return false;
            value = member.GetValue(owner);
            return true;
        }

        // The most derived public property of that name (a view may hide a base property), else one of an interface.
        internal static PropertyInfo FindProperty(Type type, string name)
        {
            for (var current = type; current != null; current = current.BaseType)
            {
                var member = current.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (member != null && member.GetIndexParameters().Length == 0)
                    return member;
            }
            return type.GetInterfaces().Select(contract => contract.GetProperty(name)).FirstOrDefault(member => member != null);
        }
    }

    // The conversions Xamarin.Forms makes when a value meets a property of another type.
    internal static class TypeConversion
    {
        public static bool TryConvert(ref object value, Type targetType, bool changeType)
        {
            if (targetType == typeof(object))
                return true;
            if (value == null)
                return !targetType.IsValueType || Nullable.GetUnderlyingType(targetType) != null;
            var valueType = value.GetType();
            if (targetType.IsAssignableFrom(valueType))
                return true;
            var underlying = Nullable.GetUnderlyingType(targetType) ?? targetType;
            var cast = FindImplicitOperator(valueType, underlying);
            if (cast != null)
            {
                value = cast.Invoke(null, new[] { value });
                return true;
            }
            if (underlying.IsEnum && value is string name)
            {
                try
                {
                    value = Enum.Parse(underlying, name, true);
                    return true;
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }
            if (IsNumeric(valueType) && (IsNumeric(underlying) || (changeType && underlying == typeof(string))))
                return ChangeType(ref value, underlying);
            if (changeType && (value is IConvertible || underlying == typeof(string)))
            {
                if (underlying == typeof(string))
                {
                    value = value.ToString();
                    return true;
                }
                return ChangeType(ref value, underlying);
            }
            return false;
        }

        private static bool ChangeType(ref object value, Type targetType)
        {
            try
            {
                value = Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception exception) when (exception is FormatException || exception is InvalidCastException || exception is OverflowException)
            {
                return false;
            }
        }

        private static bool IsNumeric(Type type)
        {
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Byte:
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                case TypeCode.Single:
                case TypeCode.Double:
                case TypeCode.Decimal:
                    return !type.IsEnum;
                default:
                    return false;
            }
        }

        private static MethodInfo FindImplicitOperator(Type fromType, Type toType)
        {
            foreach (var owner in new[] { fromType, toType })
            {
                for (var current = owner; current != null; current = current.BaseType)
                {
                    foreach (var method in current.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly))
                    {
                        if (method.Name != "op_Implicit" || !toType.IsAssignableFrom(method.ReturnType))
                            continue;
                        var parameters = method.GetParameters();
                        if (parameters.Length == 1 && parameters[0].ParameterType.IsAssignableFrom(fromType))
                            return method;
                    }
                }
            }
            return null;
        }
    }
}
