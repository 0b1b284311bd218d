using ToolControlSystem.Enums;

namespace ToolControlReports
{
    public class BatteryStateReportDataConverter : EnumReportDataConverter<BatteryState>
    {
    }
}
