/*
 * Passes a bool through as a nullable bool and maps null back to false, so a plain bool target
 * never receives null.
 */
using System;
using System.Windows.Data;

namespace ResponseSystem.Model.Helpers
{
	public class BoolToNullableBoolConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Null yields null, and a value that is neither bool nor null throws on the cast.
			return (Nullable<bool>)value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			Nullable<bool> x = (Nullable<bool>)value;
			if (x.HasValue && x != null)
			{
				return x.Value;
			}
			else
			{
				return false;
			}
		}
	}
}
