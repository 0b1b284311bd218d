/*
 * Shows an element only when the bound integer is positive; null, zero and negative values
 * collapse it so it takes no layout space. Conversion back is not supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ToolControlGUI.Tools
{
    public class TagValueToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && (int)value > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
