/*
 * Formats bound chat message values as HTML through TextModifications, except on WPF where values
 * pass through unchanged; converting back returns the value as is.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace eaSie.Views
{
    class ChatMessageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (Device.RuntimePlatform == Device.WPF)
                return value;
            
            // Defaults to true when the binding parameter is missing or not a bool.
            bool useMic = true;
            if (parameter is bool boolParam)
                useMic = boolParam;

            return TextModifications.FormatToHtml(value, useMic, true);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
