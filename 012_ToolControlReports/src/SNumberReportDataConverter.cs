using System;
using System.Globalization;

namespace ToolControlReports
{
    /// <summary>
    /// Shows a foam silhouette number as "S-" and the number, as the foam files name them.
    /// </summary>
    public class SNumberReportDataConverter : IReportDataConverter
    {
        public string ConvertReportData(object data, TimeZoneInfo timeZone)
        {
            return "S-" + Convert.ToString(data, CultureInfo.CurrentCulture);
        }
    }
}
