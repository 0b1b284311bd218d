using Database.DisplayClasses;
using ToolControlGUI;
using ToolControlGUI.PersonalTools;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using ToolControlGUI.Tools.ToolStatus;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using System.Windows.Input;

namespace ToolControlDevice.Hardware.LockerHub.DropOff
{
    /// <summary>
    /// Drop off tool select ViewModel.
    /// </summary>
    public class ToolDropOffSelectVM : ToolSelectVM<IDropOffToolDisplay>
    {
        //-------------------------------
        #region <Member Variables>

        private readonly IDeviceInfo mDeviceInfo;
        /// <summary>
        /// The cache supplies status types to the editor and is handed to each personal tool
        /// display.
        /// </summary>
        private readonly ToolDisplayCache mToolDisplayCache;
        private readonly WcfDropOffDeviceLogInInfo mDropOffInfo;
        private readonly WcfEmployee mTargetEmployee;
        private readonly int mInactivityTimeoutSeconds;

        #endregion //Member Variables
        #region <Constructor>

        /// <summary>
        /// Lists the tools the employee may drop off; the callback gets the tools chosen, or null
        /// when the user cancels.
        /// </summary>
        public ToolDropOffSelectVM(List<IDropOffToolDisplay> dropOffCandidates, WcfEmployee targetEmployee, ToolDisplayCache toolDisplayCache,
            WcfDropOffDeviceLogInInfo dropOffInfo, IDeviceInfo info, Action<List<IDropOffToolDisplay>> acceptCallback, int inactivityTimeoutSeconds = 0)
            : base(info, GUIStrings.DropOffLabel, GUIStrings.Available, GUIStrings.SelectedItems, GUIStrings.Continue,
                dropOffCandidates, null, acceptCallback, null, false, false, null, null, false, inactivityTimeoutSeconds)
        {
            mDeviceInfo = info;
            mTargetEmployee = targetEmployee;
            mToolDisplayCache = toolDisplayCache;
            mDropOffInfo = dropOffInfo;
            mInactivityTimeoutSeconds = inactivityTimeoutSeconds;
        }

        #endregion //Constructor


        #region <Properties>

        /// <summary>
        /// Gets the command that will be executed when the 'Edit Tool Instance' button that 
        /// will be displayed on non-selected tool displays is pressed.
        /// </summary>
        public override ICommand EditNotSelectedInstanceCommand
        {
            // The edit button on an unselected tool starts selection, which opens the reason
            // dialog for drop-off tools.
            get { return SelectCommand; }
        }

        /// <summary>
        /// Gets the command that will be executed when the 'Edit Tool Instance Button' that 
        /// will be displayed on selected tool displays is pressed.
        /// </summary>
        public override ICommand EditSelectedInstanceCommand
        {
            // The edit button on a selected tool clears it, which also undoes its status changes.
            get { return ClearCommand; }
        }

        /// <summary>
        /// Gets that label that will be displayed on the 'Special Function' button, which
        /// is shown when this view is launched if 'IsSpecialFunctionButtonShown' is true.
        /// </summary>
        public override string SpecialFunctionLabel
        {
            get
            {
                return GUIStrings.Create + ": " + GUIStrings.PersonalTool;
            }
        }

        /// <summary>
        /// The can execute function for the 'SpecialFunctionCommand'.
        /// </summary>
        protected override bool SpecialFunctionCommandCanExecute { get; } = true;

        #endregion //Properties

        //-------------------------------------------------------------------
        #region <Command Delegate Methods>

        /// <summary>
        /// The execute function for the 'SpecialFunctionCommand'.
        /// </summary>
        protected override void SpecialFunctionCommandExecute()
        {
            // The timer is paused while the overlay is open. The overlay's close callback resets
            // it, so time spent in the editor does not count against the drop-off screen.
            PauseInactivityTimer();

            new StandardOverlayVM(Info,
                GUIStrings.Editing + ": " + GUIStrings.PersonalTool,
                new PersonalToolsEditorVM(Info, mTargetEmployee.Id, mTargetEmployee.DisplayName, mToolDisplayCache.StatusTypes.ToList(),
                    (WcfPersonalTool pTool) =>
                    {
                        // A null result means the editor closed without creating a tool, so the
                        // selection is left as it was.
                        if (pTool != null)
                        {
                            // A newly registered personal tool skips the confirm dialog and goes
                            // straight into the selection.
                            SelectedCollection.Add(new DropOffPersonalTool(pTool, mToolDisplayCache));
                            // The flag is set by hand because the tool is added to
                            // SelectedCollection directly, not through the select command.
                            ItemsIsEmpty = false;
                        }
                    }), false, HelpMenuKey.Undefined, false, mInactivityTimeoutSeconds, false, (_) => ResetInactivityTimerCommand?.Execute(null)).Launch();
        }

        /// <summary>
        /// The execute action for the 'SelectCommand'.
        /// </summary>
        protected override void SelectCommandExecute(IDropOffToolDisplay tool)
        {
            // Only full drop-off tools go through the confirm and status dialog. Any other
            // IDropOffToolDisplay is selected directly as accepted, with no reason asked.
            if (tool is DropOffToolDisplay dropOffTool)
            {
                //This is a dropOffTool, so the 'ToolConfirmAndStatusChangeVM' needs to be used.
                new ToolConfirmAndStatusChangeVM(dropOffTool, mDeviceInfo, mToolDisplayCache, mDropOffInfo.Permissions,
                    (td, accept) => OnDropOffReasonSelected((DropOffToolDisplay)td, accept), mInactivityTimeoutSeconds).Launch();
            }
            else { OnDropOffReasonSelected(tool, true); }
        }

        /// <summary>
        /// Selects the tool if the drop off reason was accepted, otherwise clears it.
        /// </summary>
        private void OnDropOffReasonSelected(IDropOffToolDisplay tool, bool accept)
        {
            // The base select runs only after an accepted reason. Calling it earlier would leave a
            // tool selected whose confirmation was cancelled.
            if (accept) { base.SelectCommandExecute(tool); }
            else { ClearCommandExecute(tool); }
        }

        /// <summary>
        /// The execute action for the 'ClearCommandAction'.
        /// </summary>
        protected override void ClearCommandExecute(IDropOffToolDisplay tool)
        {
            // Clearing reverts any status or reason confirmed in the dialog before the tool leaves
            // the selection. A rejected confirmation also routes here, so nothing from it sticks.
            tool.UndoStatusChanges(); //Undo any status changes that were made.
            base.ClearCommandExecute(tool);
        }

        #endregion //Command Delegate Methods
    }
}
