/*
 * Builds a wrapping TextBlock that lists the options of a multiple-choice or Likert question.
 * OptionText is split into parts, and each part gets a label from Helper.OPTS by its index. The
 * part's HTML is converted to XAML and its paragraph inlines are appended. If conversion or
 * parsing fails, the option falls back to HTML-stripped text. Any other question type or a
 * non-Question value gives UnsetValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows;
using System.Windows.Controls;
using ResponseSystem.Model.Data;
using System.Windows.Markup;
using System.Windows.Documents;

namespace ResponseSystem.Model.Helpers
{
	public class QuestionToOptionsConverter: IValueConverter
	{

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			var textBlock = new TextBlock()
			{
				FontSize = 14,
				LineHeight = 20,
				TextWrapping = TextWrapping.Wrap
			};
			Question q = value as Question;
			if (q != null)
			{
				if (q.Type == QuestionType.MC_Multiple || q.Type == QuestionType.MC_Single || q.Type == QuestionType.likert)
				{
					// StringSplitOptions.None keeps empty parts, so an empty option between two
					// separators still gets its own label.
					string[] optParts = q.OptionText.Split(new string[] { na.nu.Bs() }, StringSplitOptions.None);
					for (int i = 0; i < optParts.Count(); i++)
					{
						// The label is added before the try, so it stays even when the option text
						// falls back. For three parts, labels OPTS[0], OPTS[1] and OPTS[2] are
						// used.
						var opt = Helper.OPTS[i] + na.nu.di();
						textBlock.Inlines.Add(opt);
						try
						{
							string rawXaml = HtmlToXamlConverter.ConvertHtmlToXaml(optParts[i], false);
							// A parsed root that is not a Section throws on the cast and ends up
							// in the fallback path.
							List<Paragraph> paragraphs = ((Section)XamlReader.Parse(rawXaml)).Blocks.OfType<Paragraph>().ToList();

							foreach (var p in paragraphs)
							{
								var inlines = p.Inlines.ToList();
								for (int j = 0; j < inlines.Count; j++)
								{
									textBlock.Inlines.Add(inlines[j]);
								}
								// Each paragraph ends with a LineBreak, so a multi-paragraph
								// option spans several lines.
								textBlock.Inlines.Add(new LineBreak());
							}
						}
						catch
						{
							// The fallback adds a newline so the next label still starts on its
							// own line.
							string alt = Helper.StripHTML(optParts[i]) + Environment.NewLine;
							textBlock.Inlines.Add(alt);
						}
					}
					return textBlock;
				}
			}

            return DependencyProperty.UnsetValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return DependencyProperty.UnsetValue;
		}
	}
}
