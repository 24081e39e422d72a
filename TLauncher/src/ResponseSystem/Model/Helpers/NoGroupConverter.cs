/*
 * Converts a group number to an int using the same split as GroupConverter: -1 and 0 give 1, and
 * any other number gives 3.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ResponseSystem.Model.Helpers
{
    public class NoGroupConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed int, or this unboxing cast throws.
            int batch = (int)value;
            if (batch == -1 || batch == 0)
            {
                return 1;
            }
            else
            {
                return 3;
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return targetType;
        }

        #endregion
    }
}
