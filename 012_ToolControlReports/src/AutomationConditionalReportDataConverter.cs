using System;
using ToolControlSystem.Wcf;

namespace ToolControlReports
{
    /// <summary>
    /// Shows an automation's serialized condition as its log text.
    /// </summary>
    public class AutomationConditionalReportDataConverter : IReportDataConverter
    {
        public string ConvertReportData(object data, TimeZoneInfo timeZone)
        {
            return WcfAutomation.DeserializeAutomationConditional(data.ToString())?.LogInfo();
        }
    }
}
