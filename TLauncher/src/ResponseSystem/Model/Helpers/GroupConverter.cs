/*
 * Converts a group number to a bool: -1 and 0 give false, and any other number gives true, e.g. 3
 * gives true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace ResponseSystem.Model.Helpers
{
    public class GroupConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed int; anything else, including null, makes this cast throw.
            int batch = (int)value;
            if (batch == -1 || batch == 0 )
            {
                return false;
            }
            else
            {
                return true;
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return targetType;
        }

        #endregion
    }
}
