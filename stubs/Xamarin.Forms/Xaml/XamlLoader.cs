// Stand-in for the run-time XAML loader of the NuGet package Xamarin.Forms (XAML without XamlC): reads a class's .xaml
// from its assembly's embedded resources and applies it onto the existing instance: elements, attributes with type
// conversion, property elements, content properties, collections, resource dictionaries, attached properties, markup
// extensions, x: directives, x:Name in name scopes, event handlers, deferred templates.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    internal sealed class XamlLoader
    {
        internal const string XamarinFormsNamespaceUri = "http://xamarin.com/schemas/2014/forms";
        internal const string Xaml2006NamespaceUri = "http://schemas.microsoft.com/winfx/2006/xaml";
        internal const string Xaml2009NamespaceUri = "http://schemas.microsoft.com/winfx/2009/xaml";
        internal const string MarkupCompatibilityNamespaceUri = "http://schemas.openxmlformats.org/markup-compatibility/2006";

        private static readonly Dictionary<string, Type> XamlPrimitiveTypes = new Dictionary<string, Type>
        {
            { "Object", typeof(object) }, { "Boolean", typeof(bool) }, { "Byte", typeof(byte) },
            { "Int16", typeof(short) }, { "Int32", typeof(int) }, { "Int64", typeof(long) },
            { "Single", typeof(float) }, { "Double", typeof(double) }, { "Decimal", typeof(decimal) },
            { "Char", typeof(char) }, { "String", typeof(string) }, { "TimeSpan", typeof(TimeSpan) },
            { "Uri", typeof(Uri) }, { "DateTime", typeof(DateTime) }, { "Array", typeof(Array) },
        };

        private readonly string fileName;
        private readonly Assembly assembly;
        private readonly object root;
        private readonly INameScope nameScope;
        private readonly XamlLoader outer;
        private readonly HashSet<string> ignoredNamespaces;

        // The objects under construction, innermost last: resources declared on them are found before they are attached.
        private readonly List<object> ancestors;

        private XamlLoader(string fileName, Assembly assembly, object root, INameScope nameScope, XamlLoader outer, List<object> ancestors, HashSet<string> ignoredNamespaces)
        {
            this.fileName = fileName;
            this.assembly = assembly;
            this.root = root;
            this.nameScope = nameScope;
            this.outer = outer;
            this.ancestors = ancestors;
            this.ignoredNamespaces = ignoredNamespaces;
        }

        public static void Load(object view, Type callingType)
        {
            var resourceAssembly = callingType.Assembly;
            var attribute = resourceAssembly.GetCustomAttributes<XamlResourceIdAttribute>().FirstOrDefault(candidate => candidate.Type == callingType);
            // Only an [assembly: XamlResourceId] naming this type is consulted here. Xamarin.Forms
            // also falls back to scanning the assembly's embedded .xaml resources for one whose
            // x:Class matches the type.
            if (attribute == null)
                throw new XamlParseException($"No XAML resource found for {callingType.FullName}: the build step (stubs/Xamarin.Forms.Build) puts an [assembly: XamlResourceId] for each .xaml with x:Class.", null);

            XDocument document;
            using (var stream = resourceAssembly.GetManifestResourceStream(attribute.ResourceId))
            {
                if (stream == null)
                    throw new XamlParseException($"The embedded resource {attribute.ResourceId} ({attribute.Path}) of {callingType.FullName} is missing.", null);
                try
                {
                    document = XDocument.Load(stream, LoadOptions.SetLineInfo);
                }
                catch (XmlException exception)
                {
                    throw new XamlParseException($"{attribute.Path}: {exception.Message}", null, exception);
                }
            }

            // One name scope per object, also when a base class's XAML was applied to it before.
            INameScope nameScope = new NameScope();
            if (view is BindableObject bindable)
            {
                nameScope = NameScope.GetNameScope(bindable) ?? nameScope;
                NameScope.SetNameScope(bindable, nameScope);
            }
            var loader = new XamlLoader(attribute.Path, resourceAssembly, view, nameScope, null, new List<object>(), IgnoredNamespaces(document.Root));
            loader.Fill(document.Root, view);
        }

        private static HashSet<string> IgnoredNamespaces(XElement rootElement)
        {
            var ignored = new HashSet<string> { MarkupCompatibilityNamespaceUri, "http://xamarin.com/schemas/2014/forms/design" };
            var ignorable = rootElement.Attribute(XName.Get("Ignorable", MarkupCompatibilityNamespaceUri));
            if (ignorable != null)
            {
                foreach (var prefix in ignorable.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    var namespaceUri = rootElement.GetNamespaceOfPrefix(prefix);
                    if (namespaceUri != null)
                        ignored.Add(namespaceUri.NamespaceName);
                }
            }
            return ignored;
        }

        private XamlParseException Error(XObject node, string message, Exception innerException = null)
        {
            var what = node is XElement element ? $"<{element.Name.LocalName}>" : node is XAttribute attribute ? $"<{attribute.Parent?.Name.LocalName}> {attribute.Name.LocalName}=\"{attribute.Value}\"" : "";
            return new XamlParseException($"{fileName}: {what}: {message}", node as IXmlLineInfo, innerException);
        }

        // An exception thrown while applying a node, reported at the node (for a reflected call, the exception it threw).
        private XamlParseException Wrap(XObject node, Exception exception)
        {
            var innerException = exception is TargetInvocationException invocation && invocation.InnerException != null ? invocation.InnerException : exception;
            return Error(node, innerException.Message, innerException);
        }

        private static bool IsXamlNamespace(string namespaceUri)
        {
            return namespaceUri == Xaml2009NamespaceUri || namespaceUri == Xaml2006NamespaceUri;
        }

        private static string XamlDirective(XElement element, string name)
        {
            return (element.Attribute(XName.Get(name, Xaml2009NamespaceUri)) ?? element.Attribute(XName.Get(name, Xaml2006NamespaceUri)))?.Value;
        }

        // ---- Objects ----

        private object CreateObject(XElement element)
        {
            try
            {
                var type = ResolveType(element.Name, XamlDirective(element, "TypeArguments"), element);

                // A value written as element text: <x:Double>50</x:Double>, <KeyboardFlags>Suggestions</KeyboardFlags>.
                if (!element.HasElements && !element.Attributes().Any(attribute => !attribute.IsNamespaceDeclaration && !IsXamlNamespace(attribute.Name.NamespaceName)) && !string.IsNullOrWhiteSpace(element.Value) && ContentPropertyName(type) == null)
                    return ConvertFromString(element.Value.Trim(), type, null, element);
                if (XamlPrimitiveTypes.ContainsValue(type) && type != typeof(object) && type != typeof(Array))
                    return type == typeof(string) ? element.Value : Activator.CreateInstance(type);

                object instance;
                var consumedAttributes = new HashSet<string>();
                var factoryMethod = XamlDirective(element, "FactoryMethod");
                var argumentsElement = element.Elements().FirstOrDefault(child => IsXamlNamespace(child.Name.NamespaceName) && child.Name.LocalName == "Arguments");
                var arguments = argumentsElement == null ? new object[0] : argumentsElement.Elements().Select(CreateObject).ToArray();
                var isTemplate = IsTemplateType(type);
                if (isTemplate)
                    instance = CreateTemplate(element, type);
                else if (factoryMethod != null)
                    instance = InvokeFactoryMethod(type, factoryMethod, arguments);
                else if (arguments.Length > 0)
                    instance = InvokeConstructor(type, arguments);
                else if (type.IsValueType || type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, Type.EmptyTypes, null) != null)
                    instance = Activator.CreateInstance(type, true);
                else
                    instance = InvokeConstructorFromAttributes(type, element, consumedAttributes);

                // A template's content element is loaded each time the template is realised.
                Fill(element, instance, !isTemplate, consumedAttributes);
                return instance;
            }
            catch (Exception exception) when (!(exception is XamlParseException))
            {
                throw Wrap(element, exception);
            }
        }

        private static object InvokeFactoryMethod(Type type, string name, object[] arguments)
        {
            foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Static).Where(method => method.Name == name))
            {
                if (TryConvertArguments(method.GetParameters(), arguments, out var converted))
                    return method.Invoke(null, converted);
            }
            throw new MissingMethodException($"No static method {type.Name}.{name} takes ({string.Join(", ", arguments.Select(argument => argument?.GetType().Name ?? "null"))})");
        }

        private static object InvokeConstructor(Type type, object[] arguments)
        {
            foreach (var constructor in type.GetConstructors())
            {
                if (TryConvertArguments(constructor.GetParameters(), arguments, out var converted))
                    return constructor.Invoke(converted);
            }
            throw new MissingMethodException($"No constructor of {type.Name} takes ({string.Join(", ", arguments.Select(argument => argument?.GetType().Name ?? "null"))})");
        }

        // A type without a default constructor, such as Style(Type targetType): its parameters are the element's attributes of the same name.
        private object InvokeConstructorFromAttributes(Type type, XElement element, HashSet<string> consumedAttributes)
        {
            foreach (var constructor in type.GetConstructors().OrderByDescending(candidate => candidate.GetParameters().Length))
            {
                var parameters = constructor.GetParameters();
                var attributes = parameters.Select(parameter => element.Attributes().FirstOrDefault(attribute => attribute.Name.Namespace == XNamespace.None && string.Equals(attribute.Name.LocalName, parameter.Name, StringComparison.OrdinalIgnoreCase))).ToList();
                if (attributes.Any(attribute => attribute == null))
                    continue;
                var values = attributes.Select((attribute, index) => ConvertValue(MarkupExpression.IsMarkup(attribute.Value) ? ProvideMarkupValue(MarkupExpression.Parse(attribute.Value), element, null) : attribute.Value, parameters[index].ParameterType, null, element)).ToArray();
                foreach (var attribute in attributes)
                    consumedAttributes.Add(attribute.Name.LocalName);
                return constructor.Invoke(values);
            }
            throw new MissingMethodException($"{type.Name} has no default constructor, and no constructor takes the element's attributes");
        }

        private static bool TryConvertArguments(ParameterInfo[] parameters, object[] arguments, out object[] converted)
        {
            converted = new object[parameters.Length];
            if (parameters.Length != arguments.Length)
                return false;
            for (var index = 0; index < parameters.Length; index++)
            {
                if (!TryConvert(arguments[index], parameters[index].ParameterType, out converted[index]))
                    return false;
            }
            return true;
        }

        // Sets the attributes and the children of an element onto its object.
        private void Fill(XElement element, object instance, bool applyContent = true, HashSet<string> consumedAttributes = null)
        {
            ancestors.Add(instance);
            try
            {
                var name = XamlDirective(element, "Name");
                if (name != null)
                    RegisterName(name, instance, element);

                // Resources first, so that the element's own attributes and children find them.
                var children = element.Elements().Where(child => !IsIgnored(child.Name.NamespaceName)).ToList();
                foreach (var child in children.Where(child => child.Name.LocalName.EndsWith(".Resources", StringComparison.Ordinal)))
                    ApplyPropertyElement(child, instance);

                var attributes = element.Attributes().Where(attribute => !attribute.IsNamespaceDeclaration && !IsXamlNamespace(attribute.Name.NamespaceName) && !IsIgnored(attribute.Name.NamespaceName)
                    && (consumedAttributes == null || !consumedAttributes.Contains(attribute.Name.LocalName))).ToList();
                foreach (var attribute in attributes)
                    ApplyAttribute(attribute, instance);

                var content = new List<XElement>();
                foreach (var child in children)
                {
                    if (IsXamlNamespace(child.Name.NamespaceName) && child.Name.LocalName == "Arguments")
                        continue;
                    if (child.Name.LocalName.EndsWith(".Resources", StringComparison.Ordinal))
                        continue;
                    if (child.Name.LocalName.Contains("."))
                        ApplyPropertyElement(child, instance);
                    else
                        content.Add(child);
                }
                if (!applyContent)
                    return;
                if (content.Count > 0)
                    ApplyContent(element, instance, content);
                else if (!element.HasElements && !string.IsNullOrWhiteSpace(element.Value) && ContentPropertyName(instance.GetType()) is string contentProperty)
                    SetProperty(instance, instance.GetType(), contentProperty, element.Value.Trim(), element);
            }
            finally
            {
                ancestors.RemoveAt(ancestors.Count - 1);
            }
        }

        private bool IsIgnored(string namespaceUri)
        {
            return ignoredNamespaces.Contains(namespaceUri);
        }

        private void RegisterName(string name, object instance, XElement element)
        {
            try
            {
                nameScope.RegisterName(name, instance);
            }
            catch (Exception exception)
            {
                throw Error(element, $"x:Name \"{name}\" cannot be registered: {exception.Message}", exception);
            }
            if (instance is Element namedElement && namedElement.StyleId == null)
                namedElement.StyleId = name;
        }

        private void ApplyAttribute(XAttribute attribute, object instance)
        {
            try
            {
                var localName = attribute.Name.LocalName;
                var ownerType = instance.GetType();
                var propertyName = localName;
                var dot = localName.LastIndexOf('.');
                if (dot > 0)
                {
                    var ownerNamespace = attribute.Name.Namespace == XNamespace.None ? attribute.Parent.GetDefaultNamespace() : attribute.Name.Namespace;
                    ownerType = ResolveType(ownerNamespace + localName.Substring(0, dot), null, attribute.Parent);
                    propertyName = localName.Substring(dot + 1);
                }
                else
                {
                    var eventInfo = FindEvent(instance.GetType(), propertyName);
                    if (eventInfo != null)
                    {
                        ConnectEvent(instance, eventInfo, attribute.Value.Trim());
                        return;
                    }
                }

                object value = attribute.Value;
                if (MarkupExpression.IsMarkup(attribute.Value))
                    value = ProvideMarkupValue(MarkupExpression.Parse(attribute.Value), attribute.Parent, instance);
                else if (attribute.Value.StartsWith("{}", StringComparison.Ordinal))
                    value = attribute.Value.Substring(2);
                SetProperty(instance, ownerType, propertyName, value, attribute.Parent);
            }
            catch (Exception exception) when (!(exception is XamlParseException))
            {
                throw Wrap(attribute, exception);
            }
        }

        // The most derived public event of that name (an event hidden with 'new' is not ambiguous here).
        private static EventInfo FindEvent(Type instanceType, string name)
        {
            for (var type = instanceType; type != null; type = type.BaseType)
            {
                var eventInfo = type.GetEvent(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (eventInfo != null)
                    return eventInfo;
            }
            return null;
        }

        private void ConnectEvent(object instance, EventInfo eventInfo, string handlerName)
        {
            var invoke = eventInfo.EventHandlerType.GetMethod("Invoke");
            var parameterTypes = invoke.GetParameters().Select(parameter => parameter.ParameterType).ToArray();
            for (var type = root.GetType(); type != null; type = type.BaseType)
            {
                foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly).Where(method => method.Name == handlerName))
                {
                    var parameters = method.GetParameters();
                    if (parameters.Length != parameterTypes.Length)
                        continue;
                    if (parameters.Select((parameter, index) => parameter.ParameterType.IsAssignableFrom(parameterTypes[index])).All(matches => matches))
                    {
                        eventInfo.AddEventHandler(instance, Delegate.CreateDelegate(eventInfo.EventHandlerType, root, method));
                        return;
                    }
                }
            }
            throw new MissingMethodException($"No method {handlerName} on {root.GetType().FullName} fits the event {eventInfo.Name} ({eventInfo.EventHandlerType.Name})");
        }

        // <Owner.Property> child elements: the value, or the items of a collection.
        private void ApplyPropertyElement(XElement element, object instance)
        {
            try
            {
                var localName = element.Name.LocalName;
                var dot = localName.LastIndexOf('.');
                var ownerType = ResolveType(element.Name.Namespace + localName.Substring(0, dot), null, element);
                if (ownerType.IsInstanceOfType(instance))
                    ownerType = instance.GetType();
                var propertyName = localName.Substring(dot + 1);
                var children = element.Elements().Where(child => !IsIgnored(child.Name.NamespaceName)).ToList();
                if (children.Count == 0)
                {
                    if (!string.IsNullOrWhiteSpace(element.Value))
                        SetProperty(instance, ownerType, propertyName, element.Value.Trim(), element);
                    return;
                }
                SetOrAddChildren(instance, ownerType, propertyName, children, element);
            }
            catch (Exception exception) when (!(exception is XamlParseException))
            {
                throw Wrap(element, exception);
            }
        }

        // Children that are no property elements: the content property, or the items of the object itself.
        private void ApplyContent(XElement element, object instance, List<XElement> children)
        {
            var contentProperty = ContentPropertyName(instance.GetType());
            if (contentProperty != null)
            {
                SetOrAddChildren(instance, instance.GetType(), contentProperty, children, element);
                return;
            }
            if (IsCollection(instance.GetType()))
            {
                foreach (var child in children)
                    AddToCollection(instance, CreateObject(child), child);
                return;
            }
            throw Error(children[0], $"{instance.GetType().Name} has no content property and holds no items");
        }

        private void SetOrAddChildren(object instance, Type ownerType, string propertyName, List<XElement> children, XElement element)
        {
            var property = FindProperty(instance, ownerType, propertyName, out var bindableProperty);
            var propertyType = bindableProperty?.ReturnType ?? property?.PropertyType;
            if (propertyType == null)
                throw Error(element, $"No property or bindable property {propertyName} on {ownerType.Name}");

            if (IsCollection(propertyType))
            {
                var values = children.Select(child => new KeyValuePair<XElement, object>(child, CreateObject(child))).ToList();
                if (values.Count == 1 && propertyType.IsInstanceOfType(values[0].Value))
                {
                    SetProperty(instance, ownerType, propertyName, values[0].Value, element);
                    return;
                }
                var collection = bindableProperty != null && instance is BindableObject bindable ? bindable.GetValue(bindableProperty) : property?.GetValue(instance);
                if (collection == null)
                {
                    collection = Activator.CreateInstance(propertyType);
                    SetProperty(instance, ownerType, propertyName, collection, element);
                }
                foreach (var value in values)
                    AddToCollection(collection, value.Value, value.Key);
                return;
            }

            if (children.Count > 1)
                throw Error(children[1], $"{propertyName} of {ownerType.Name} takes one value");
            SetProperty(instance, ownerType, propertyName, CreateObject(children[0]), children[0]);
        }

        private static bool IsCollection(Type type)
        {
            return type != typeof(string) && typeof(IEnumerable).IsAssignableFrom(type) && FindAddMethods(type).Any();
        }

        private static IEnumerable<MethodInfo> FindAddMethods(Type type)
        {
            var types = new[] { type }.Concat(type.GetInterfaces());
            return types.SelectMany(candidate => candidate.GetMethods(BindingFlags.Public | BindingFlags.Instance)).Where(method => method.Name == "Add" && method.GetParameters().Length == 1);
        }

        private void AddToCollection(object collection, object value, XElement element)
        {
            if (collection is ResourceDictionary dictionary)
            {
                // A keyless value that is not a ResourceDictionary is refused below, so a Style
                // without x:Key fails here. Xamarin.Forms instead adds such a Style to the
                // dictionary as an implicit style, keyed by its target type's full name.
                var key = XamlDirective(element, "Key");
                if (key != null)
                    dictionary.Add(key, value);
                else if (value is ResourceDictionary merged)
                    dictionary.MergedDictionaries.Add(merged);
                else
                    throw Error(element, "A resource needs an x:Key");
                return;
            }
            if (collection is IDictionary plainDictionary)
            {
                var key = XamlDirective(element, "Key") ?? throw Error(element, "An item of a dictionary needs an x:Key");
                plainDictionary.Add(key, value);
                return;
            }
            foreach (var add in FindAddMethods(collection.GetType()))
            {
                if (TryConvert(value, add.GetParameters()[0].ParameterType, out var converted))
                {
                    add.Invoke(collection, new[] { converted });
                    return;
                }
            }
            throw Error(element, $"A {value?.GetType().Name ?? "null"} cannot be added to {collection.GetType().Name}");
        }

        private static string ContentPropertyName(Type type)
        {
            return type.GetCustomAttribute<ContentPropertyAttribute>(true)?.Name;
        }

        // ---- Templates: content loaded again each time the template is realised, in its own name scope ----

        private static bool IsTemplateType(Type type)
        {
            return FindTemplateConstructor(type) != null;
        }

        private static ConstructorInfo FindTemplateConstructor(Type type)
        {
            return typeof(ElementTemplate).IsAssignableFrom(type) ? type.GetConstructor(new[] { typeof(Func<object>) }) : null;
        }

        private object CreateTemplate(XElement element, Type type)
        {
            var contentElements = element.Elements().Where(child => !child.Name.LocalName.Contains(".") && !IsIgnored(child.Name.NamespaceName)).ToList();
            if (contentElements.Count > 1)
                throw Error(contentElements[1], $"A {type.Name} holds one element");
            var contentElement = contentElements.FirstOrDefault();
            var capturedAncestors = ancestors.ToList();
            Func<object> loadTemplate = () =>
            {
                if (contentElement == null)
                    return null;
                var templateScope = new NameScope();
                var templateLoader = new XamlLoader(fileName, assembly, root, templateScope, this, capturedAncestors.ToList(), ignoredNamespaces);
                var content = templateLoader.CreateObject(contentElement);
                if (content is BindableObject bindable)
                    NameScope.SetNameScope(bindable, templateScope);
                return content;
            };
            return FindTemplateConstructor(type).Invoke(new object[] { loadTemplate });
        }

        // ---- Properties ----

        private static PropertyInfo FindProperty(object instance, Type ownerType, string name, out BindableProperty bindableProperty)
        {
            bindableProperty = null;
            for (var type = ownerType; type != null && bindableProperty == null; type = type.BaseType)
            {
                var field = type.GetField(name + "Property", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (field != null && typeof(BindableProperty).IsAssignableFrom(field.FieldType))
                    bindableProperty = (BindableProperty)field.GetValue(null);
            }
            return ownerType.IsInstanceOfType(instance) ? FindClrProperty(instance.GetType(), name) : null;
        }

        // The most derived public property of that name (a property hidden with 'new' is not ambiguous here).
        private static PropertyInfo FindClrProperty(Type instanceType, string name)
        {
            for (var type = instanceType; type != null; type = type.BaseType)
            {
                var property = type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null)
                    return property;
            }
            return null;
        }

        // The member whose [TypeConverter] converts text for a property: the CLR property, or the static getter of an attached one.
        private static MemberInfo ConverterSource(Type ownerType, string name, PropertyInfo property)
        {
            if (property != null)
                return property;
            return ownerType.GetMethod("Get" + name, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
        }

        private void SetProperty(object instance, Type ownerType, string name, object value, XElement element)
        {
            var property = FindProperty(instance, ownerType, name, out var bindableProperty);
            var bindable = instance as BindableObject;
            if (bindableProperty != null && bindable != null)
            {
                if (value is BindingBase binding)
                {
                    bindable.SetBinding(bindableProperty, binding);
                    return;
                }
                bindable.SetValue(bindableProperty, ConvertValue(value, bindableProperty.ReturnType, ConverterSource(ownerType, name, property), element));
                return;
            }
            if (property == null)
                throw new MissingMemberException($"No property, bindable property, or event found for '{name}' on {ownerType.Name}");
            var setter = property.GetSetMethod(true);
            if (setter == null)
                throw new MissingMemberException($"The property '{name}' of {ownerType.Name} cannot be set");
            if (value is string text && property.PropertyType == typeof(object) && instance.GetType().Name == "On" && ancestors.Count > 1)
            {
                // <On Value="..."> inside an OnPlatform<T>: the value is a T.
                var parent = ancestors[ancestors.Count - 2].GetType();
                if (parent.IsGenericType && parent.Name == "OnPlatform`1")
                    value = ConvertFromString(text, parent.GetGenericArguments()[0], null, element);
            }
            setter.Invoke(instance, new[] { ConvertValue(value, property.PropertyType, property, element) });
        }

        // ---- Values and conversions ----

        private object ConvertValue(object value, Type targetType, MemberInfo converterSource, XElement element)
        {
            if (value is string text && !targetType.IsInstanceOfType(value))
                return ConvertFromString(text, targetType, converterSource, element);
            if (TryConvert(value, targetType, out var converted))
                return converted;
            throw new InvalidCastException($"A {value.GetType().Name} cannot be converted to {targetType.Name}");
        }

        private object ConvertFromString(string text, Type targetType, MemberInfo converterSource, XElement element)
        {
            var converter = FindTypeConverter(converterSource) ?? FindTypeConverter(targetType);
            if (converter != null)
            {
                var convert = converter.GetType().GetMethod("ConvertFromInvariantString", new[] { typeof(string) });
                var result = convert.Invoke(converter, new object[] { text });
                if (TryConvert(result, targetType, out var converted))
                    return converted;
                return result;
            }
            if (targetType == typeof(string) || targetType == typeof(object))
                return text;
            var underlying = Nullable.GetUnderlyingType(targetType);
            if (underlying != null)
                return string.IsNullOrEmpty(text) ? null : ConvertFromString(text, underlying, null, element);
            if (targetType.IsEnum)
            {
                if (targetType.IsDefined(typeof(FlagsAttribute), false))
                {
                    long flags = 0;
                    foreach (var part in text.Split(new[] { ',', '|' }, StringSplitOptions.RemoveEmptyEntries))
                        flags |= Convert.ToInt64(Enum.Parse(targetType, part.Trim(), true), CultureInfo.InvariantCulture);
                    return Enum.ToObject(targetType, flags);
                }
                return Enum.Parse(targetType, text.Trim(), true);
            }
            if (targetType == typeof(bool))
                return bool.Parse(text.Trim());
            if (targetType == typeof(TimeSpan))
                return TimeSpan.Parse(text.Trim(), CultureInfo.InvariantCulture);
            if (targetType == typeof(Uri))
                return new Uri(text.Trim(), UriKind.RelativeOrAbsolute);
            if (targetType == typeof(Type))
                return ResolveTypeName(text.Trim(), element);
            if (targetType.IsPrimitive || targetType == typeof(decimal))
                return Convert.ChangeType(text.Trim(), targetType, CultureInfo.InvariantCulture);
            if (TryConvert(text, targetType, out var implicitValue))
                return implicitValue;
            throw new InvalidCastException($"\"{text}\" cannot be converted to {targetType.Name}");
        }

        private static object FindTypeConverter(MemberInfo member)
        {
            if (member == null)
                return null;
            foreach (var attribute in member.GetCustomAttributes(true))
            {
                var attributeType = attribute.GetType();
                if (attributeType.Name != "TypeConverterAttribute")
                    continue;
                var converterTypeName = attributeType.GetProperty("ConverterTypeName")?.GetValue(attribute) as string;
                var converterType = converterTypeName == null ? null : Type.GetType(converterTypeName, false) ?? FindLoadedType(converterTypeName);
                if (converterType != null && converterType.GetMethod("ConvertFromInvariantString", new[] { typeof(string) }) != null)
                    return Activator.CreateInstance(converterType);
            }
            return null;
        }

        private static Type FindLoadedType(string typeName)
        {
            var comma = typeName.IndexOf(',');
            var fullName = comma < 0 ? typeName : typeName.Substring(0, comma).Trim();
            return AppDomain.CurrentDomain.GetAssemblies().Select(candidate => candidate.GetType(fullName, false)).FirstOrDefault(type => type != null);
        }

        // As Xamarin.Forms converts a value for a property: assignable, numeric, implicit or explicit operators, ToString.
        internal static bool TryConvert(object value, Type targetType, out object converted)
        {
            converted = value;
            if (value == null)
                return !targetType.IsValueType || Nullable.GetUnderlyingType(targetType) != null;
            if (targetType.IsInstanceOfType(value))
                return true;
            var target = Nullable.GetUnderlyingType(targetType) ?? targetType;
            var valueType = value.GetType();
            foreach (var method in valueType.GetMethods(BindingFlags.Public | BindingFlags.Static).Concat(target.GetMethods(BindingFlags.Public | BindingFlags.Static)))
            {
                if ((method.Name == "op_Implicit" || method.Name == "op_Explicit") && target.IsAssignableFrom(method.ReturnType) && method.GetParameters()[0].ParameterType.IsAssignableFrom(valueType))
                {
                    converted = method.Invoke(null, new[] { value });
                    return true;
                }
            }
            if (target.IsEnum && value is IConvertible)
            {
                converted = Enum.ToObject(target, value);
                return true;
            }
            if ((target.IsPrimitive || target == typeof(decimal)) && value is IConvertible)
            {
                try
                {
                    converted = Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                    return true;
                }
                catch (Exception exception) when (exception is FormatException || exception is InvalidCastException || exception is OverflowException)
                {
                    return false;
                }
            }
            if (target == typeof(string))
            {
                converted = value.ToString();
                return true;
            }
            return false;
        }

        // ---- Markup extensions ----

        private object ProvideMarkupValue(MarkupExpression expression, XElement scope, object target)
        {
            var colon = expression.Name.IndexOf(':');
            var prefix = colon < 0 ? "" : expression.Name.Substring(0, colon);
            var localName = colon < 0 ? expression.Name : expression.Name.Substring(colon + 1);
            var namespaceUri = colon < 0 ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(prefix) ?? throw new XmlException($"The prefix \"{prefix}\" of {{{expression.Name}}} is not declared");
            var positional = expression.Positional.Select(argument => argument is MarkupExpression nested ? ProvideMarkupValue(nested, scope, target) : argument).ToList();
            var named = expression.Named.Select(argument => new KeyValuePair<string, object>(argument.Key, argument.Value is MarkupExpression nested ? ProvideMarkupValue(nested, scope, target) : argument.Value is string text ? text.Trim() : argument.Value)).ToList();
            string Argument(string name) => (named.FirstOrDefault(argument => argument.Key == name).Value ?? positional.FirstOrDefault()) as string;

            if (IsXamlNamespace(namespaceUri.NamespaceName))
            {
                switch (localName)
                {
                    case "Static":
                    case "StaticExtension":
                        return ProvideStatic(Argument("Member"), scope);
                    case "Reference":
                    case "ReferenceExtension":
                        return FindReference(Argument("Name"));
                    case "Null":
                    case "NullExtension":
                        return null;
                    case "Type":
                    case "TypeExtension":
                        return ResolveTypeName(Argument("TypeName"), scope);
                }
                throw new TypeLoadException($"Unknown markup extension {{{expression.Name}}}");
            }

            if (namespaceUri.NamespaceName == XamarinFormsNamespaceUri)
            {
                switch (localName)
                {
                    case "StaticResource":
                    case "StaticResourceExtension":
                        return FindStaticResource(Argument("Key"), target);
                }
            }

            Type type;
            try
            {
                type = ResolveType(namespaceUri + localName + "Extension", null, scope);
            }
            catch (TypeLoadException)
            {
                type = ResolveType(namespaceUri + localName, null, scope);
            }
            var instance = Activator.CreateInstance(type);
            if (positional.Count > 0)
            {
                var positionalProperty = instance is BindingBase ? "Path" : ContentPropertyName(type) ?? throw new ArgumentException($"{{{expression.Name}}} takes no positional argument");
                SetMarkupProperty(instance, positionalProperty, positional[0], scope);
            }
            foreach (var argument in named)
                SetMarkupProperty(instance, argument.Key, argument.Value, scope);
            // {Binding} without a path binds to the binding context itself, as its path "." says.
            if (instance is Binding binding && binding.Path == null)
                binding.Path = ".";
            return instance;
        }

        private void SetMarkupProperty(object instance, string name, object value, XElement scope)
        {
            var property = FindClrProperty(instance.GetType(), name)
                ?? throw new MissingMemberException($"{instance.GetType().Name} has no property {name}");
            property.SetValue(instance, ConvertValue(value, property.PropertyType, property, scope));
        }

        private object ProvideStatic(string member, XElement scope)
        {
            var dot = member?.LastIndexOf('.') ?? -1;
            if (dot <= 0)
                throw new ArgumentException($"x:Static needs Type.Member, not \"{member}\"");
            var type = ResolveTypeName(member.Substring(0, dot), scope);
            var name = member.Substring(dot + 1);
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
            var property = type.GetProperty(name, flags);
            if (property != null)
                return property.GetValue(null);
            var field = type.GetField(name, flags);
            if (field != null)
                return field.IsLiteral ? field.GetRawConstantValue() : field.GetValue(null);
            throw new MissingMemberException($"No static member {name} on {type.FullName}");
        }

        private object FindReference(string name)
        {
            for (var loader = this; loader != null; loader = loader.outer)
            {
                var found = loader.nameScope.FindByName(name);
                if (found != null)
                    return found;
            }
            throw new KeyNotFoundException($"x:Reference \"{name}\" names nothing");
        }

        private object FindStaticResource(string key, object target)
        {
            // The objects under construction, the innermost first: they are not attached to their parents yet.
            for (var index = ancestors.Count - 1; index >= 0; index--)
            {
                if (TryGetResource(ancestors[index], key, out var value))
                    return value;
            }
            // Then the parents of the outermost one, and the application's resources.
            var outermost = ancestors.Count > 0 ? ancestors[0] : target;
            var start = (outermost as Element)?.Parent ?? Application.Current;
            if (start != null && start.TryGetResource(key, out var treeValue))
                return treeValue;
            throw new KeyNotFoundException($"StaticResource not found for key {key}");
        }

        private static bool TryGetResource(object owner, string key, out object value)
        {
            value = null;
            var dictionary = owner as ResourceDictionary;
            if (dictionary == null)
            {
                var resources = FindClrProperty(owner.GetType(), "Resources");
                if (resources == null || !typeof(ResourceDictionary).IsAssignableFrom(resources.PropertyType))
                    return false;
                dictionary = (ResourceDictionary)resources.GetValue(owner);
            }
            return dictionary != null && dictionary.TryGetValue(key, out value);
        }

        // ---- Types ----

        private Type ResolveTypeName(string typeName, XElement scope)
        {
            var colon = typeName.IndexOf(':');
            var typeNamespace = colon < 0 ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(typeName.Substring(0, colon));
            if (typeNamespace == null)
                throw new XmlException($"The prefix of \"{typeName}\" is not declared");
            return ResolveType(typeNamespace + typeName.Substring(colon + 1), null, scope);
        }

        private Type ResolveType(XName name, string typeArguments, XElement scope)
        {
            var arguments = string.IsNullOrWhiteSpace(typeArguments)
                ? new Type[0]
                : typeArguments.Split(',').Select(argument => ResolveTypeName(argument.Trim(), scope)).ToArray();
            var suffix = arguments.Length > 0 ? "`" + arguments.Length : "";
            var namespaceUri = name.NamespaceName;
            var localName = name.LocalName;
            Type type = null;
            if (IsXamlNamespace(namespaceUri))
                XamlPrimitiveTypes.TryGetValue(localName, out type);
            else if (namespaceUri == XamarinFormsNamespaceUri)
            {
                var formsAssembly = typeof(BindableObject).Assembly;
                type = formsAssembly.GetType("Xamarin.Forms." + localName + suffix, false) ?? formsAssembly.GetType("Xamarin.Forms.Xaml." + localName + suffix, false);
            }
            else if (namespaceUri.StartsWith("clr-namespace:", StringComparison.Ordinal) || namespaceUri.StartsWith("using:", StringComparison.Ordinal))
            {
                var parts = namespaceUri.Substring(namespaceUri.IndexOf(':') + 1).Split(';');
                var fullName = parts[0].Trim() + "." + localName + suffix;
                var assemblyPart = parts.Skip(1).Select(part => part.Trim()).FirstOrDefault(part => part.StartsWith("assembly=", StringComparison.Ordinal));
                if (assemblyPart != null)
                {
                    try
                    {
                        type = Assembly.Load(new AssemblyName(assemblyPart.Substring("assembly=".Length))).GetType(fullName, false);
                    }
                    catch (IOException)
                    {
                    }
                }
                // Without assembly=, Xamarin.Forms looks only in the assembly that holds the XAML.
                // This stub then also searches every assembly loaded in the AppDomain, so a type
                // that Xamarin.Forms would not find can resolve here.
                type = type ?? assembly.GetType(fullName, false) ?? AppDomain.CurrentDomain.GetAssemblies().Select(candidate => candidate.GetType(fullName, false)).FirstOrDefault(candidate => candidate != null);
            }
            // A custom xmlns URI that an assembly maps to CLR namespaces with [XmlnsDefinition] is
            // not looked up in this stub, as Xamarin.Forms does, so such a namespace ends in this
            // exception.
            if (type == null)
                throw new TypeLoadException($"Type {localName} not found in xmlns {namespaceUri}");
            return arguments.Length > 0 ? type.MakeGenericType(arguments) : type;
        }
    }
}
