using System.ComponentModel;

namespace ToolControlSystem.Enums
{
	[TypeConverter(typeof(LocalizedEnumConverter))]
	public enum HotLinkTargetTypes
	{
		/// <summary>
		/// Numbers are explicit and contiguous; a new target takes 13.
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
		/// <summary>
		/// Names the issued sub-tab filtered to managed-out tools.
		/// </summary>
		ToolStatesIssuedSubTabMgdOut = 12,
		Dashboard = 13,
		Employee = 14,
		Group = 15,
		Location = 16,
		ReportCustody = 17,
		ReportPersonalProperty = 18,
		Test = 19,
		ToolHistory = 20,
		Asset = 21,
		Tool = 22,
		ToolState = 23,
		ReportSafeLevel = 24,
		ReportTransaction = 25,
		DetractingChart = 26,
		Unknown = 27,
		Workflow = 28,
		TrackType = 29,
		Global = 30,
		ToolBoxId = 31,
		ToolGroup = 32,
		PersonalTool = 33,
		Transfer = 34,
		QuantityTool = 35,
		MasterTool = 36,
		IssuedDeviceLocation = 37,
		OpenLedger = 38,
		MasterPersonalTool = 39,
		RequestDelivery = 40,
	}
}
