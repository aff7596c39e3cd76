/*
 * Identity converter: both directions hand the bound value back unchanged, so a binding can route
 * through it without altering anything.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace eaSie.Views
{
    internal class DebugConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) { return value; }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) { return value; }
    }
}
