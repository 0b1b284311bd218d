/*
 * Maps each report type to the permission that guards it and to whether it is kept out of the
 * normal report list. Both methods name every handled value explicitly and throw
 * NotImplementedException for anything else, so a new ReportTypes member must be added to both
 * switches. The nine types kept out of the list are exactly the nine that require the Diagnostics
 * permission. The other seventeen each need a View permission.
 */
using System;


namespace ToolControlSystem.Enums
{
    public static class ReportTypesExtensions
    {
        public static Permissions GetRequiredPermission(this ReportTypes reportType)
        {
            switch (reportType)
			{
				case ReportTypes.AccessSummary:
				case ReportTypes.DeviceAccess:
				{
					return Permissions.EmployeeInfoView;
				}

                case ReportTypes.Employees:
				{
					// Employees needs ContactInfoView, not the EmployeeInfoView used by
					// AccessSummary and DeviceAccess.
					return Permissions.ContactInfoView;
				}

				case ReportTypes.EventHistory:
				{
					return Permissions.LocationEventView;
				}

				// Eleven report types share ToolInfoView, including DeviceMaintenance and Pocket.
				case ReportTypes.ToolsIssued:
                case ReportTypes.ToolInventory:
                case ReportTypes.MasterToolInventory:
				case ReportTypes.ToolStatus:
				case ReportTypes.ToolUsage:
				case ReportTypes.DeviceMaintenance:
				case ReportTypes.ToolMaintenance:
				case ReportTypes.ToolQuantityMonitorReOrder:
				case ReportTypes.ToolQuantityMonitorRestock:
                case ReportTypes.ToolsInProcess:
				case ReportTypes.Pocket:
				{
					return Permissions.ToolInfoView;
				}

                case ReportTypes.Device:
				case ReportTypes.Battery:
				{
					return Permissions.LocationInfoView;
				}

				case ReportTypes.PendingUpdate:
				case ReportTypes.NotificationDiagnostics:
				case ReportTypes.ReportsDiagnostics:
				case ReportTypes.DefaultToolsDiagnostics:
				case ReportTypes.AutomationsDiagnostics:
				case ReportTypes.IssueRulesDiagnostics:
				case ReportTypes.GroupMembershipDiagnostics:
				case ReportTypes.CategoriesDiagnostics:
				case ReportTypes.LocationsDiagnostics:
				{
					return Permissions.Diagnostics;
				}

				default:
				{
					// Any unlisted value, such as a newly added member or a cast integer, throws
					// with the value's name, or its number if undefined, as the message.
					throw new NotImplementedException(reportType.ToString());
				}

            }
        }

        /// <summary>
        /// Returns true only for the nine types that need the Diagnostics permission; all other
        /// listed types return false.
        /// </summary>
        public static bool ExcludeFromReportList(this ReportTypes reportType)
        {
            switch (reportType)
			{
				case ReportTypes.PendingUpdate:
				case ReportTypes.NotificationDiagnostics:
				case ReportTypes.ReportsDiagnostics:
				case ReportTypes.DefaultToolsDiagnostics:
				case ReportTypes.AutomationsDiagnostics:
				case ReportTypes.IssueRulesDiagnostics:
				case ReportTypes.GroupMembershipDiagnostics:
				case ReportTypes.CategoriesDiagnostics:
				case ReportTypes.LocationsDiagnostics:
				{
                    return true;
				}

                case ReportTypes.ToolsIssued:
                case ReportTypes.ToolInventory:
                case ReportTypes.MasterToolInventory:
				case ReportTypes.ToolStatus:
                case ReportTypes.ToolUsage:
				case ReportTypes.AccessSummary:
				case ReportTypes.DeviceMaintenance:
				case ReportTypes.ToolMaintenance:
				case ReportTypes.EventHistory:
				case ReportTypes.DeviceAccess:
				case ReportTypes.ToolQuantityMonitorReOrder:
				case ReportTypes.ToolQuantityMonitorRestock:
				case ReportTypes.ToolsInProcess:
				case ReportTypes.Employees:
				case ReportTypes.Device:
				case ReportTypes.Battery:
				case ReportTypes.Pocket:
				{
					return false;
				}

				default:
				{
					// Throws the same way as GetRequiredPermission, so both switches must be kept
					// in step.
					throw new NotImplementedException(reportType.ToString());
				}
            }
        }
    }
}
