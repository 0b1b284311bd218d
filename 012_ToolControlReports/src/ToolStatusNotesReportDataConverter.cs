using System;
using ToolControlSystem.Wcf;

namespace ToolControlReports
{
    /// <summary>
    /// Shows the notes held in a tool status's serialized data.
    /// </summary>
    public class ToolStatusNotesReportDataConverter : IReportDataConverter
    {
        public string ConvertReportData(object data, TimeZoneInfo timeZone)
        {
            return WcfToolStatus.DeserializeToolStatusData(data.ToString())?.Notes;
        }
    }
}
