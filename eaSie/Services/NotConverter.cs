/*
 * Binding converter that inverts a boolean: null becomes false, any other value is cast to bool
 * and negated, and converting back throws NotImplementedException.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace eaSie.Services
{
	public class NotConverter : IValueConverter
	{
		#region IValueConverter implementation

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (value == null)
				return false;

			return !((bool)value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
