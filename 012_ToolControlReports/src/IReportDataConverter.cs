using System;

namespace ToolControlReports
{
    /// <summary>
    /// Turns one non-null database value of a report column into the text of its cell.
    /// </summary>
    public interface IReportDataConverter
    {
        string ConvertReportData(object data, TimeZoneInfo timeZone);
    }
}
