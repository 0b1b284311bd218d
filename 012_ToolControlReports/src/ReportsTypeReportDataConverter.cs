using ToolControlSystem.Enums;

namespace ToolControlReports
{
    public class ReportsTypeReportDataConverter : EnumReportDataConverter<ReportTypes>
    {
    }
}
