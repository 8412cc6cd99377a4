/*
 * Maps booleans to Visibility for XAML bindings and back again.
 */
using System;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Data;

namespace Nornelin.Common
{
	public sealed class BooleanToVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, string language)
		{
			// Null or non-bool values collapse the element; only true makes it visible.
			return value is bool && (bool)value ? Visibility.Visible : Visibility.Collapsed;
		}

		public object ConvertBack(object value, Type targetType, object parameter, string language)
		{
			// Any value other than Visibility.Visible, including null, converts back to false.
			return value is Visibility && (Visibility)value == Visibility.Visible;
		}
	}
}
