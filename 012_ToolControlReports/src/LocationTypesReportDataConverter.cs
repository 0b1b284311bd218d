using ToolControlSystem.Enums;

namespace ToolControlReports
{
    public class LocationTypesReportDataConverter : EnumReportDataConverter<LocationTypes>
    {
    }
}
