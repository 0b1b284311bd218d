using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ToolControlGUI.WpfResources.Converters
{
    /// <summary>
    /// False gives Visible; true gives Collapsed. Null or a broken binding also give Visible.
    /// </summary>
    public class InvertedBooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isTrue && isTrue ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is Visibility visibility && visibility == Visibility.Visible);
        }
    }
}
