/*
 * Lists the kinds of widget that a dashboard can hold, and converts values through
 * LocalizedEnumConverter.
 */
using System.ComponentModel;

namespace ToolControlSystem.Enums
{
	[TypeConverter(typeof(LocalizedEnumConverter))]
	public enum DashboardWidgetTypes
	{
		/// <summary>
		/// At zero, a default or unset widget reads as Undefined.
		/// </summary>
		Undefined,
		SystemStatus,
		DeviceStatusList,
		WorkLocationStatusList,
		EmployeeIssuedToolsBarGraph,
		WorkLocationsIssuedToolsBarGraph,
		DeviceIssuedToolsBarGraph,
		RecentEvents,
		CustomReport,
		DeviceToolStatus,
	}
}
