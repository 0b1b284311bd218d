/*
 * Builds one status line naming the current employee and the current location from two bound
 * values, with localized labels around them.
 */
using System;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.WpfResources.Converters
{
    public class EmployeeAndLocationToStringConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (ConverterUtils.ArrayHasBadBinding(values))
            {
                // UnsetValue lets the binding use its fallback rather than show a partial line.
                return DependencyProperty.UnsetValue;
            }
            var emp = values[0] as WcfEmployee;
            var loc = values[1] as WcfLocation;
            var sb = new StringBuilder();
            sb.Append(GUIStrings.CurrentEmployee);
            sb.Append(@" = ");
            // The employee is written through its own ToString; a null employee appends nothing,
            // as does a null location or location name below.
            sb.Append(emp);
            sb.Append(@"       ");
            sb.Append(GUIStrings.CurrentLocation);
            sb.Append(@" = ");
            sb.Append(loc?.Name);
            return sb.ToString();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
