/*
 * Kinds of report the system can produce, from tool, device and employee reports to diagnostics
 * reports. Values are implicit, from 0 for ToolsIssued to 25 for LocationsDiagnostics, so
 * reordering members changes them.
 */
using System.ComponentModel;

namespace ToolControlSystem.Enums
{
  [TypeConverter(typeof(LocalizedEnumConverter))]
  public enum ReportTypes
  {
    ToolsIssued,
    ToolInventory,
    MasterToolInventory,
    ToolStatus,
    ToolUsage,
    AccessSummary,
    DeviceMaintenance,
    ToolMaintenance,
    EventHistory,
    DeviceAccess,
    ToolQuantityMonitorReOrder,
    ToolQuantityMonitorRestock,
    ToolsInProcess,
    Employees,
    Device,
    Battery,
    PendingUpdate,
    Pocket,
    NotificationDiagnostics,
    ReportsDiagnostics,
    DefaultToolsDiagnostics,
    AutomationsDiagnostics,
    IssueRulesDiagnostics,
    GroupMembershipDiagnostics,
    CategoriesDiagnostics,
    LocationsDiagnostics
  }
}
