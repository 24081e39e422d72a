/*
 * Turns a bound Question or Batch into a single Question, using the same logic in both binding
 * directions.
 */
using ResponseSystem.Model.Data;
using System;
using System.Windows;
using System.Windows.Data;

namespace ResponseSystem.Model.Helpers
{
	public class BatchOrQuestionToQuestionConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return getQuestion(value);
		}

		/// <summary>
		/// A Question passes through, and a Batch with at least one question yields its first.
		/// Null, a null or empty list, or any other type yields UnsetValue.
		/// </summary>
		private static object getQuestion(object obj)
		{
			if (obj != null)
			{
				if (obj is Question)
				{
					return obj;
				}
				if (obj is Batch && (obj as Batch).Questions != null && (obj as Batch).Questions.Count > 0)
				{
					return (obj as Batch).Questions[0];
				}
			}
			return DependencyProperty.UnsetValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return getQuestion(value);
		}
	}
}
