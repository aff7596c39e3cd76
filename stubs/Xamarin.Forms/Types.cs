// Part of the stand-in for Xamarin.Forms (NuGet package Xamarin.Forms): the value types and small classes of the UI
// (colors, thickness, layout options, grid lengths, rectangles, keyboards, image and web view sources, brushes,
// OnPlatform) and the enums.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Xamarin.Forms
{
    [TypeConverter(typeof(ColorTypeConverter))]
    public struct Color : IEquatable<Color>
    {
        private readonly bool isDefault;

        public Color(double r, double g, double b, double a)
        {
            R = Clamp(r);
            G = Clamp(g);
            B = Clamp(b);
            A = Clamp(a);
            isDefault = false;
        }

        private Color(bool isDefault)
        {
            R = G = B = A = -1;
            this.isDefault = isDefault;
        }

        public double R { get; }

        public double G { get; }

        public double B { get; }

        public double A { get; }

        public bool IsDefault => isDefault;

        public static Color Default => new Color(true);

        public static readonly Color Transparent = FromRgba(255, 255, 255, 0);
        public static readonly Color Black = FromRgb(0, 0, 0);
        public static readonly Color White = FromRgb(255, 255, 255);
        public static readonly Color Red = FromRgb(255, 0, 0);

        public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);

        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255d, g / 255d, b / 255d, a / 255d);

        // #RGB, #ARGB, #RRGGBB or #AARRGGBB.
        public static Color FromHex(string hex)
        {
            // A null string gives Default in this stub, whereas Xamarin.Forms reads the string's
            // length first and so throws on null.
            if (hex == null)
                return Default;
            var digits = hex.Trim().TrimStart('#');
            if (digits.Length == 3 || digits.Length == 4)
                digits = string.Concat(digits.Select(digit => new string(digit, 2)));
            if ((digits.Length != 6 && digits.Length != 8) || !uint.TryParse(digits, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
                return Default;
            var alpha = digits.Length == 8 ? (int)(value >> 24) : 255;
            return FromRgba((int)((value >> 16) & 0xFF), (int)((value >> 8) & 0xFF), (int)(value & 0xFF), alpha);
        }

        public string ToHex()
        {
            return "#" + ToByte(A).ToString("X2", CultureInfo.InvariantCulture) + ToByte(R).ToString("X2", CultureInfo.InvariantCulture)
                + ToByte(G).ToString("X2", CultureInfo.InvariantCulture) + ToByte(B).ToString("X2", CultureInfo.InvariantCulture);
        }

        public bool Equals(Color other) => isDefault == other.isDefault && R == other.R && G == other.G && B == other.B && A == other.A;

        public override bool Equals(object obj) => obj is Color other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(isDefault, R, G, B, A);

        public static bool operator ==(Color left, Color right) => left.Equals(right);

        public static bool operator !=(Color left, Color right) => !left.Equals(right);

        /// <summary>
        /// Xamarin.Forms formats a color as "[Color: A=…, R=…, G=…, B=…, Hue=…, Saturation=…,
        /// Luminosity=…]", but this stub gives "Default" or the #AARRGGBB text of ToHex. Text built
        /// from ToString therefore differs between the two.
        /// </summary>
        public override string ToString() => isDefault ? "Default" : ToHex();

        private static double Clamp(double value) => value < 0 ? 0 : value > 1 ? 1 : value;

        private static int ToByte(double value) => (int)Math.Round(value * 255);
    }

    [TypeConverter(typeof(ThicknessTypeConverter))]
    public struct Thickness : IEquatable<Thickness>
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize)
        {
        }

        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize)
        {
        }

        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }

        public double Top { get; set; }

        public double Right { get; set; }

        public double Bottom { get; set; }

        public double HorizontalThickness => Left + Right;

        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);

        public bool Equals(Thickness other) => Left == other.Left && Top == other.Top && Right == other.Right && Bottom == other.Bottom;

        public override bool Equals(object obj) => obj is Thickness other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);

        public static bool operator ==(Thickness left, Thickness right) => left.Equals(right);

        public static bool operator !=(Thickness left, Thickness right) => !left.Equals(right);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", Left, Top, Right, Bottom);
    }

    public enum LayoutAlignment
    {
        Start,
        Center,
        End,
        Fill
    }

    [TypeConverter(typeof(LayoutOptionsConverter))]
    public struct LayoutOptions : IEquatable<LayoutOptions>
    {
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);

        public LayoutOptions(LayoutAlignment alignment, bool expands)
        {
            Alignment = alignment;
            Expands = expands;
        }

        public LayoutAlignment Alignment { get; set; }

        public bool Expands { get; set; }

        public bool Equals(LayoutOptions other) => Alignment == other.Alignment && Expands == other.Expands;

        public override bool Equals(object obj) => obj is LayoutOptions other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Alignment, Expands);

        public static bool operator ==(LayoutOptions left, LayoutOptions right) => left.Equals(right);

        public static bool operator !=(LayoutOptions left, LayoutOptions right) => !left.Equals(right);

        public override string ToString() => Alignment + (Expands ? "AndExpand" : string.Empty);
    }

    public enum GridUnitType
    {
        Absolute,
        Star,
        Auto
    }

    [TypeConverter(typeof(GridLengthTypeConverter))]
    public struct GridLength : IEquatable<GridLength>
    {
        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);

        public GridLength(double value) : this(value, GridUnitType.Absolute)
        {
        }

        public GridLength(double value, GridUnitType type)
        {
            if (value < 0 || double.IsNaN(value))
                throw new ArgumentException("value is less than 0 or is not a number", nameof(value));
            Value = value;
            GridUnitType = type;
        }

        public double Value { get; }

        public GridUnitType GridUnitType { get; }

        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);

        public bool Equals(GridLength other) => Value == other.Value && GridUnitType == other.GridUnitType;

        public override bool Equals(object obj) => obj is GridLength other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Value, GridUnitType);

        public static bool operator ==(GridLength left, GridLength right) => left.Equals(right);

        public static bool operator !=(GridLength left, GridLength right) => !left.Equals(right);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}.{1}", Value, GridUnitType);
    }

    [TypeConverter(typeof(RectangleTypeConverter))]
    public struct Rectangle : IEquatable<Rectangle>
    {
        public Rectangle(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }

        public double Y { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public bool Equals(Rectangle other) => X == other.X && Y == other.Y && Width == other.Width && Height == other.Height;

        public override bool Equals(object obj) => obj is Rectangle other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);

        public static bool operator ==(Rectangle left, Rectangle right) => left.Equals(right);

        public static bool operator !=(Rectangle left, Rectangle right) => !left.Equals(right);

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{X={0} Y={1} Width={2} Height={3}}}", X, Y, Width, Height);
    }

    [Flags]
    public enum KeyboardFlags
    {
        None = 0,
        CapitalizeSentence = 1,
        Spellcheck = 2,
        Suggestions = 4,
        CapitalizeWord = 8,
        CapitalizeCharacter = 16,
        CapitalizeNone = 32,
        All = -1
    }

    [TypeConverter(typeof(KeyboardTypeConverter))]
    public class Keyboard
    {
        public static Keyboard Default { get; } = new Keyboard(nameof(Default));

        public static Keyboard Email { get; } = new Keyboard(nameof(Email));

        public static Keyboard Numeric { get; } = new Keyboard(nameof(Numeric));

        public static Keyboard Text { get; } = new Keyboard(nameof(Text));

        private readonly string name;

        internal Keyboard(string name)
        {
            this.name = name;
        }

        public static Keyboard Create(KeyboardFlags flags) => new CustomKeyboard(flags);

        public override string ToString() => name;
    }

    public sealed class CustomKeyboard : Keyboard
    {
        internal CustomKeyboard(KeyboardFlags flags) : base("Custom")
        {
            Flags = flags;
        }

        public KeyboardFlags Flags { get; }
    }

    [TypeConverter(typeof(ImageSourceConverter))]
    public abstract class ImageSource : Element
    {
        public static ImageSource FromFile(string file) => new FileImageSource { File = file };

        /// <summary>
        /// Every string becomes a FileImageSource in this stub. Xamarin.Forms turns a string that
        /// is an absolute URI with a scheme other than file into a UriImageSource, and makes a file
        /// source only from other strings.
        /// </summary>
        public static implicit operator ImageSource(string source) => FromFile(source);
    }

    public sealed class FileImageSource : ImageSource
    {
        public static readonly BindableProperty FileProperty = BindableProperty.Create(nameof(File), typeof(string), typeof(FileImageSource), null);

        public string File
        {
            get => (string)GetValue(FileProperty);
            set => SetValue(FileProperty, value);
        }

        public static implicit operator FileImageSource(string file) => (FileImageSource)FromFile(file);

        public static implicit operator string(FileImageSource file) => file?.File;

        public override string ToString() => File;
    }

    [TypeConverter(typeof(WebViewSourceTypeConverter))]
    public abstract class WebViewSource : BindableObject
    {
        public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };
    }

    public class UrlWebViewSource : WebViewSource
    {
        public static readonly BindableProperty UrlProperty = BindableProperty.Create(nameof(Url), typeof(string), typeof(UrlWebViewSource), null);

        public string Url
        {
            get => (string)GetValue(UrlProperty);
            set => SetValue(UrlProperty, value);
        }

        public override string ToString() => Url;
    }

    public class HtmlWebViewSource : WebViewSource
    {
        public static readonly BindableProperty HtmlProperty = BindableProperty.Create(nameof(Html), typeof(string), typeof(HtmlWebViewSource), null);

        public static readonly BindableProperty BaseUrlProperty = BindableProperty.Create(nameof(BaseUrl), typeof(string), typeof(HtmlWebViewSource), null);

        public string Html
        {
            get => (string)GetValue(HtmlProperty);
            set => SetValue(HtmlProperty, value);
        }

        public string BaseUrl
        {
            get => (string)GetValue(BaseUrlProperty);
            set => SetValue(BaseUrlProperty, value);
        }
    }

    public abstract class Brush : Element
    {
        public static SolidColorBrush Black => new SolidColorBrush(Color.Black);
    }

    public class SolidColorBrush : Brush
    {
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(SolidColorBrush), Color.Default);

        public SolidColorBrush()
        {
        }

        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }

        public override string ToString() => Color.ToString();
    }

    // A value per platform; it becomes the value for Device.RuntimePlatform where it is used.
    [ContentProperty(nameof(Platforms))]
    public class OnPlatform<T>
    {
        private T iOSValue;
        private bool iOSSet;

        public IList<On> Platforms { get; } = new List<On>();

        public T Default { get; set; }

        /// <summary>
        /// Only iOS has a legacy per-platform setter in this stub. Xamarin.Forms also has obsolete
        /// Android and WinPhone ones that the implicit conversion falls back to.
        /// </summary>
        [Obsolete("Use Platforms")]
        public T iOS
        {
            get => iOSValue;
            set
            {
                iOSValue = value;
                iOSSet = true;
            }
        }

        public static implicit operator T(OnPlatform<T> onPlatform)
        {
            var platform = Device.RuntimePlatform;
            foreach (var on in onPlatform.Platforms)
            {
                if (on.Platform != null && on.Platform.Contains(platform))
                    return ConvertValue(on.Value);
            }
            if (platform == Device.iOS && onPlatform.iOSSet)
                return onPlatform.iOSValue;
            return onPlatform.Default;
        }

        private static T ConvertValue(object value)
        {
            if (value is T typed)
                return typed;
            if (value is string text)
            {
                var converter = TypeDescriptor.GetConverter(typeof(T));
                if (converter.CanConvertFrom(typeof(string)) && typeof(T) != typeof(string))
                    return (T)converter.ConvertFromInvariantString(text);
            }
            return TypeConversion.TryConvert(ref value, typeof(T), true) ? (T)value : default(T);
        }
    }

    public class On
    {
        [TypeConverter(typeof(ListStringTypeConverter))]
        public IList<string> Platform { get; set; }

        public object Value { get; set; }
    }

    public enum NamedSize
    {
        Default,
        Micro,
        Small,
        Medium,
        Large,
        Body,
        Header,
        Title,
        Subtitle,
        Caption
    }

    public enum StackOrientation { Vertical, Horizontal }

    public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }

    public enum ScrollBarVisibility { Default, Always, Never }

    public enum ScrollToPosition { MakeVisible, Start, Center, End }

    public enum ListViewSelectionMode { None, Single }

    public enum SeparatorVisibility { Default, None }

    [Flags]
    public enum AbsoluteLayoutFlags
    {
        None = 0,
        XProportional = 1,
        YProportional = 2,
        WidthProportional = 4,
        HeightProportional = 8,
        PositionProportional = 3,
        SizeProportional = 12,
        All = -1
    }

    public enum Aspect { AspectFit, AspectFill, Fill }

    [Flags]
    public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }

    public enum TextAlignment { Start, Center, End }

    public enum ClearButtonVisibility { Never, WhileEditing }

    public enum ReturnType { Default, Done, Go, Next, Search, Send }

    public enum LineBreakMode { NoWrap, WordWrap, CharacterWrap, HeadTruncation, TailTruncation, MiddleTruncation }

    public enum TextType { Text, Html }

    public enum TextTransform { None, Default, Lowercase, Uppercase }

    [Flags]
    [TypeConverter(typeof(TextDecorationConverter))]
    public enum TextDecorations { None = 0, Underline = 1, Strikethrough = 2 }

    public enum FlowDirection { MatchParent, LeftToRight, RightToLeft }

    public enum FlexDirection { Column, ColumnReverse, Row, RowReverse }

    public enum FlexWrap { NoWrap, Wrap, Reverse }

    public enum FlyoutLayoutBehavior { Default, SplitOnLandscape, Split, Popover, SplitOnPortrait }

    public enum ToolbarItemOrder { Default, Primary, Secondary }

    public enum WebNavigationEvent { Back = 1, Forward = 2, NewPage = 3, Refresh = 4 }

    public enum WebNavigationResult { Success = 1, Cancel = 2, Timeout = 3, Failure = 4 }
}
