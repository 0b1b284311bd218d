/*
 * Turns a colour string into a frozen brush through WPF's BrushConverter, and a brush back into a
 * colour string.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;


namespace ToolControlGUI.WpfResources.Converters
{
    public class HexStringToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (ConverterUtils.ValueHasBadBinding(value) || (value == null))
            {
                return DependencyProperty.UnsetValue;
            }

            string hexValue = (string)value;
            try
            {
                var bc = new BrushConverter();

                Brush brush = (Brush)bc.ConvertFrom(hexValue);
                // Freezing makes the brush read-only, so it can be shared across threads.
                brush.Freeze();

                return brush;
            }
            catch (Exception)
            {
                // Any string BrushConverter cannot parse shows as red instead of failing the
                // binding.
                return new SolidColorBrush(Colors.Red);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A solid brush prints as #AARRGGBB; Substring(3) drops the # and the alpha pair, so
            // #FF336699 becomes #336699.
            string colorString = string.Format("#{0}", ((Brush)value).ToString().Substring(3));
            return colorString;
        }

    }
}
