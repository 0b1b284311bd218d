/*
 * Configures the shared ToolSelectVM for choosing personal tools to delete. It fills in the
 * localized title, list headings and accept-button text, and passes the candidate list and accept
 * callback through to the base. It also maps the two edit commands onto the base select and clear
 * commands.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using ToolControlSystem.LocalizedText;
using ToolControlGUI.PersonalTools;
using ToolControlGUI.Tools.Selectors;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.DeletePersonalTools
{
    public class DeletePersonalToolsSelectVM : ToolSelectVM<DropOffPersonalTool>
    {        /// <summary>
        /// Lists the employee's personal tools; the callback gets the tools chosen for deletion, or
        /// null when the user cancels.
        /// </summary>
        public DeletePersonalToolsSelectVM(List<DropOffPersonalTool> deleteCandidates, IDeviceInfo info, Action<List<DropOffPersonalTool>> acceptCallback,
            bool speakUserInstructions, int inactivityTimeoutSeconds)
            : base(info, $"{GUIStrings.Delete}: {GUIStrings.PersonalTool}", GUIStrings.Available, GUIStrings.SelectedItems, GUIStrings.Delete,
                deleteCandidates, null, acceptCallback, null, false, speakUserInstructions, null, null, false, inactivityTimeoutSeconds)
        {
        }


        /// <summary>
        /// Editing an item in the not-selected list runs the base SelectCommand.
        /// </summary>
        public override ICommand EditNotSelectedInstanceCommand => base.SelectCommand;

        /// <summary>
        /// Editing an item in the selected list runs the base ClearCommand.
        /// </summary>
        public override ICommand EditSelectedInstanceCommand => base.ClearCommand;

    }
}
