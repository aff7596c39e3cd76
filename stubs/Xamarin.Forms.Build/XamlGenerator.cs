// Stand-in for the XAML build step of the NuGet package Xamarin.Forms (XamlG, XAML loaded at run time without XamlC):
// for each .xaml with x:Class it emits the partial class's InitializeComponent(), which loads the XAML resource through
// Xamarin.Forms.Xaml.Extensions.LoadFromXaml and fills the x:Name fields, and an [assembly: XamlResourceId] that maps
// the embedded resource to the class.
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Diagnostics;
using Microsoft.CodeAnalysis.Text;

namespace Xamarin.Forms.Build
{
    [Generator(LanguageNames.CSharp)]
    public sealed class XamlGenerator : IIncrementalGenerator
    {
        internal const string XamarinFormsNamespaceUri = "http://xamarin.com/schemas/2014/forms";
        internal const string Xaml2006NamespaceUri = "http://schemas.microsoft.com/winfx/2006/xaml";
        internal const string Xaml2009NamespaceUri = "http://schemas.microsoft.com/winfx/2009/xaml";

        private static readonly DiagnosticDescriptor InvalidXaml = new DiagnosticDescriptor(
            "XFB0001", "Invalid XAML", "{0}: {1}", "Xamarin.Forms.Build", DiagnosticSeverity.Error, true);

        private static readonly DiagnosticDescriptor UnknownType = new DiagnosticDescriptor(
            "XFB0002", "Unknown XAML type", "{0}: type {1} of x:Name \"{2}\" not found", "Xamarin.Forms.Build", DiagnosticSeverity.Warning, true);

        private static readonly Dictionary<string, string> XamlPrimitiveTypes = new Dictionary<string, string>
        {
            { "Object", "System.Object" }, { "Boolean", "System.Boolean" }, { "Byte", "System.Byte" },
            { "Int16", "System.Int16" }, { "Int32", "System.Int32" }, { "Int64", "System.Int64" },
            { "Single", "System.Single" }, { "Double", "System.Double" }, { "Decimal", "System.Decimal" },
            { "Char", "System.Char" }, { "String", "System.String" }, { "TimeSpan", "System.TimeSpan" },
            { "Uri", "System.Uri" }, { "DateTime", "System.DateTime" }, { "Array", "System.Array" },
        };

        public void Initialize(IncrementalGeneratorInitializationContext context)
        {
            var xamlFiles = context.AdditionalTextsProvider
                .Where(file => file.Path.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                .Combine(context.AnalyzerConfigOptionsProvider)
                .Select((pair, cancellationToken) => ReadXamlFile(pair.Left, pair.Right, cancellationToken));

            context.RegisterSourceOutput(xamlFiles.Combine(context.CompilationProvider), (productionContext, pair) =>
            {
                Generate(productionContext, pair.Left, pair.Right);
            });
        }

        private sealed class XamlFile
        {
            public string Path;
            public string ResourceId;
            public string RelativePath;
            public string Text;
        }

        private static XamlFile ReadXamlFile(AdditionalText file, AnalyzerConfigOptionsProvider optionsProvider, System.Threading.CancellationToken cancellationToken)
        {
            var options = optionsProvider.GetOptions(file);
            options.TryGetValue("build_metadata.AdditionalFiles.XamlResourceId", out var resourceId);
            options.TryGetValue("build_metadata.AdditionalFiles.XamlRelativePath", out var relativePath);
            if (string.IsNullOrEmpty(relativePath))
                relativePath = System.IO.Path.GetFileName(file.Path);
            return new XamlFile
            {
                Path = file.Path,
                ResourceId = resourceId,
                RelativePath = relativePath.Replace('\\', '/'),
                Text = file.GetText(cancellationToken)?.ToString(),
            };
        }

        private sealed class NamedField
        {
            public string Name;
            public string TypeName;
            public string Modifier;
        }

        private static void Generate(SourceProductionContext context, XamlFile file, Compilation compilation)
        {
            if (file.Text == null)
                return;
            XDocument document;
            try
            {
                document = XDocument.Parse(file.Text, LoadOptions.SetLineInfo);
            }
            catch (XmlException exception)
            {
                context.ReportDiagnostic(Diagnostic.Create(InvalidXaml, FileLocation(file, exception.LineNumber, exception.LinePosition), file.RelativePath, exception.Message));
                return;
            }

            var root = document.Root;
            var classAttribute = XamlAttribute(root, "Class");
            if (classAttribute == null)
                return;

            var fullClassName = classAttribute.Value.Trim();
            var lastDot = fullClassName.LastIndexOf('.');
            var classNamespace = lastDot < 0 ? null : fullClassName.Substring(0, lastDot);
            var className = lastDot < 0 ? fullClassName : fullClassName.Substring(lastDot + 1);

            var fields = new List<NamedField>();
            CollectNames(context, file, compilation, root, fields);

            var code = new StringBuilder();
            code.AppendLine("// <auto-generated>");
            code.AppendLine("//   Generated by the Xamarin.Forms.Build stand-in from " + file.RelativePath);
            code.AppendLine("// </auto-generated>");
            code.AppendLine("#nullable disable");
            code.AppendLine("[assembly: global::Xamarin.Forms.Xaml.XamlResourceId(" + Literal(file.ResourceId) + ", " + Literal(file.RelativePath) + ", typeof(global::" + fullClassName + "))]");
            var indent = "";
            if (classNamespace != null)
            {
                code.AppendLine("namespace " + classNamespace);
                code.AppendLine("{");
                indent = "    ";
            }
            code.AppendLine(indent + "partial class " + className);
            code.AppendLine(indent + "{");
            const string generatedCode = "[global::System.CodeDom.Compiler.GeneratedCode(\"Xamarin.Forms.Build\", \"1.0\")]";
            foreach (var field in fields)
            {
                code.AppendLine(indent + "    " + generatedCode);
                code.AppendLine(indent + "    " + field.Modifier + " " + field.TypeName + " " + Identifier(field.Name) + ";");
                code.AppendLine();
            }
            code.AppendLine(indent + "    " + generatedCode);
            code.AppendLine(indent + "    private void InitializeComponent()");
            code.AppendLine(indent + "    {");
            code.AppendLine(indent + "        global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(" + className + "));");
            foreach (var field in fields)
                code.AppendLine(indent + "        " + Identifier(field.Name) + " = global::Xamarin.Forms.NameScopeExtensions.FindByName<" + field.TypeName + ">(this, " + Literal(field.Name) + ");");
            code.AppendLine(indent + "    }");
            code.AppendLine(indent + "}");
            if (classNamespace != null)
                code.AppendLine("}");

            var hintName = file.RelativePath.Replace('/', '.').Replace('\\', '.') + ".g.cs";
            context.AddSource(hintName, SourceText.From(code.ToString(), Encoding.UTF8));
        }

        private static void CollectNames(SourceProductionContext context, XamlFile file, Compilation compilation, XElement element, List<NamedField> fields)
        {
            if (element.Name.LocalName.Contains(".") || IsXamlNamespace(element.Name.NamespaceName))
            {
                // A property element, x:Arguments and the primitives hold objects, but no names of their own.
                foreach (var child in element.Elements())
                    CollectNames(context, file, compilation, child, fields);
                return;
            }

            var typeSymbol = ResolveType(compilation, element, element.Name, element.Attribute(XName.Get("TypeArguments", Xaml2009NamespaceUri))?.Value);
            var nameAttribute = XamlAttribute(element, "Name");
            if (nameAttribute != null)
            {
                string typeName;
                if (typeSymbol != null)
                    typeName = typeSymbol.ToDisplayString(SymbolDisplayFormat.FullyQualifiedFormat);
                else
                {
                    typeName = "global::" + ClrNameOf(element.Name);
                    var lineInfo = (IXmlLineInfo)element;
                    context.ReportDiagnostic(Diagnostic.Create(UnknownType, FileLocation(file, lineInfo.LineNumber, lineInfo.LinePosition), file.RelativePath, element.Name.LocalName, nameAttribute.Value));
                }
                var modifierAttribute = XamlAttribute(element, "FieldModifier");
                fields.Add(new NamedField { Name = nameAttribute.Value, TypeName = typeName, Modifier = FieldModifier(modifierAttribute?.Value) });
            }

            // A template's content is created later in its own name scope: its names are no fields of the class.
            if (typeSymbol != null && IsTemplate(typeSymbol))
                return;
            foreach (var child in element.Elements())
                CollectNames(context, file, compilation, child, fields);
        }

        private static bool IsXamlNamespace(string namespaceUri)
        {
            return namespaceUri == Xaml2009NamespaceUri || namespaceUri == Xaml2006NamespaceUri;
        }

        // An x: attribute of either XAML namespace, the 2009 one first.
        private static XAttribute XamlAttribute(XElement element, string name)
        {
            return element.Attribute(XName.Get(name, Xaml2009NamespaceUri)) ?? element.Attribute(XName.Get(name, Xaml2006NamespaceUri));
        }

        private static bool IsTemplate(INamedTypeSymbol type)
        {
            for (var current = type; current != null; current = current.BaseType)
            {
                var name = current.ToDisplayString();
                if (name == "Xamarin.Forms.ElementTemplate" || name == "Xamarin.Forms.DataTemplate" || name == "Xamarin.Forms.ControlTemplate")
                    return true;
            }
            return false;
        }

        private static string FieldModifier(string value)
        {
            switch ((value ?? "").Trim().ToLowerInvariant())
            {
                case "public": return "public";
                case "internal":
                case "notpublic":
                case "assembly": return "internal";
                case "protected":
                case "family": return "protected";
                case "protectedinternal":
                case "protected internal":
                case "familyorassembly": return "protected internal";
                case "privateprotected":
                case "private protected":
                case "familyandassembly": return "private protected";
                default: return "private";
            }
        }

        private static string ClrNameOf(XName name)
        {
            var namespaceUri = name.NamespaceName;
            if (namespaceUri == XamarinFormsNamespaceUri)
                return "Xamarin.Forms." + name.LocalName;
            var clrNamespace = ClrNamespaceOf(namespaceUri);
            return clrNamespace == null ? name.LocalName : clrNamespace + "." + name.LocalName;
        }

        private static string ClrNamespaceOf(string namespaceUri)
        {
            if (namespaceUri.StartsWith("clr-namespace:", StringComparison.Ordinal) || namespaceUri.StartsWith("using:", StringComparison.Ordinal))
            {
                var value = namespaceUri.Substring(namespaceUri.IndexOf(':') + 1);
                var semicolon = value.IndexOf(';');
                return (semicolon < 0 ? value : value.Substring(0, semicolon)).Trim();
            }
            return null;
        }

        private static INamedTypeSymbol ResolveType(Compilation compilation, XElement scope, XName name, string typeArguments)
        {
            var arguments = new List<ITypeSymbol>();
            if (!string.IsNullOrWhiteSpace(typeArguments))
            {
                foreach (var argument in typeArguments.Split(','))
                {
                    var argumentName = argument.Trim();
                    var colon = argumentName.IndexOf(':');
                    var prefix = colon < 0 ? "" : argumentName.Substring(0, colon);
                    var localName = colon < 0 ? argumentName : argumentName.Substring(colon + 1);
                    var argumentNamespace = prefix == "" ? scope.GetDefaultNamespace() : scope.GetNamespaceOfPrefix(prefix) ?? XNamespace.None;
                    var argumentType = ResolveType(compilation, scope, argumentNamespace + localName, null);
                    if (argumentType == null)
                        return null;
                    arguments.Add(argumentType);
                }
            }

            var metadataSuffix = arguments.Count > 0 ? "`" + arguments.Count : "";
            var candidates = new List<string>();
            if (IsXamlNamespace(name.NamespaceName))
            {
                if (XamlPrimitiveTypes.TryGetValue(name.LocalName, out var primitive))
                    candidates.Add(primitive);
            }
            else if (name.NamespaceName == XamarinFormsNamespaceUri)
            {
                candidates.Add("Xamarin.Forms." + name.LocalName + metadataSuffix);
                candidates.Add("Xamarin.Forms.Xaml." + name.LocalName + metadataSuffix);
            }
            else
            {
                var clrNamespace = ClrNamespaceOf(name.NamespaceName);
                if (clrNamespace != null)
                    candidates.Add(clrNamespace + "." + name.LocalName + metadataSuffix);
            }

            foreach (var candidate in candidates)
            {
                var type = compilation.GetTypeByMetadataName(candidate);
                if (type == null)
                    continue;
                return arguments.Count > 0 ? type.Construct(arguments.ToArray()) : type;
            }
            return null;
        }

        private static Location FileLocation(XamlFile file, int line, int column)
        {
            var position = new LinePosition(Math.Max(line - 1, 0), Math.Max(column - 1, 0));
            return Location.Create(file.Path, new TextSpan(0, 0), new LinePositionSpan(position, position));
        }

        private static string Identifier(string name)
        {
            return Microsoft.CodeAnalysis.CSharp.SyntaxFacts.GetKeywordKind(name) != Microsoft.CodeAnalysis.CSharp.SyntaxKind.None ? "@" + name : name;
        }

        private static string Literal(string value)
        {
            return Microsoft.CodeAnalysis.CSharp.SymbolDisplay.FormatLiteral(value, true);
        }
    }
}
