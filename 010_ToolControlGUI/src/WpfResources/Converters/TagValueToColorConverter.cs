/*
 * Picks a tag marker color from a packed integer tag value. The converter parameter selects a
 * position from 1 to 9. Positions 1 and 9 are always green and cyan, while positions 2 to 8 read
 * successive 4-bit fields of the value, each cast to TagColors and mapped to a shared brush.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using ToolControlSystem.Enums;

namespace ToolControlGUI.WpfResources.Converters
{
    public class TagValueToColorConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (ConverterUtils.ValueHasBadBinding(value) || value == null) return Brushes.Transparent;
            // value must be a boxed int. A zero value, or a parameter that does not parse as an
            // integer, gives no color.
            if ((int) value == 0 || !int.TryParse((string) parameter, NumberStyles.Integer, culture, out int colorNumber)) return Brushes.Transparent;
            // The sign is dropped, so -33 and 33 give the same colors, and int.MinValue makes
            // Math.Abs throw. BitConverter follows the machine byte order, so on little-endian
            // hardware intBits[0] is the lowest byte.
            var intBits = BitConverter.GetBytes(Math.Abs((int) value));
            if (intBits.Length <  3) return Brushes.Transparent;
            switch (colorNumber)
            {
                case 1:
                    return GetColorBrush(TagColors.Green);
                case 2:
                    // For example, 33 is 0x21, so position 2 takes the low nibble 1 and position 3
                    // takes the high nibble 2.
                    return GetColorBrush((TagColors) (intBits[0] & 0x0F));
                case 3:
                    return GetColorBrush((TagColors) ((intBits[0] & 0xF0) >> 4));
                case 4:
                    return GetColorBrush((TagColors) (intBits[1] & 0x0F));
                case 5:
                    return GetColorBrush((TagColors) ((intBits[1] & 0xF0) >> 4));
                case 6:
                    return GetColorBrush((TagColors) (intBits[2] & 0x0F));
                case 7:
                    return GetColorBrush((TagColors) ((intBits[2] & 0xF0) >> 4));
                case 8:
                    return GetColorBrush((TagColors) (intBits[3] & 0x0F));
                case 9:
                    return GetColorBrush(TagColors.Cyan);
            }
            // Any other parameter, such as 0 or 10, gives no color.
            return Brushes.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion

        #region Implementation

        private static Brush GetColorBrush(TagColors color)
        {
            switch (color)
            {
                case TagColors.Red:
                    return Brushes.Red;
                case TagColors.Yellow:
                    return Brushes.Yellow;
                case TagColors.Green:
                    return Brushes.Green;
                case TagColors.Cyan:
                    return Brushes.Cyan;
                case TagColors.Blue:
                    return Brushes.Blue;
                case TagColors.Magenta:
                    return Brushes.Magenta;
                default:
                    // Field values that match none of the six named colors show as transparent.
                    return Brushes.Transparent;
            }
        }

        #endregion
    }
}
