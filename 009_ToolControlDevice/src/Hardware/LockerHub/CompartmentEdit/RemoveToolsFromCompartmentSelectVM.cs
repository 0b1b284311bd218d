using GuiShared;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlOperations.DatabaseServices;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Schedule.Verification;
using static GuiShared.Events;
using ToolControlDevice.Hardware.LockerHub.UserControls;

namespace ToolControlDevice.Hardware.LockerHub.CompartmentEdit
{
    /// <summary>
    /// Tool selection screen for removing tools from a compartment.
    /// </summary>
    class RemoveToolsFromCompartmentSelectVM : AbstractLockerHubToolSelectVM
    {
        /// <summary>
        /// Plays the confirmation sound before a scanned tool is selected, so the user gets audible
        /// feedback that the scan was accepted.
        /// </summary>
        protected override void OnProcessedScanWillSelect()
        {
            Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.confirmation01, "Selected"));
        }
    }
}
