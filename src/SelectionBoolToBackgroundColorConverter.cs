/*
 * Turns a bool into a row background color: true gives light gray #f0f0f0, and false gives
 * Transparent.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Local
{
	public class SelectionBoolToBackgroundColorConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// A null or non-bool value also falls through to Transparent.
			if (value != null && value is bool)
			{
				return (bool)value ? Color.FromHex("#f0f0f0") : Color.Transparent;
			}

			return Color.Transparent;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}
	}
}
