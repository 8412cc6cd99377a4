/*
 * Inverts a boolean for XAML bindings in both directions; any non-bool input, including null,
 * converts to true.
 */
using System;
using Windows.UI.Xaml.Data;

namespace Nornelin.Common
{
	public sealed class BooleanNegationConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, string language)
		{
			return !(value is bool) || !(bool)value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, string language)
		{
			return !(value is bool) || !(bool)value;
		}
	}
}
