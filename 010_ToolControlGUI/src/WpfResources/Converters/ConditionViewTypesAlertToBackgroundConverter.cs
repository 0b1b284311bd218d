/*
 * Narrows condition colouring to alert or plain: it runs ConditionViewTypesToBackgroundConverter
 * with hasReport forced to false and keeps only a StdAlertBrush result.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace ToolControlGUI.WpfResources.Converters
{
    public class ConditionViewTypesAlertToBackgroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var values = new object[2];
            values[0] = value;
            values[1] = false;  // ignore hasReport argument
            object baseResult = new ConditionViewTypesToBackgroundConverter().Convert(values, targetType, parameter, culture);
            // The brushes are compared by reference to the resource lookup; Loaned_Hard yields the
            // alert brush and is kept, while InTransit falls back to the foreground brush.
            if (baseResult == (Brush)Application.Current.FindResource("StdAlertBrush"))
            {
                return baseResult;
            }
            return (Brush)Application.Current.FindResource("StdForegroundBrush");
        }

        public object ConvertBack(object value, Type targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
