/*
 * Converts between the login type enum and a combo box index, so the fixed order of the items in
 * the list decides the mapping.
 */
using System;
using System.Windows.Data;
using ResponseSystem.Model.Data;

namespace ResponseSystem.Model.Helpers
{
    public class LoginComboboxIndexToLoginTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // The unboxing cast throws on null or on a value that is not this enum.
            var type = (LaunchActivityLoginType)value;

            switch (type)
            {
                case LaunchActivityLoginType.ID:
                    return 0;
                case LaunchActivityLoginType.ID_Alias:
                    return 2;
                case LaunchActivityLoginType.SelectedGroup:
                    return 3;
                // Alias and any unlisted enum value both map to index 1.
                default:
                    return 1;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Index 1 and any other integer, such as -1 when nothing is selected, map back to
            // Alias.
            int index = (int)value;

            switch (index)
            {
                case 0:
                    return LaunchActivityLoginType.ID;
                case 2:
                    return LaunchActivityLoginType.ID_Alias;
                case 3:
                    return LaunchActivityLoginType.SelectedGroup;
                default:
                    return LaunchActivityLoginType.Alias;
            }
        }
    }
}
