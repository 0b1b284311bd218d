/*
 * Chooses black or white text so that it contrasts with a background brush. A solid brush is
 * scored from its color, and a linear gradient is scored from its most decisive stop; a score
 * under 0.5 gives black text, otherwise white.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace ToolControlGUI.WpfResources.Converters
{
    public class BackgroundColorToForegroundColorConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A broken binding or a null value falls back to black text before any brush type
            // check.
            if (ConverterUtils.ValueHasBadBinding(value) || value == null) return new SolidColorBrush(Colors.Black);
            double perceivedLuminance;
            switch (value)
            {
                case SolidColorBrush brush:
                    perceivedLuminance = GetPerceivedLuminance(brush.Color);
                    break;
                case LinearGradientBrush gradientBrush:
                {
                    var luminance = 0.0;
                    // Starting at the 0.5 threshold means a gradient with no stops, or with only
                    // stops scoring exactly 0.5, gives white text.
                    perceivedLuminance = 0.5;
                    foreach (var gs in gradientBrush.GradientStops.Select(x => x.Color).Distinct().ToList())
                    {
                        var pl = GetPerceivedLuminance(gs);
                        var factor = Math.Abs(0.5 - pl);
                        // Keeps the stop whose score lies farthest from 0.5; on a tie the first
                        // such stop is kept.
                        if (!(factor > luminance)) continue;
                        luminance = factor;
                        perceivedLuminance = pl;
                    }

                    break;
                }
                default:
                    throw new InvalidOperationException("Value must be of type SolidColorBrush or LinearGradientBrush");
            }

            return perceivedLuminance < 0.5 ? new SolidColorBrush(Colors.Black) : new SolidColorBrush(Colors.White);
        }

        static double GetPerceivedLuminance(Color color)
        {
            // The score rises as the color darkens. White (255,255,255) gives 1 - 255/255 = 0, so
            // black text, and pure black gives 1, so white text.
            return 1 - ((0.299 * color.R) + (0.587 * color.G) + (0.114 * color.B)) / 255;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
