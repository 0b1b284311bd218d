using System;

namespace ToolControlReports
{
    /// <summary>
    /// Shows an issue rule as its stored serialized text.
    /// </summary>
    public class IssueRulesRuleReportDataConverter : IReportDataConverter
    {
        public string ConvertReportData(object data, TimeZoneInfo timeZone)
        {
            return data.ToString();
        }
    }
}
