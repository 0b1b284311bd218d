/*
 * Keys that identify each filter added to or removed from a filter manager.
 */
namespace ToolControlGUI.Tools.Filters
{
    public enum FilterKeys
    {
        Issued, IssuedEmployee, Alert, ManagedOutOfBox, Drawer, StatusTypes, EmployeeTextFilter, EmployeeNoBadgeFilter, AssignedEmployee
    }
}
