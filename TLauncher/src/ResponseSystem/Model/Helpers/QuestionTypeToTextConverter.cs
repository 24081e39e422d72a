/*
 * Maps a question type to its display label. Both single and multiple variants of multiple choice
 * and of hotspot share one label. Types without a table entry show their lower-case enum name.
 * Null or unparseable input returns UnsetValue.
 */
using System;
using System.Windows.Data;
using ResponseSystem.Model.Data;
using System.Windows;
using GalaSoft.MvvmLight.Ioc;

namespace ResponseSystem.Model.Helpers
{
    public class QuestionTypeToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            QuestionType qType = QuestionType.Text;

            // Parsing value.ToString() accepts either the enum itself or its exact name as a
            // string; a numeric string such as "42" also parses even if no member has that value.
            if (value != null && Enum.TryParse(value.ToString(), out qType))
            {
                switch (qType)
                {
                    case QuestionType.MC_Single:
                    case QuestionType.MC_Multiple:
                        return StringTable.QuestionType_MC;
                    case QuestionType.hotspot_Single:
                    case QuestionType.hotspot_Multiple:
                        return StringTable.QuestionType_hotspot;
                    case QuestionType.Text:
                        return StringTable.QuestionType_text;
                    case QuestionType.numeric:
                        return StringTable.QuestionType_numeric;
                    case QuestionType.likert:
                        return StringTable.QuestionType_likert;
                    default:
                        // Falls through for types without a table entry, and for undefined
                        // numbers; for example, 42 becomes "42".
                        return qType.ToString().ToLowerInvariant();
                }
            }

            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Display only; nothing is converted back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
