/*
 * A tool search that passes false as the last base constructor argument and edits a selected
 * tool's status through the session status editor.
 */
using System.Collections.Generic;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Filters;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    public class ToolSearchDelayedCommitVM : ToolSearchVM
    {
        public ToolSearchDelayedCommitVM(ICollection<ToolDisplay> tools, IDisplayManagerInfo info,
            FilterInventoryPreActivateModes mode, int? initialEmployeeId, WcfEmployee sessionEmployee)
            : base(tools, info, mode, initialEmployeeId, sessionEmployee, false)
        {
        }

        protected override void EditInstanceStatusCommandExecute(object selectedItem)
        {
            var toolDisplay = selectedItem as ToolDisplay;

            // Any selection that is not a ToolDisplay, null included, is ignored.
            if (!(selectedItem is ToolDisplay))
                return;

            toolDisplay.LaunchQuickStatusSessionEditor(Info);
        }

        /// <summary>
        /// Status editing is offered only while an employee is logged in.
        /// </summary>
        protected override bool EditInstanceStatusCommandCanExecute => Info.IsEmployeeLoggedIn;
    }
}
