// Part of the stand-in for Xamarin.Forms (NuGet package Xamarin.Forms): the type converters that turn XAML attribute
// text into values (found through [TypeConverter] on the type or the property, e.g. by TypeDescriptor).
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace Xamarin.Forms
{
    /// <summary>
    /// Base for the XAML attribute converters here: ConvertFrom trims any string and hands it to
    /// each subclass's ConvertFromText; ParseNumbers and StaticMember are its shared helpers.
    /// </summary>
    public abstract class StringTypeConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
                return ConvertFromText(text.Trim());
            return base.ConvertFrom(context, culture, value);
        }

        protected abstract object ConvertFromText(string text);

        protected static double[] ParseNumbers(string text, Type targetType)
        {
            try
            {
                return text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(part => double.Parse(part, NumberStyles.Number, CultureInfo.InvariantCulture)).ToArray();
            }
            catch (FormatException)
            {
                throw new InvalidOperationException($"Cannot convert \"{text}\" into {targetType}");
            }
        }

        protected static object StaticMember(Type owner, string name)
        {
            var dot = name.LastIndexOf('.');
            if (dot >= 0 && name.Substring(0, dot) == owner.Name)
                name = name.Substring(dot + 1);
            var flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase;
            var field = owner.GetField(name, flags);
            if (field != null && field.FieldType == owner)
                return field.GetValue(null);
            var property = owner.GetProperty(name, flags);
            if (property != null && owner.IsAssignableFrom(property.PropertyType))
                return property.GetValue(null);
            return null;
        }
    }

    public class ColorTypeConverter : StringTypeConverter
    {
        protected override object ConvertFromText(string text)
        {
            // Only "#" hex text and public static Color members are handled in this stub, whereas
            // Xamarin.Forms also accepts the rgb(), rgba(), hsl() and hsla() notations.
            if (text.StartsWith("#", StringComparison.Ordinal))
                return Color.FromHex(text);
            return StaticMember(typeof(Color), text) ?? throw new InvalidOperationException($"Cannot convert \"{text}\" into {typeof(Color)}");
        }
    }

    public class ThicknessTypeConverter : StringTypeConverter
    {
        protected override object ConvertFromText(string text)
        {
            var numbers = ParseNumbers(text, typeof(Thickness));
            switch (numbers.Length)
            {
                case 1:
                    return new Thickness(numbers[0]);
                case 2:
                    return new Thickness(numbers[0], numbers[1]);
                case 4:
                    return new Thickness(numbers[0], numbers[1], numbers[2], numbers[3]);
                default:
                    throw new InvalidOperationException($"Cannot convert \"{text}\" into {typeof(Thickness)}");
            }
        }
    }

    public class LayoutOptionsConverter : StringTypeConverter
    {
        protected override object ConvertFromText(string text)
        {
            return StaticMember(typeof(LayoutOptions), text) ?? throw new InvalidOperationException($"Cannot convert \"{text}\" into {typeof(LayoutOptions)}");
        }
    }

    public class GridLengthTypeConverter : StringTypeConverter
    {
        protected override object ConvertFromText(string text)
        {
            if (string.Equals(text, "auto", StringComparison.OrdinalIgnoreCase))
                return GridLength.Auto;
            if (text == "*")
                return GridLength.Star;
            if (text.EndsWith("*", StringComparison.Ordinal)
                && double.TryParse(text.Substring(0, text.Length - 1), NumberStyles.Number, CultureInfo.InvariantCulture, out var stars))
                return new GridLength(stars, GridUnitType.Star);
            if (double.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var length))
                return new GridLength(length);
            throw new FormatException($"Cannot convert \"{text}\" into {typeof(GridLength)}");
        }
    }

    public class RectangleTypeConverter : StringTypeConverter
    {
        protected override object ConvertFromText(string text)
        {
            var numbers = ParseNumbers(text, typeof(Rectangle));
            if (numbers.Length != 4)
                throw new InvalidOperationException($"Cannot convert \"{text}\" into {typeof(Rectangle)}");
            return new Rectangle(numbers[0], numbers[1], numbers[2], numbers[3]);
        }
    }

    public class KeyboardTypeConverter : StringTypeConverter
    {
        protected override object ConvertFromText(string text)
        {
            return StaticMember(typeof(Keyboard), text) ?? throw new InvalidOperationException($"Cannot convert \"{text}\" into {typeof(Keyboard)}");
        }
    }

    public class ImageSourceConverter : StringTypeConverter
    {
        protected override object ConvertFromText(string text)
        {
            return text.Length == 0 ? null : (ImageSource)text;
        }
    }

    public class WebViewSourceTypeConverter : StringTypeConverter
    {
        protected override object ConvertFromText(string text)
        {
            return new UrlWebViewSource { Url = text };
        }
    }

    // "Small", "Medium", "Default", or a number: a font size in device units.
    public class FontSizeConverter : StringTypeConverter
    {
        /// <summary>
        /// The named-size lookup always uses Label as the element type in this stub, whereas
        /// Xamarin.Forms can take the target element's type from the service provider when
        /// converting.
        /// </summary>
        protected override object ConvertFromText(string text)
        {
            if (double.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var size))
                return size;
            var name = text.StartsWith("NamedSize.", StringComparison.Ordinal) ? text.Substring("NamedSize.".Length) : text;
            if (Enum.TryParse(name, true, out NamedSize namedSize))
                return Device.GetNamedSize(namedSize, typeof(Label), false);
            throw new InvalidOperationException($"Cannot convert \"{text}\" into font size");
        }
    }

    public class TextDecorationConverter : StringTypeConverter
    {
        protected override object ConvertFromText(string text)
        {
            var decorations = TextDecorations.None;
            foreach (var part in text.Split(new[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (string.Equals(part, "line-through", StringComparison.OrdinalIgnoreCase))
                    decorations |= TextDecorations.Strikethrough;
                else if (Enum.TryParse(part, true, out TextDecorations decoration))
                    decorations |= decoration;
                else
                    throw new InvalidOperationException($"Cannot convert \"{text}\" into {typeof(TextDecorations)}");
            }
            return decorations;
        }
    }

    public class ListStringTypeConverter : StringTypeConverter
    {
        protected override object ConvertFromText(string text)
        {
            return text.Split(',').Select(part => part.Trim()).Where(part => part.Length > 0).ToList();
        }
    }
}
