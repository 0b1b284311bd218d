using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ToolControlGUI.WpfResources.Converters
{
    /// <summary>
    /// True gives Visible; false, null or a broken binding give Collapsed.
    /// </summary>
    public class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isTrue && isTrue ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Visibility visibility && visibility == Visibility.Visible;
        }
    }
}
