/*
 * Lets XAML bind an HTML string to a TextBlock through the attached HtmlText property. Each time
 * the value changes, the HTML is converted to XAML and parsed as a Section, and the TextBlock's
 * inlines are replaced with those of the section's first paragraph. If conversion or parsing
 * fails, the TextBlock keeps its previous content.
 */
using GalaSoft.MvvmLight.Ioc;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;

namespace ResponseSystem.Model.Helpers
{
    public static class HtmlTextBoxProperties
    {
        /// <summary>
        /// The default is an empty string, and the change callback does all the rendering work.
        /// </summary>
        public static readonly DependencyProperty HtmlTextProperty = DependencyProperty.RegisterAttached(
            "HtmlText",
            typeof(string),
            typeof(HtmlTextBoxProperties),
            new UIPropertyMetadata(string.Empty, OnHtmlTextChanged));

        public static string GetHtmlText(TextBlock wb)
        {
            return wb.GetValue(HtmlTextProperty) as string;
        }
        public static void SetHtmlText(TextBlock wb, string html)
        {
            wb.SetValue(HtmlTextProperty, html);
        }

        private static void OnHtmlTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var wb = d as TextBlock;
            if (wb == null)
                return;

            // A null value fails this check, so clearing the property leaves the shown text in
            // place.
            if (e.NewValue is string == false)
                return;

            string xaml;
            var html = e.NewValue as string;
            InlineCollection Inlines;

            try
            {
                xaml = HtmlToXamlConverter.ConvertHtmlToXaml(html, false);
                // The cast throws if the root is not a Section, and a missing or non-Paragraph
                // first block gives null, which throws on .Inlines; the catch turns all of these
                // into a silent return.
                Inlines = (((Section)XamlReader.Parse(xaml)).Blocks.FirstBlock as Paragraph).Inlines;
            }
            catch
            {
                return;
            }

            // The inlines are copied to an array first, so the loop does not enumerate the parsed
            // collection while its elements are added to another parent.
            Inline[] parsedInlines = new Inline[Inlines.Count];
            Inlines.CopyTo(parsedInlines, 0);

            wb.Inlines.Clear();
            foreach (Inline i in parsedInlines)
                wb.Inlines.Add(i);
        }
    }
}
