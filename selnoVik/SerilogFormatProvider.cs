/*
 * Plugs into composite formatting: GetFormat returns this instance for ICustomFormatter and passes
 * every other request to an inner provider, and Format then renders each argument. The static
 * instance wraps the invariant culture.
 */
using System;
using System.Globalization;

namespace selnoVik
{
    public class SerilogFormatProvider : IFormatProvider, ICustomFormatter
    {
        public static IFormatProvider FormatProvider { get { return serilogFormatProvider; } }
        static IFormatProvider serilogFormatProvider = new SerilogFormatProvider(CultureInfo.InvariantCulture);
        readonly IFormatProvider _innerFormatProvider;

        public SerilogFormatProvider(IFormatProvider innerFormatProvider)
        {
            _innerFormatProvider = innerFormatProvider;
        }

        public object GetFormat(Type formatType)
        {
            if (formatType == typeof(ICustomFormatter))
            {
                return this;
            }

            return _innerFormatProvider.GetFormat(formatType);
        }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            // Enums implement IFormattable, so these enum checks must come before the IFormattable
            // branch or the format string would be applied to them instead.
            if (arg is LogCategory category)
            {
                return category.ToString();
            }

            if (arg is LogSequenceType type)
            {
                // Entry gives "<", Exit gives ">", and Default gives an empty string.
                return type == LogSequenceType.Entry ? "<" : type == LogSequenceType.Exit ? ">" : "";
            }

            if (arg is IFormattable formattable)
            {
                // Example: 3.5 with format "F2" under the invariant culture yields "3.50".
                return formattable.ToString(format, _innerFormatProvider);
            }

            return arg == null ? string.Empty : arg.ToString();
        }
    }
}
