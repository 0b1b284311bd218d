/*
 * Builds a new tool for the given master tool and home location, loads it into the base commit
 * overlay's tool view and shows an "adding" instruction with its part number; once its save has
 * run, the overlay is closed.
 */
using GuiShared;
using Database;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    public class ToolAddOverlayVM : CommitToolOverlayVM
    {
        public ToolAddOverlayVM(IDisplayManagerInfo info, int masterToolId, WcfEmployee sessionEmployee, int homeLocationId) : base(info, sessionEmployee)
        {
            // The factory also returns the default tool, which is not needed here.
            var newTool = DisplayClasses.ToolDisplayFactory.CreateNewToolDisplay(info.DbConnectionString, masterToolId, homeLocationId, info.UserDefinedFieldCache, out _);
            ToolChangeVM.SelectedToolChanged(newTool);
            UserInstructions = GUIStrings.Adding + " " + newTool.MasterTool.PartNumber;
        }

        protected override void SaveChangesWrapped()
        {
            base.SaveChangesWrapped();
            // Runs only after the base save returns, so a save that throws leaves the overlay
            // open.
            OnFinished();
        }
    }
}
