using ToolControlSystem.Enums;

namespace ToolControlReports
{
    public class IssueBehaviorReportDataConverter : EnumReportDataConverter<IssueBehavior>
    {
    }
}
