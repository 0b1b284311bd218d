/*
 * Decides, for each dashboard widget type, whether it may appear on the device and whether it may
 * appear on the admin side. Both switches list the same types: most are allowed in both places,
 * DeviceToolStatus only on the device, CustomReport only on the admin side, and Undefined in
 * neither. Any unlisted value throws NotImplementedException, so a new widget type must be added
 * to both methods.
 */
using System;

namespace ToolControlSystem.Enums
{
    public static class DashboardWidgetTypesExtensions
    {
        public static bool IsDeviceSupported(this DashboardWidgetTypes dwt)
        {
            switch (dwt)
            {
                // Undefined returns false rather than throwing, so an unset widget is simply not
                // offered.
                case DashboardWidgetTypes.Undefined:
                    return false;

                case DashboardWidgetTypes.SystemStatus:
                case DashboardWidgetTypes.DeviceStatusList:
                case DashboardWidgetTypes.WorkLocationStatusList:
                case DashboardWidgetTypes.EmployeeIssuedToolsBarGraph:
                case DashboardWidgetTypes.WorkLocationsIssuedToolsBarGraph:
                case DashboardWidgetTypes.DeviceIssuedToolsBarGraph:
                case DashboardWidgetTypes.RecentEvents:
                case DashboardWidgetTypes.DeviceToolStatus:
                    return true;

                // CustomReport is the one type rejected here but accepted by IsAdminSupported.
                case DashboardWidgetTypes.CustomReport:
                    return false;

                default:
                    throw new NotImplementedException(dwt.ToString());
            }
        }

        public static bool IsAdminSupported(this DashboardWidgetTypes dwt)
        {
            switch (dwt)
            {
                case DashboardWidgetTypes.Undefined:
                    return false;

                case DashboardWidgetTypes.SystemStatus:
                case DashboardWidgetTypes.DeviceStatusList:
                case DashboardWidgetTypes.WorkLocationStatusList:
                case DashboardWidgetTypes.EmployeeIssuedToolsBarGraph:
                case DashboardWidgetTypes.WorkLocationsIssuedToolsBarGraph:
                case DashboardWidgetTypes.DeviceIssuedToolsBarGraph:
                case DashboardWidgetTypes.RecentEvents:
                case DashboardWidgetTypes.CustomReport:
                    return true;

                // DeviceToolStatus mirrors the CustomReport case the other way round: it is
                // device-only.
                case DashboardWidgetTypes.DeviceToolStatus:
                    return false;

                default:
                    throw new NotImplementedException(dwt.ToString());
            }
        }
    }
}
