/*
 * Same as the percentage converter, but it adds a fixed prefix before the number. ConvertBack
 * always returns 0.
 */
using System;
using System.Windows.Data;

namespace ResponseSystem.Model.Helpers
{
	public class IntToPercentageTipStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return na.nu.dh() + ((int)value).ToString() + na.nu.dH();
		}


		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return 0;
		}
	}
}
