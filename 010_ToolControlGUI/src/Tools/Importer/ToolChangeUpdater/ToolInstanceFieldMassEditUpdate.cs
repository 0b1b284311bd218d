/*
 * Holds the pending customer ID, serial number and tag changes for one tool and turns them into a
 * change-update request. GetToolChangeUpdate builds a new WcfTool from the stored previous tool
 * and overwrites only the fields whose update object is set. A null update leaves its field as it
 * was, while an update holding null writes null.
 */
using ToolControlGUI.Tools.MassEdit;
using ToolControlSystem;
using static ToolControlSystem.BaseObjectTarget;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.Importer.ToolChangeUpdater
{
    public class ToolInstanceFieldMassEditUpdate : AbstractToolChangeUpdateMassEditUpdate
    {
        public WcfTool PreviousTool { get; }

        public override int ToolId => PreviousTool.ID;

        public ToolInstanceFieldMassEditUpdate(WcfTool previousTool)
        {
            PreviousTool = previousTool;
        }

        public override WcfToolChangeUpdate GetToolChangeUpdate()
        {
            var modification = new WcfTool(PreviousTool);

            if (CustomerIdUpdate != null)
            {
                modification.CustomerID = CustomerIdUpdate.UpdateValue;
            }

            if (SerialNumberUpdate != null)
            {
                modification.SerialNumber = SerialNumberUpdate.UpdateValue;
            }

            if (TagUpdate != null)
            {
                modification.Tag = TagUpdate.UpdateValue;
            }

            return new WcfToolChangeUpdate(ToolId, modification);
        }

        public FieldUpdate<string> CustomerIdUpdate { get; set; }
        public FieldUpdate<string> SerialNumberUpdate { get; set; }
        public FieldUpdate<string> TagUpdate { get; set; }
    }
}
