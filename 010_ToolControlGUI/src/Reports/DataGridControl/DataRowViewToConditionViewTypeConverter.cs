/*
 * Converts a report grid row into its condition type by reading the ConditionView column text
 * behind a DataRowView and passing it to ReportPostProcessing.ExtractConditionTypeFromSortString.
 * Converting back is refused.
 */
using System;
using System.Data;
using System.Globalization;
using System.Windows.Data;
using ToolControlReports;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;

namespace ToolControlGUI.Reports.DataGridControl
{
	public class DataRowViewToConditionViewTypeConverter : IValueConverter 
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			string sortOrd = (value as DataRowView)?.Row[ReportHeadersEnum.ConditionView.ToString()] as string;
			return ReportPostProcessing.ExtractConditionTypeFromSortString(sortOrd);
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
