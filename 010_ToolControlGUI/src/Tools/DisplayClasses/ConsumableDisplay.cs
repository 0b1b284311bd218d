/*
 * ToolDisplay variant for consumables. It rules out the needs-verification status and calls Clear
 * on any quantity-low status before the base class builds its change update.
 */
using System.Collections.Generic;
using Database.DisplayClasses;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using ToolControlSystem.DisplayClasses;

namespace ToolControlGUI.Tools.DisplayClasses
{
    public class ConsumableDisplay : ToolDisplay
    {
        /// <summary>
        /// Passes null to the base in the position between kitParent and compartment; all other
        /// arguments are forwarded unchanged.
        /// </summary>
        public ConsumableDisplay(WcfTool tool, WcfMasterTool masterTool, WcfLocation homeLocation, string homeLocationPath, IEnumerable<ToolStatusDisplay> toolStatuses,
                                 StatusTypeSupportedDevices toolType, ToolDisplayCache toolDisplayCache, IssuedToolDisplay issuedToolDisplay = null, WcfUnit issueUnit = null,
                                 IEnumerable<ToolMaintenanceDisplay> toolMaintenances = null, string kitParent = null, WcfCompartment compartment = null, List<int> assignedEmployeeIds = null)
            : base(tool, masterTool, homeLocation, homeLocationPath, toolStatuses, toolType, toolDisplayCache, issuedToolDisplay, issueUnit, toolMaintenances, kitParent, null, compartment, assignedEmployeeIds)
        {
        }

        protected override bool CanHaveNeedsVerificationStatus => false;

        public override WcfToolChangeUpdate WcfUpdate(System.DateTime logTime, WcfEmployee responsibleEmployee)
        {
            // The status is cleared first so that the update built by base.WcfUpdate is created
            // after the clear. If the tool has no such status, nothing is cleared.
            var ar = GetToolStatusDisplay(ToolStatuses.ToolQuantityLow);
            ar?.Clear();
            return base.WcfUpdate(logTime, responsibleEmployee);
        }
        
    }
}
