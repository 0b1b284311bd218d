/*
 * Mass-edit update for one tool that carries only maintenance records. GetToolChangeUpdate wraps
 * whatever MaintenanceUpdates holds at call time, possibly null, into a WcfToolChangeUpdate for
 * ToolId.
 */
using ToolControlGUI.Tools.MassEdit;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.ToolMaintenances
{
    public class ToolMaintenanceMassEditUpdate : AbstractToolChangeUpdateMassEditUpdate
    {
        public ToolMaintenanceMassEditUpdate(int toolId)
        {
            ToolId = toolId;
        }
        public override int ToolId { get; }

        public override WcfToolChangeUpdate GetToolChangeUpdate()
        {
            var maintenanceUpdates = MaintenanceUpdates;
            return new WcfToolChangeUpdate(ToolId, toolMaintenances: maintenanceUpdates);
        }

        public WcfToolMaintenance[] MaintenanceUpdates { get; set; }
    }
}
