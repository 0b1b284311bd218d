/*
 * Passes the value through unchanged on the way to the view. On the way back it turns text into an
 * int, and gives null for text that won't parse, such as "" or "abc".
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace ToolControlGUI.UserDefinedFields
{
    public class NullableIntToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int outval;
            // A value that is not a string becomes null here, and TryParse fails on null, so the
            // result is null too.
            var valueStr = value as string;
            if (Int32.TryParse(valueStr, out outval))
            {
                return outval;
            }
            return null;
        }
    }
}
