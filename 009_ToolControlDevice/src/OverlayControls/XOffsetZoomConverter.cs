/*
 * Multi-value converter for a WPF binding that computes a horizontal offset for zoomed content
 * around a target rectangle. It blends two centres: the target's centre scaled by paddingLeft, and
 * the centre of the output border. The weights depend on where zoomFactor lies between paddingLeft
 * and paddingRight. It returns 0.0 while any input is null or not yet bound.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using ToolControlGUI.WpfResources.Converters;

namespace ToolControlDevice.OverlayControls
{
    public class XOffsetZoomConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or unresolved binding in any slot gives a neutral offset instead of a cast
            // exception during layout.
            for (int i = 0; i < values.Length; i++)
            {
                if (values[i] == null || ConverterUtils.ValueHasBadBinding(values[i]))
                {
                    return 0.0;
                }
            }

            // Bindings must arrive in this order and with these types, or the casts throw
            // InvalidCastException.
            var targetArea = (Rectangle)values[0];
            Border outputArea = (Border)values[1];
            Canvas parentCanvas = (Canvas)values[2];
            double paddingLeft = (double)values[3];
            double paddingRight = (double)values[4];
            double zoomFactor = (double)values[5];

            // Integer arithmetic: a width of 101 at X 10 gives 50 + 10 = 60.
            int targetCenter = targetArea.Width / 2 + targetArea.X;
            double outputCenter = outputArea.ActualWidth / 2.0;
            // For example, ActualWidth 800, paddingLeft 2 and canvas width 600 give 200 − 300 =
            // −100, so newCenter = (60 − 100) × 2 = −80.
            double zCenter = outputArea.ActualWidth / (paddingLeft * 2.0) - parentCanvas.Width / 2.0;
            double newCenter = (targetCenter + zCenter) * paddingLeft;
            double amountToShift;
            double targetWeight;
            double range = paddingRight - paddingLeft;
            // Equal paddings would divide by zero, so the target-based centre is used alone.
            if (range == 0.0)
            {
                amountToShift = 0.0;
                targetWeight = 1.0;
            }
            else
            {
                // The two weights always sum to 1. With paddings 2 and 4 and zoom 3 both are 0.5,
                // giving (0.5 × −80 + 0.5 × 400) / 3 − 60 ≈ −6.67.
                amountToShift = (zoomFactor - paddingLeft) / range;
                targetWeight = (paddingRight - zoomFactor) / range;
            }
            return ((targetWeight * newCenter + amountToShift * outputCenter) / zoomFactor) - targetCenter;
        }

        public object[] ConvertBack(
            object value,
            Type[] targetTypes,
            object parameter,
            CultureInfo culture)
        {
            // Works in one direction only; it converts from the bound values to an offset.
            throw new NotSupportedException();
        }
    }
}
