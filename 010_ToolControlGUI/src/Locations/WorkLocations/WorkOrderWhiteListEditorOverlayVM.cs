/*
 * Opens the work order whitelist as an overlay by pairing a ScreenManagerOverlayVM with a
 * WorkOrderWhiteListManager for the given display info.
 */
using ToolControlGUI.AdminClient;
using ToolControlSystem;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Locations.WorkLocations
{
    public class WorkOrderWhiteListEditorOverlayVM : ScreenManagerOverlayVM
    {
        #region ABSTRACT
        public WorkOrderWhiteListEditorOverlayVM(IDisplayManagerInfo info)
            : base(LocalizedText.GUIStrings.WorkOrderWhiteList, new WorkOrderWhiteListManager(info), info)
        { }

        #endregion
    }
}
