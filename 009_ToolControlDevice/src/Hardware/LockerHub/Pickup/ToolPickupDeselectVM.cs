/*
 * Provides a selection screen for marking pickup bags as left behind. Every select or clear first
 * opens the doors of the compartments that hold the bag's tools, and the bag moves between the
 * "take" and "leave" lists only if the doors open successfully. Selecting a bag also speaks a
 * return-to-compartment prompt for each door opened.
 */
using System;
using GuiShared;
using static GuiShared.Events;
using ToolControlGUI.Tools.InProcess;
using ToolControlGUI.Tools.Selectors;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using System.Collections.Generic;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using System.Linq;

namespace ToolControlDevice.Hardware.LockerHub.Pickup
{
    public class ToolPickupDeselectVM : ToolSelectVM<ToolDisplayBag>
    {
        private readonly IDeviceInfo mDeviceInfo;

        public ToolPickupDeselectVM(IDeviceInfo info, IEnumerable<ToolDisplayBag> bagDeselectionCandidates, Action<List<ToolDisplayBag>> acceptCallback)
            : base(info,
                GUIStrings.SelectItemsThatWillNotBePickedUp,
                GUIStrings.ItemsToTake,
                GUIStrings.ItemsToLeave,
                GUIStrings.Continue,
                bagDeselectionCandidates,
                null,
                acceptCallback)
        {
            mDeviceInfo = info;
        }

        /// <summary>
        /// Every tool in the bag must have a compartment, because Compartment.Value is read for
        /// each; Distinct opens a shared compartment only once, so tools in 4, 4 and 9 open doors 4
        /// and 9.
        /// </summary>
        protected override void SelectCommandExecute(ToolDisplayBag tool)
        {
            var addressesToOpen = tool.ToolsInProcess.Select(tip => tip.Compartment.Value).Distinct().ToList();

            DoorOperations.OpenDoors(mDeviceInfo, addressesToOpen, update =>
            {
                if (update.TaskSuccessful)
                {
                    addressesToOpen.ForEach(address =>
                    {
                        Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.PleaseReturnTheIndicatedToolsToTheirRackPositions, string.Format(GUIStrings.ReturnToCompartmentSoundFormat, address)));
                    });

                    // The bag moves to the "leave" list only after the doors open; if opening
                    // fails, the selection is unchanged.
                    base.SelectCommandExecute(tool);
                }
            });
        }

        /// <summary>
        /// Clearing a bag also reopens its doors before moving it back to the "take" list, and
        /// nothing changes if the doors fail to open.
        /// </summary>
        protected override void ClearCommandExecute(ToolDisplayBag tool)
        {
            var addressesToOpen = tool.ToolsInProcess.Select(tip => tip.Compartment.Value).Distinct().ToList();
            DoorOperations.OpenDoors(mDeviceInfo, addressesToOpen, update =>
            {
                if (update.TaskSuccessful)
                {
                    base.ClearCommandExecute(tool);
                }
            });
        }
    }
}
