/*
 * Builds a centered, wrapping TextBlock that serves as a question's title. Questions that are not
 * of the info type get a coloured "[HW] " prefix. If stripping the HTML leaves no visible text,
 * the question number is shown instead. Otherwise the HTML is converted to XAML, and the inlines
 * of every paragraph are appended in order. If that conversion fails, a plain-text version made
 * with a regex is used.
 */
using ResponseSystem.Model.Data;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;
using System.Linq;
using System.Windows.Markup;
using System.Text.RegularExpressions;
using System.Windows.Resources;
using System.Net;
using System;

namespace ResponseSystem.Model.Helpers
{
    public class QuestionToTitleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Created on each call, so each returned TextBlock owns its own prefix run.
            Run prexfix = new Run()
            {
                Text = "[HW] ",
                Foreground = Brushes.DarkSlateBlue,
                FontSize = 15
            };

            var textBlock = new TextBlock() { HorizontalAlignment = HorizontalAlignment.Center, FontSize = 15, TextWrapping = TextWrapping.Wrap };

            var q = value as Question;

            // The check runs after the prefix and TextBlock are built; a non-Question value
            // returns UnsetValue.
            if (q == null)
            {
                return DependencyProperty.UnsetValue;
            }

            if (q.Type != QuestionType.info)
            {
                textBlock.Inlines.Add(prexfix);
            }

            var title = Helper.StripHTML(q.Text);

            // Text that is only tags, such as an image, counts as blank here, so the question
            // number stands in as the title.
            if (string.IsNullOrWhiteSpace(title))
            {
                title = q.Number;
                textBlock.Inlines.Add(title);
            }
            else
            {
                try
                {
                    var htmlString = q.Text;
                    var xamlString = HtmlToXamlConverter.ConvertHtmlToXaml(htmlString, false);
                    var section = (Section)XamlReader.Parse(xamlString);

                    // Only Paragraph blocks are used, and each one ends with a LineBreak, so two
                    // paragraphs give four parts: inlines, break, inlines, break.
                    var paragrpahs = section.Blocks.OfType<Paragraph>().ToList();
                    foreach (var p in paragrpahs)
                    {
                        var inlines = p.Inlines.ToList();
                        for (int i = 0; i < inlines.Count; i++)
                        {
                            textBlock.Inlines.Add(inlines[i]);
                        }
                        textBlock.Inlines.Add(new LineBreak());
                    }
                }
                catch
                {
                    title = q.Number;
                    textBlock.Inlines.Add(title);
                    textBlock.Inlines.Add(new LineBreak());
                    // The pattern removes img tags, opening and closing p tags, and embed
                    // elements; HtmlDecode then turns entities back into characters, so "&amp;" is
                    // shown as "&".
                    var pattern = "(<img.*?>)|(</?p>)|(<embed.*>)|(<embed.*?>[\\s\\S].*[\\s\\S]</embed>)|(<embed.*/>)";
                    textBlock.Inlines.Add(WebUtility.HtmlDecode(Regex.Replace(q.Text, pattern, string.Empty)));
                }
            }

            return textBlock;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return DependencyProperty.UnsetValue;
        }
    }
}
