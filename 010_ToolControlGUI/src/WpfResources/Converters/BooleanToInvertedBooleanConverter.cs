using System;
using System.Globalization;
using System.Windows.Data;

namespace ToolControlGUI.WpfResources.Converters
{
    /// <summary>
    /// Negates a flag; anything that is not a bool counts as false and gives true.
    /// </summary>
    public class BooleanToInvertedBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool isTrue && isTrue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert(value, targetType, parameter, culture);
        }
    }
}
