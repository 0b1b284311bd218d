/*
 * Provides the bag-selection screen for pickup. A tap on either list toggles a bag between
 * available and selected, and a sound plays only when the bag actually changes lists. Selecting a
 * bag picks a sound offset by how many tools the bag holds.
 */
using System;
using System.Collections.Generic;
using GuiShared;
using static GuiShared.Events;
using System.Windows.Input;
using ToolControlGUI.Tools.InProcess;
using ToolControlGUI.Tools.Selectors;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.LockerHub.Pickup
{
    public class ToolPickUpSelectVM : ToolSelectVM<ToolDisplayBag>
    {
        /// <summary>
        /// Set once in the constructor to the tracking-bag header.
        /// </summary>
        public override string PrimaryHeader { get; }

        /// <summary>
        /// Lists the bags waiting for pickup; the callback gets the bags chosen, or null when the
        /// user cancels.
        /// </summary>
        public ToolPickUpSelectVM(List<ToolDisplayBag> bags, IDeviceInfo info, Action<List<ToolDisplayBag>> acceptCallback,
            bool speakUserInstructions, int inactivityTimeoutSeconds)
            : base(info, GUIStrings.PickUpLabel, GUIStrings.Available, GUIStrings.SelectedItems, GUIStrings.Continue,
                bags, null, acceptCallback, null, true, speakUserInstructions, null, null, false, inactivityTimeoutSeconds)
        {
            PrimaryHeader = GUIStrings.TrackingBag;
        }

        /// <summary>
        /// Editing an unselected item acts as selecting it, and editing a selected item (below)
        /// acts as clearing it, so a tap anywhere toggles the bag.
        /// </summary>
        public override ICommand EditNotSelectedInstanceCommand
        {
            get
            {
                return SelectCommand;
            }
        }

        public override ICommand EditSelectedInstanceCommand
        {
            get
            {
                return ClearCommand;
            }
        }

        protected override void SelectCommandExecute(ToolDisplayBag bag)
        {
            if (!SelectedCollection.Contains(bag))
            {
                // The sound is offset from ToolSelected by the bag's tool count minus one, capped
                // at 484: a 3-tool bag plays ToolSelected + 2, and a 600-tool bag plays
                // ToolSelected + 483. The check skips the sound for a bag that is already
                // selected.
                Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ToolSelected + Math.Min(bag.NumberOfToolsInBag, 484) - 1));
            }

            base.SelectCommandExecute(bag);
        }

        protected override void ClearCommandExecute(ToolDisplayBag bag)
        {
            // The removal sound plays only when the bag is not already in the available list, so a
            // repeated clear stays silent.
            if (!NotSelectedCollection.Contains(bag))
            {
                Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ToolRemoved));
            }

            base.ClearCommandExecute(bag);
        }
    }
}
