/*
 * Picks a background brush for a set of condition flags plus a hasReport flag, returning the first
 * match in a fixed priority order. value[0] must be a ConditionViewTypes and value[1] a bool; bad
 * bindings or other types give StdForegroundBrush. Every brush is looked up in the application
 * resources by key on each call.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using ToolControlSystem.Enums;

namespace ToolControlGUI.WpfResources.Converters
{
    public class ConditionViewTypesToBackgroundConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (ConverterUtils.ValueHasBadBinding(value[0]) || ConverterUtils.ValueHasBadBinding(value[1]))
            {
                return (Brush)Application.Current.FindResource("StdForegroundBrush");
            }
            object condition = value[0];
            object hasReport = value[1];
            if (hasReport is bool reportAvailable && condition is ConditionViewTypes conditionView)
            {
                // Pending removal or going down outranks all other flags, so a value that also
                // carries InTransit still gets StdMgdOutBrush.
                if (conditionView.HasFlag(ConditionViewTypes.Shutdown_Pending_Removal) || conditionView.HasFlag(ConditionViewTypes.Response_Pending_Going_Down))
                {
                    return (Brush)Application.Current.FindResource("StdMgdOutBrush");
                }
                // Going up and restart share StdAlertBrush with Loaned_Hard but win over the
                // transit and checkout states checked below.
                if (conditionView.HasFlag(ConditionViewTypes.Response_Pending_Going_Up) || conditionView.HasFlag(ConditionViewTypes.Response_Pending_Restart))
                {
                    return (Brush)Application.Current.FindResource("StdAlertBrush");
                }
                // Order decides mixed values: with both InTransit and Checking_Out set, InTransit
                // wins.
                if (conditionView.HasFlag(ConditionViewTypes.InTransit))
                {
                    return (Brush)Application.Current.FindResource("StdInTransitBrush");
                }
                if (conditionView.HasFlag(ConditionViewTypes.Checking_Out))
                {
                    return (Brush)Application.Current.FindResource("StdWaitingForEmployeeBrush");
                }
                if (conditionView.HasFlag(ConditionViewTypes.Checking_In))
                {
                    return (Brush)Application.Current.FindResource("StdWaitingForCourierBrush");
                }
                // Hard loans show as alerts, while soft loans and both timeout kinds share the
                // warning brush.
                if (conditionView.HasFlag(ConditionViewTypes.Loaned_Hard))
                {
                    return (Brush)Application.Current.FindResource("StdAlertBrush");
                }
                if (conditionView.HasFlag(ConditionViewTypes.Loaned_Soft))
                {
                    return (Brush)Application.Current.FindResource("StdWarningBrush");
                }
                if (conditionView.HasFlag(ConditionViewTypes.Timed_Out_Hard) || conditionView.HasFlag(ConditionViewTypes.Timed_Out_Soft))
                {
                    return (Brush)Application.Current.FindResource("StdWarningBrush");
                }
                if (conditionView.HasFlag(ConditionViewTypes.Issued))
                {
                    return (Brush)Application.Current.FindResource("StdIssuedConsumableBrush");
                }
                if (conditionView.HasFlag(ConditionViewTypes.Requisitionable))
                {
                    return (Brush)Application.Current.FindResource("StdInfoBrush");
                }
                // hasReport matters only when no flag is set: None with a report gives
                // StdOkayBrush, without one the plain foreground.
                if (conditionView.Equals(ConditionViewTypes.None))
                {
                    return reportAvailable ? (Brush)Application.Current.FindResource("StdOkayBrush") : (Brush)Application.Current.FindResource("StdForegroundBrush");
                }
            }
            // Reached by flags that none of the checks above cover, and by inputs of the wrong
            // types.
            return (Brush)Application.Current.FindResource("StdForegroundBrush");
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
