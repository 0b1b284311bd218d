/*
 * Passes every constructor argument unchanged to the base display by name. This includes pocket,
 * compartment and assigned employee IDs, and it adds no behaviour of its own.
 */
using System.Collections.Generic;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using Database.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;

namespace ToolControlGUI.Tools.DisplayClasses
{
	public class DurableDisplay : ToolDisplay
	{
		/// <summary>
		/// Unlike ReturnableConsumableDisplay, which passes no pocket to the base, this constructor
		/// forwards the caller's pocket. Every optional argument defaults to null.
		/// </summary>
		public DurableDisplay(WcfTool tool, WcfMasterTool masterTool, WcfLocation homeLocation, string homeLocationPath, IEnumerable<ToolStatusDisplay> toolStatuses,
		  StatusTypeSupportedDevices toolType, ToolDisplayCache toolDisplayCache, IssuedToolDisplay issuedToolDisplay = null, WcfUnit issueUnit = null,
		  IEnumerable<ToolMaintenanceDisplay> toolMaintenances = null, string kitParent = null, WcfPocket pocket = null, WcfCompartment compartment = null, List<int> assignedEmployeeIds = null)
			: base(tool: tool, masterTool: masterTool, homeLocation: homeLocation, homeLocationPath: homeLocationPath, toolStatuses: toolStatuses, toolType: toolType,
			  toolDisplayCache: toolDisplayCache, issuedToolDisplay: issuedToolDisplay, issueUnit: issueUnit, toolMaintenances: toolMaintenances,
			  kitParent: kitParent, pocket: pocket, compartment: compartment, assignedEmployeeIds: assignedEmployeeIds)
		{ }
	}
}
