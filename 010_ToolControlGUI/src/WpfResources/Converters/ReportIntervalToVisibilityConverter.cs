/*
 * Decides whether the control tied to one report-interval radio button is shown, from the selected
 * interval in values[0] and that button's own option in values[1].
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using ToolControlSystem.Enums;

namespace ToolControlGUI.WpfResources.Converters
{
    public class ReportIntervalToVisibilityConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (ConverterUtils.ArrayHasBadBinding(values))
            {
                return DependencyProperty.UnsetValue;
            }
            var interval = (ReportIntervalOptions)values[0];
            // Intervals ordered before ByDate leave visibility unset, so the binding's fallback or
            // default applies.
            if (interval < ReportIntervalOptions.ByDate)
            {
                return DependencyProperty.UnsetValue;
            }
            var boundRadioButton = (ReportIntervalOptions)values[1];
            if (boundRadioButton == ReportIntervalOptions.ByDate)
            {
                // The ByDate control shows only while ByDate itself is chosen.
                return (interval == ReportIntervalOptions.ByDate) ? Visibility.Visible : Visibility.Collapsed;
            }
            if (boundRadioButton == ReportIntervalOptions.ByMonth)
            {
                // The ByMonth control shows for any interval above ByDate, such as ByMonth itself,
                // and hides for ByDate.
                return (interval == ReportIntervalOptions.ByDate) ? Visibility.Collapsed : Visibility.Visible;
            }
            // Buttons bound to any other option get no value.
            return DependencyProperty.UnsetValue;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
