/*
 * Turns a bound WcfBattery into a frozen top-to-bottom gradient brush that draws the battery as a
 * gauge, with light gray above the charge line and a red-to-green color below it. Bad bindings and
 * null values yield UnsetValue, and a missing battery gives plain white.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using ToolControlGUI.WpfResources.Converters;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.DisplayClasses;

public class WcfBatteryToFillBrushConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        if (ConverterUtils.ValueHasBadBinding(value) || value is null)
        {
            return DependencyProperty.UnsetValue;
        }

        WcfBattery wcfBattery = (WcfBattery)value;
        var brush = new LinearGradientBrush { StartPoint = new Point(0, 0), EndPoint = new Point(0, 1) };

        if (wcfBattery is null || !wcfBattery.BatteryState.IsBatteryPresent())
        {
            // empty white
            brush.GradientStops.Add(new GradientStop(Colors.White, 0));
        }
        else
        {
            // This is the ratio of charge to capacity, so 30 of 120 gives 0.25; a zero capacity
            // yields 0 instead of dividing by zero.
            double fillLevel = wcfBattery.ChargeCapacity == 0 ? 0 : (double)wcfBattery.ChargeLevel / wcfBattery.ChargeCapacity;
            double redLevel;
            double greenLevel;
            if (wcfBattery.BatteryState == BatteryState.PowerFault)
            {
                greenLevel = 0;
                redLevel = 1;
            }
            else
            {
                greenLevel = fillLevel;
                redLevel = 1 - fillLevel;
                // Dividing by the larger share raises the stronger channel to full, so a 0.25 fill
                // gives red 1 and green 0.333 (orange), and 0.5 gives both 1 (yellow).
                double scale = Math.Max(greenLevel, redLevel);
                greenLevel = greenLevel / scale;
                redLevel = redLevel / scale;
            }

            brush.GradientStops.Add(new GradientStop(Colors.LightGray, 0));
            // Two stops at offset 1 - fill make a hard edge, and the last color runs from there to
            // the bottom, so a 0.25 fill colors the lowest quarter.
            brush.GradientStops.Add(new GradientStop(Colors.LightGray, 1 - fillLevel));
            brush.GradientStops.Add(new GradientStop(Color.FromArgb(255, (byte)(redLevel * 255.0), (byte)(greenLevel * 255.0), 0), 1 - fillLevel));
        }

        brush.Freeze();
        return brush;
    }

    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
