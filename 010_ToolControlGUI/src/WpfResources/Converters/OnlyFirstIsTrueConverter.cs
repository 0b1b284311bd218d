using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace ToolControlGUI.WpfResources.Converters
{
    /// <summary>
    /// True when the first value is true and none of the others is; values that are not bools
    /// count as false.
    /// </summary>
    public class OnlyFirstIsTrueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length == 0)
                return false;
            return IsTrue(values[0]) && !values.Skip(1).Any(IsTrue);
        }

        private static bool IsTrue(object value) => value is bool isTrue && isTrue;

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
