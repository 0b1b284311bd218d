using ToolControlSystem;
using ToolControlSystem.EventLog;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools
{
    /// <summary>
    /// Used in conjunction with MasterToolFieldMassEditDialog to update field values for the passed master tools.
    /// </summary>
    public class MasterToolFieldMassEditTarget : BaseObjectTarget
    {
        public WcfMasterTool PreviousMasterTool { get; }
        public int MasterToolId { get => PreviousMasterTool.Id; }


        //Passed in from the UI to describe what's getting updated.
        public FieldUpdate<string> PartNumberUpdate { get; set; }
        public FieldUpdate<string> DescriptionUpdate { get; set; }


        public MasterToolFieldMassEditTarget(WcfMasterTool previousTool) : base(previousTool.Id, EventLog.ROOT_LOCATION_ID)
        {
            this.PreviousMasterTool = previousTool;
        }

        /// <summary>
        /// Returns a master tool by making a copy of the originally passed tool, then incorporating field updates from UI input.
        /// </summary>
        public WcfMasterTool GetUpdatedMasterTool()
        {
            // Edits go to the clone, so PreviousMasterTool remains the before-state.
            var t = PreviousMasterTool.Clone();

            if (PartNumberUpdate != null)
                t.PartNumber = PartNumberUpdate.UpdateValue;
            if (DescriptionUpdate != null)
                t.Description = DescriptionUpdate.UpdateValue;

            return t;
        }
    }
}
