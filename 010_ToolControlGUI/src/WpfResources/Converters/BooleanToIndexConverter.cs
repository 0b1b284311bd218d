/*
 * Maps a bool to a selector index, true to 1 and false to 0, with bad bindings and null falling
 * back to 0. Converting back treats any nonzero int as true.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ToolControlGUI.WpfResources.Converters
{
    public class BooleanToIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (ConverterUtils.ValueHasBadBinding(value) || (value == null))
            {
                return 0;
            }

            bool isTrue = (bool)value;

            return (isTrue) ? 1 : 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed int for this cast to succeed.
            int index = (int)value;

            return (index != 0);
        }
    }
}
