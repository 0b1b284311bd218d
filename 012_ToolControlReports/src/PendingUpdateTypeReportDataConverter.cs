using ToolControlSystem.Enums;

namespace ToolControlReports
{
    public class PendingUpdateTypeReportDataConverter : EnumReportDataConverter<PendingUpdateTypes>
    {
    }
}
