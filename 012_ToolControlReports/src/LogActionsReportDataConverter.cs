using ToolControlSystem.Enums;

namespace ToolControlReports
{
    public class LogActionsReportDataConverter : EnumReportDataConverter<LogActions>
    {
    }
}
