/*
 * Builds and runs the prompt shown for returned tools, where the user picks which flagged active
 * statuses to clear. BuildStatusClearPromptListFromReturnedTools makes one entry per active status
 * whose type has ReturnClearPrompt set, each carrying a clear-permission flag read from the
 * employee's permission list. AcceptResults splits the selected entries: non-process statuses are
 * cleared locally, while tool-process statuses are completed in one service call, with a badge
 * login around it unless a session already exists. Process entries and all unselected entries then
 * mark their tool as having its response received, and the overlay finishes with Continue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using GuiShared;
using static GuiShared.Events;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using ToolControlOperations;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.ToolStatus
{
    public class ClearStatusAtReturnPromptVM : ToolSelectVM<ClearStatusPromptDisplay>
    {
        #region Private Members
        /// <summary>
        /// When true, the service calls in AcceptResults reuse the caller's session instead of
        /// logging in and out.
        /// </summary>
        private readonly bool mIsLoggedIntoServiceInterface;

        #endregion

        #region Initialization

        public ClearStatusAtReturnPromptVM(IDisplayManagerInfo info,
            IEnumerable<ClearStatusPromptDisplay> tools, Action<OverlayFinishTypes> onFinishedCallback, bool isLoggedIntoServiceInterface = false) : base(info, GUIStrings.ClearStatusAtReturnPrompt,
                                                    GUIStrings.NoChange, GUIStrings.Clear, GUIStrings.Accept,
                                                    tools, null, null, null, false, false, null, onFinishedCallback)
        {
            mIsLoggedIntoServiceInterface = isLoggedIntoServiceInterface;
            // Sorting a bool descending puts entries the user may clear (true) ahead of those they
            // may not.
            NotSelectedCollectionView.AddSortAndRefresh("HasPermissionToClear", ListSortDirection.Descending);
        }
        #endregion

        #region public methods

        public static List<ClearStatusPromptDisplay> BuildStatusClearPromptListFromReturnedTools(List<ToolDisplay> clearStatusPromptCandidateTools, IReadOnlyList<bool> currentEmployeePermissions)
        {
            var clearStatusPromptList = new List<ClearStatusPromptDisplay>();
            foreach (var tool in clearStatusPromptCandidateTools)
            {
                // A tool with two qualifying active statuses yields two entries, one per status.
                foreach (var activeStatus in tool.ToolStatusesCollection.Where(ts => ts.StatusType.ReturnClearPrompt && ts.IsActive))
                {
                    // For a non-process status with Id 3 the flag is
                    // currentEmployeePermissions[1152 + 3 - 1], index 1154; every tool-process
                    // status uses the single entry at 898. A list too short for either index
                    // throws.
                    clearStatusPromptList.Add(new ClearStatusPromptDisplay(tool, activeStatus,
                            ((ToolStatuses)activeStatus.StatusType.Id).IsToolProcessStatus()
                                ? currentEmployeePermissions[898]
                                : currentEmployeePermissions[1152 + activeStatus.StatusType.Id
                            - 1]));
                }
            }

            return clearStatusPromptList;
        }

        /// <summary>
        /// Activates the vm
        /// </summary>
        public override void Activate()
        {
            base.Activate();
            // Activating the prompt publishes a NoSound request.
            Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo( SoundFiles.NoSound));
        }

        #endregion
        #region Private Methods

        /// <summary>
        /// Applies the results of the selected items
        /// </summary>
        protected override void AcceptResults()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations._5_13_ToolInformationReturnScans_Default, Info, () =>
            {
                // clear the selected
                var inProcessClears = new List<ClearStatusPromptDisplay>();
                var nonProcessClears = new List<ClearStatusPromptDisplay>();
                foreach (var prompt in SelectedCollection)
                {
                    // The status type Id, cast to ToolStatuses, decides the path: process statuses
                    // go to the service, all others are cleared locally.
                    if (((ToolStatuses)prompt.StatusToPromptForClear.StatusType.Id).IsToolProcessStatus())
                    {
                        inProcessClears.Add(prompt);
                    }
                    else
                    {
                        nonProcessClears.Add(prompt);
                    }
                }

                foreach (var prompt in nonProcessClears)
                {
                    prompt.StatusToPromptForClear.Clear();
                }

                if (inProcessClears.Count > 0)
                {
                    //Must call service on another thread due to needing to pop back up the mask and needing it to display.
                    //This allows the AcceptResults method to finish thus removing the mask, thus allowing the call to CompleteToolProcess
                    //to behave as if the mask is constantly shown.
                    Info.ServiceWrapper.TryServiceOp_Exception(ConditionLocations._5_13_ToolInformationReturnScans_Default, () =>
                    {
                        if (!mIsLoggedIntoServiceInterface)
                        {
                            Info.ServiceInterface.LogIn(AuthenticationCredentialTypes.Badge, Info.CurrentEmployee.GetBadge(), null);
                        }

                        // All process tools go in one call, as a list of tool ids.
                        Info.ServiceInterface.CompleteToolProcesses(inProcessClears.Select(ipc => ipc.ToolInfo.Id).ToList(), null, Info.GuiType.IsInDevicesTable());

                        // Logging out only when this method logged in leaves an existing session
                        // open for the caller.
                        if (!mIsLoggedIntoServiceInterface)
                        {
                            Info.ServiceInterface.LogOut();
                        }
                    }, false, true);
                }

                // Tools the user left unselected are still marked as answered, so only the chosen
                // statuses are cleared.
                foreach (var prompt in NotSelectedCollection)
                {
                    prompt.ToolInfo.IsCompleteProcessPromptResponseReceived = true;
                }

                // Selected process entries are marked and their statuses cleared locally after the
                // service operation has been started.
                inProcessClears.ForEach(prompt =>
                {
                    prompt.ToolInfo.IsCompleteProcessPromptResponseReceived = true;
                    prompt.StatusToPromptForClear.Clear();
                });
            }, null);

            // The overlay reports Continue whatever was chosen, including when nothing was
            // selected.
            FinishType = OverlayFinishTypes.Continue;
            OnFinished();
        }
        #endregion
    }
}
