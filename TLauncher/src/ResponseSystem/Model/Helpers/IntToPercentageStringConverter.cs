/*
 * Formats an integer as its text followed by a fixed suffix. The converter is one-way in practice,
 * because ConvertBack always returns 0.
 */
using System;
using System.Windows.Data;

namespace ResponseSystem.Model.Helpers
{
	public class IntToPercentageStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// For 42 the result is "42" plus the suffix, and a value that is not a boxed int
			// throws on the cast.
			return ((int)value).ToString() + na.nu.dH();
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return 0;
		}
	}
}
