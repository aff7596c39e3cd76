using selnoVik;
using Microsoft.Extensions.Logging;
using Xamarin.Forms;

namespace eaSie.Services
{
    /// <inheritdoc />
    /// <summary>
    /// Convert a given resource name (key) into the corresponding Brush element.
    /// </summary>
    /// <seealso cref="T:Xamarin.Forms.IValueConverter" />
    public class ResourceNameToBrushConverter : IValueConverter
    {
        /// <summary>
        /// Converts the specified object.
        /// </summary>
        /// <param name="value">The object that will be converted. This must be the resource name.(as String)</param>
        /// <param name="targetType">Type of the target (should be a type form Brush (SolidColorBrush or GradientBrush)).</param>
        /// <param name="parameter">The parameter. currently unused.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>The Brush element for the given resource name.</returns>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Looks up the colour with target type Color. A null value yields null, so black is
            // used only for null input; other failed lookups already return the default button
            // colour.
            var converter = new ResourceNameToColorConverter();
            var color = converter.Convert(value, typeof(Color), parameter, culture) as Color?;
            Brush result = Brush.Black;
            if (color != null)
            {
                result = new SolidColorBrush((Color)color);
            }

            return result;
        }

        /// <summary>
        /// Converts back the specified object.
        /// </summary>
        /// <param name="value">The value to be converted back.</param>
        /// <param name="targetType">Type of the target type.</param>
        /// <param name="parameter">The parameter. Currently unused.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>Empty string.</returns>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Not reversible; returns an empty string for any input.
            return string.Empty;
        }
    }

    /// <inheritdoc />
    /// <summary> Converter for a Resource name to a color element.
    /// Example for names are Primer4 of specific resource keys, defined in ResourceKeys class.
    /// This code convert the resource name to <see cref="T:Xamarin.Forms.Color" />
    /// by using the global resource dictionary.
    /// If the converter was not more successful the default color is used instead.
    /// </summary>
    public class ResourceNameToColorConverter : IValueConverter
    {
        /// <inheritdoc />
        /// <summary> Convert a resource name into a color.
        /// </summary>
        /// <param name="value">The resource name.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>Object that inherit from type <see cref="T:Xamarin.Forms.Color" />.</returns>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null gives null rather than the default colour.
            if (value == null)
            {
                return null;
            }

            var resourceName = value?.ToString();
            // Only a Color target is supported; any other target type throws
            // NotSupportedException.
            if (targetType == typeof(Color))
            {
                if (!string.IsNullOrEmpty(resourceName)
                    && Application.Current.Resources.ContainsKey(resourceName))
                {
                    object resource = Application.Current.Resources[resourceName];
                    if (resource is Color)
                    {
                        return (Color)resource;
                    }

                    // The logger is resolved only on a type mismatch, and nothing is logged when
                    // no factory is registered.
                    var loggerFactory = DependencyService.Resolve<ILoggerFactory>();
                    var logger = loggerFactory?.CreateLogger<ResourceNameToColorConverter>();
                    logger?.LogWarning($"mismatch for resource key {resourceName}. It is expected to be of type {typeof(Color)}", "Convert");
                }

                // Reached for empty names, unknown keys and non-Color resources. The default key
                // must exist and hold a Color, or the cast throws.
                return (Color)Application.Current.Resources[ResourceKeys.DefaultButtonBackground];
            }

            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Converts back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>Empty string</returns>
        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return string.Empty;
        }
    }
}
