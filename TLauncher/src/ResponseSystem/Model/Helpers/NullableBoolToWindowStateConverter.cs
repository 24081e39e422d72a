/*
 * Maps a window state to a nullable bool: Maximized gives true and Normal gives false. On the way
 * back, only true restores Maximized.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ResponseSystem.Model.Helpers
{
	public class NullableBoolToWindowStateConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var state = (WindowState)value;

			if (state == WindowState.Maximized)
			{
				return true;
			}

			// Minimized gives UnsetValue, so the bound bool keeps its current value.
			return state == WindowState.Normal ? false : DependencyProperty.UnsetValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var useMaximized = (Nullable<bool>)value;

			// Null or false both give Normal.
			return (useMaximized.HasValue == true && useMaximized == true) ? WindowState.Maximized : WindowState.Normal;
		}
	}
}
