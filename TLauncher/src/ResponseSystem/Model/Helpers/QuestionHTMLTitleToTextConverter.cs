/*
 * Renders an HTML question title as a TextBlock that holds the inlines of the first paragraph of
 * the converted XAML, for one-way bindings.
 */
using System;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Controls;
using System.Windows;
using System.Linq;

namespace ResponseSystem.Model.Helpers
{
    public class QuestionHTMLTitleToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var tb = new TextBlock();
            var question = value as string;
            if (question != null)
            {
                try
                {
                    var htmlString = question;
                    var xamlString = HtmlToXamlConverter.ConvertHtmlToXaml(htmlString, false);
                    // ToList takes a snapshot of the inlines before they are moved into the new
                    // TextBlock; if the first block is not a Paragraph, the null result throws
                    // here and is caught below.
                    var inlines = (((Section)XamlReader.Parse(xamlString)).Blocks.FirstBlock as Paragraph).Inlines.ToList();
                    for (int i = 0; i < inlines.Count; i++)
                    {
                        tb.Inlines.Add(inlines[i]);
                    }
                    return tb;
                }
                catch { }
            }
            // Non-string input and any parse failure both return UnsetValue, so the binding falls
            // back to its default.
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// One-way only; writes back nothing.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
