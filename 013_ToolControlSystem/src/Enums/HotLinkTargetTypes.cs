/*
 * Numbers the tabs, sub-tabs and overlays that a hot link can open, running from 0 to 12,
 * converted through LocalizedEnumConverter.
 */
using System.ComponentModel;

namespace ToolControlSystem.Enums
{
	[TypeConverter(typeof(LocalizedEnumConverter))]
	public enum HotLinkTargetTypes
	{
		/// <summary>
		/// DashboardTab is zero, so an unset target defaults to it.
		/// </summary>
		DashboardTab = 0,
		LocationsTab = 1,
		GroupsTab = 2,
		EmployeesTab = 3,
		ToolsTab = 4,
		ToolsTabMaintenanceSubTab = 5,
		ToolsOverlay = 6,
		PersonalToolsOverlay = 7,
		HistoryTabForensics = 8,
		EmployeeSignature = 9,
		IssuedToolCustodyTransferFromEmployee = 10,
		ToolQuantityUpdate = 11,
		ToolStatesIssuedSubTabMgdOut = 12,
	}
}
