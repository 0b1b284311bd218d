using System;
using ToolControlSystem.Wcf;

namespace ToolControlReports
{
    /// <summary>
    /// Shows an automation's serialized action as its log text.
    /// </summary>
    public class AutomationActionReportDataConverter : IReportDataConverter
    {
        public string ConvertReportData(object data, TimeZoneInfo timeZone)
        {
            return WcfAutomation.DeserializeAutomationAction(data.ToString())?.LogInfo();
        }
    }
}
