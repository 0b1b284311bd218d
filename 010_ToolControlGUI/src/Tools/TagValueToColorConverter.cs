/*
 * Turns a packed integer colour tag into a WPF brush for one tag category, chosen by the converter
 * parameter. Each category reads its own 4-bit slot of the value, and GetColorBrush maps that slot
 * to a fixed brush. Conversion is one-way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools
{
    public class TagValueToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or zero value, or a parameter that does not parse as an integer, falls
            // through to Transparent. The parameter is cast to string, so it must be supplied as
            // text.
            if (value != null && (int)value != default(int) &&
                int.TryParse((string)parameter, NumberStyles.Integer, culture, out var toolColorTagProperty))
            {
                // The sign is dropped, so -801 decodes the same as 801. GetBytes follows machine
                // byte order, and on little-endian hardware bits[0] is the lowest byte.
                var bits = BitConverter.GetBytes(Math.Abs((int)value));
                if (bits.Length < 3)
                    return Brushes.Transparent;

                // Each category owns one nibble. For example, 801 (0x321) gives the bytes 21 03 00
                // 00, so Process reads 1, Operator 2, Balancer 3 and Tracker 0. A parameter that
                // matches no case leaves the switch and returns Transparent.
                switch ((ToolColorTagProperty)toolColorTagProperty)
                {
                    // General and Default ignore the packed bits and always return a fixed colour.
                    case ToolColorTagProperty.General:
                        return GetColorBrush(TagColors.Green);
                    case ToolColorTagProperty.Process:
                        return GetColorBrush((TagColors)(bits[0] & 0xF));
                    case ToolColorTagProperty.Operator:
                        return GetColorBrush((TagColors)((bits[0] & 0xF0) >> 4));
                    case ToolColorTagProperty.Balancer:
                        return GetColorBrush((TagColors)(bits[1] & 0xF));
                    case ToolColorTagProperty.Tracker:
                        return GetColorBrush((TagColors)((bits[1] & 0xF0) >> 4));
                    case ToolColorTagProperty.Planner:
                        return GetColorBrush((TagColors)(bits[2] & 0xF));
                    case ToolColorTagProperty.Preparer:
                        return GetColorBrush((TagColors)((bits[2] & 0xF0) >> 4));
                    // Calibration reads only the low nibble of the top byte; the high nibble of
                    // that byte is never used.
                    case ToolColorTagProperty.Calibration:
                        return GetColorBrush((TagColors)(bits[3] & 0xF));
                    case ToolColorTagProperty.Default:
                        return GetColorBrush(TagColors.Cyan);
                }
            }
            return Brushes.Transparent;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Any unlisted index, zero (no colour) included, renders as Transparent.
        /// </summary>
        public static Brush GetColorBrush(TagColors color)
        {
            // Only the seven TagColors listed here have a visible brush.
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
                case TagColors.Orange:
                    return Brushes.Orange;
                default:
                    return Brushes.Transparent;
            }
        }
    }
}
