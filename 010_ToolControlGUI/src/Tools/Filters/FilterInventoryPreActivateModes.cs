/*
 * Preset filter modes for a tool inventory list, from no filter to alerts, issued items and status
 * views.
 */
namespace ToolControlGUI.Tools.Filters
{
    public enum FilterInventoryPreActivateModes
    {
        NoFilter, Alerts, IssuedTools, IssuedConsumables, ManagedOutOfBox, NeedsVerifyOrConfirm, ShowAllToolStatuses, ShowDeviceStatus
    }
}
