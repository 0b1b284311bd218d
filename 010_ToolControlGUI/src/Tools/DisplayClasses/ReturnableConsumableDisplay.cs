using System.Collections.Generic;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using Database.DisplayClasses;
using ToolControlSystem.DisplayClasses;

namespace ToolControlGUI.Tools.DisplayClasses
{
	/// <summary>
	/// Display for a consumable that is returned, with quantity tracked against what is being
	/// issued.
	/// </summary>
	public class ReturnableConsumableDisplay : ToolDisplay
	{
		public ReturnableConsumableDisplay(WcfTool tool, WcfMasterTool masterTool, WcfLocation homeLocation, string homeLocationPath, IEnumerable<ToolStatusDisplay> toolStatuses,
		  StatusTypeSupportedDevices toolType, ToolDisplayCache toolDisplayCache, IssuedToolDisplay issuedToolDisplay = null, WcfUnit issueUnit = null,
		  IEnumerable<ToolMaintenanceDisplay> toolMaintenances = null, string kitParent = null, WcfCompartment compartment = null, List<int> assignedEmployeeIds = null)
			: base(tool: tool, masterTool: masterTool, homeLocation: homeLocation, homeLocationPath: homeLocationPath, toolStatuses: toolStatuses, toolType: toolType,
			  toolDisplayCache: toolDisplayCache, issuedToolDisplay: issuedToolDisplay, issueUnit: issueUnit, toolMaintenances: toolMaintenances,
			  kitParent: kitParent, pocket: null, compartment: compartment, assignedEmployeeIds: assignedEmployeeIds)
		{ }

		protected override decimal CalculateQuantityAvailable()
		{
			// Available quantity is the stock minus the amount being issued, e.g. 10 in stock with
			// 4 to issue leaves 6; it is not clamped at zero.
			return ToolInfo.Quantity - QuantityToIssue;
		}

		public override WcfToolChangeUpdate WcfUpdate(System.DateTime logTime, WcfEmployee responsibleEmployee)
		{
			//Clear the exchanged status so we do not have a frustrating double update where the exchanged status is not cleared
			//until the second time we update the GUI. Instead, we will clear it here.
			GetToolStatusDisplay(ToolStatuses.ReplacementRequested)?.Clear();
			// The exchange status has to be cleared before the base builds the update, so the
			// update already carries the cleared state.
			return base.WcfUpdate(logTime, responsibleEmployee);
		}
	}
}
