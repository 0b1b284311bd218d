/*
 * Vertical counterpart of the horizontal zoom converter. It computes a vertical offset by blending
 * the target rectangle's centre, scaled by paddingBottom, with the centre of the output border's
 * height. The weights depend on where zoomFactor lies between paddingBottom and paddingTop. It
 * returns 0.0 while any input is null or not yet bound.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using ToolControlGUI.WpfResources.Converters;

namespace ToolControlDevice.OverlayControls
{
    public class YOffsetZoomConverter : IMultiValueConverter
    {
        public object Convert(
            object[] values,
            Type targetType,
            object parameter,
            CultureInfo culture)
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
            double paddingBottom = (double)values[3];
            double paddingTop = (double)values[4];
            double zoomFactor = (double)values[5];

            // Integer arithmetic: a height of 50 at Y 20 gives 25 + 20 = 45.
            int targetCenter = targetArea.Height / 2 + targetArea.Y;
            double outputCenter = outputArea.ActualHeight / 2.0;
            // For example, ActualHeight 600, paddingBottom 1 and canvas height 400 give 300 − 200
            // = 100, so newCenter = (45 + 100) × 1 = 145.
            double zCenter = outputArea.ActualHeight / (paddingBottom * 2.0) - parentCanvas.Height / 2.0;
            double newCenter = (targetCenter + zCenter) * paddingBottom;

            double amountToShift;
            double targetWeight;
            double range = paddingTop - paddingBottom;
            // Equal paddings would divide by zero, so the target-based centre gets full weight.
            // With zoom 1 the example gives 145 / 1 − 45 = 100.
            if (range == 0.0)
            {
                amountToShift = 0.0;
                targetWeight = 1.0;
            }
            else
            {
                // The weights sum to 1. A zoomFactor equal to paddingBottom gives full weight to
                // the target-based centre, and one equal to paddingTop gives full weight to the
                // output centre.
                amountToShift = (zoomFactor - paddingBottom) / range;
                targetWeight = (paddingTop - zoomFactor) / range;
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
