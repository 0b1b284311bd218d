/*
 * Tool picker for deliveries: a ToolSelectVM over drop-off tools whose title names the target
 * employee and whose edit commands select or clear items instead of editing them.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using GuiShared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using ToolControlSystem.Interfaces;
using Database.DisplayClasses;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.LockerHub.Delivery
{
    public class ToolDeliverySelectVM : ToolSelectVM<IDropOffToolDisplay>
    {        /// <summary>
        /// Lists the tools waiting for delivery to the chosen employee; the callback gets the tools
        /// chosen, or null when the user cancels.
        /// </summary>
        public ToolDeliverySelectVM(IDeviceInfo info, List<IDropOffToolDisplay> deliveryCandidates, bool selectAllEnabled,
            SelectableScreenObject targetEmployee, Action<List<IDropOffToolDisplay>> acceptCallback, int inactivityTimeoutSeconds = 0)
            : base(info, $"{GUIStrings.Deliver}: {targetEmployee?.DisplayName}", GUIStrings.Available, GUIStrings.SelectedItems, GUIStrings.Continue,
                deliveryCandidates, null, acceptCallback, null, selectAllEnabled, false, null, null, false, inactivityTimeoutSeconds)
        {
        }


        /// <summary>
        /// Editing a tool that is not selected runs SelectCommand, so it selects the tool rather
        /// than opening an editor.
        /// </summary>
        public override ICommand EditNotSelectedInstanceCommand => SelectCommand;
        /// <summary>
        /// Editing a selected tool runs ClearCommand instead of an edit.
        /// </summary>
        public override ICommand EditSelectedInstanceCommand => ClearCommand;
    }
}
