/*
 * Lets the user pick which of the given tools should have their in-process work completed through
 * the service interface. On accept, the selected tools are copied to a list and their ids are sent
 * in one CompleteToolProcesses call. When the caller says the view is not already logged in, that
 * call is wrapped in a badge login and logout for the current employee. Afterwards every tool in
 * both lists is flagged as having answered the prompt, and the selected tools also have their
 * local process status cleared before the overlay finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Tools.Selectors;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Common;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.InProcess
{
    public class CompleteProcessesVM : ToolSelectVM<ToolDisplay>
    {
        /// <summary>
        /// When false, the service call is bracketed by a LogIn with the current employee's badge
        /// and a LogOut. The constructor default of true skips both.
        /// </summary>
        private readonly bool mIsLoggedIntoServiceInterface;

        /// <summary>
        /// The tools start unselected; the ones the user selects get their processes completed.
        /// </summary>
        public CompleteProcessesVM(IDisplayManagerInfo info, List<ToolDisplay> tools, Action<OverlayFinishTypes> onFinishedCallback,
            bool isLoggedIntoServiceInterface = true)
            : base(info, GUIStrings.Complete + ": " + GUIStrings.Process, GUIStrings.Tools, GUIStrings.Complete, GUIStrings.Finished, tools,
                selectAllEnabled: true, onFinishedCallback: onFinishedCallback)
        {
            mIsLoggedIntoServiceInterface = isLoggedIntoServiceInterface;
        }

        /// <summary>
        /// Runs inside ExceptionDisplayHandler so a failure in any step is handled there. The
        /// selection is copied once, so the same tools are sent to the service and then updated
        /// locally.
        /// </summary>
        protected override void AcceptResults()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.CompleteProcessVm, Info, () =>
                {
                    var toolDisplays = SelectedCollection.ToList();

                    Info.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.CompleteProcessVm, () =>
                        {
                            if (!mIsLoggedIntoServiceInterface)
                            {
                                Info.ServiceInterface.LogIn(AuthenticationCredentialTypes.Badge, Info.CurrentEmployee.GetBadge(), null);
                            }
                            // One call carries every selected Id, and the list is empty when
                            // nothing is selected. The last argument comes from the GUI type's
                            // IsInDevicesTable check.
                            Info.ServiceInterface.CompleteToolProcesses(toolDisplays.Select(td => td.Id).ToList(), null, Info.GuiType.IsInDevicesTable());
                            if (!mIsLoggedIntoServiceInterface)
                            {
                                Info.ServiceInterface.LogOut();
                            }
                        }, false, true);

                    // Let not selected ones know that the user has responded to the prompt
                    foreach (ToolDisplay tDisplay in NotSelectedCollection)
                    {
                        if (tDisplay != null)
                        {
                            var td = tDisplay;
                            // Unselected tools are only flagged as answered; their process status
                            // is left as it is.
                            td.IsCompleteProcessPromptResponseReceived = true;
                        }
                    }

                    // Clear local notifications for all selected tools
                    toolDisplays.ForEach(td =>
                        {
                            td.IsCompleteProcessPromptResponseReceived = true;
                            // The null-conditional skips a tool with no status collection instead
                            // of throwing.
                            td.ToolProcessStatus?.Clear();
                        });

                    // Finishes the overlay only after the service call and both local update loops
                    // have run.
                    OnFinished();
                }, null);
        }

        /// <summary>
        /// Performs the same login, complete, logout and local flag updates as AcceptResults, but
        /// without the outer ExceptionDisplayHandler. Anything thrown outside the service wrapper
        /// therefore reaches the caller.
        /// </summary>
        private void CompleteSelectedToolProcesses()
        {
            var toolDisplays = SelectedCollection.ToList();

            Info.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.CompleteProcessVm, () =>
                {
                    if (!mIsLoggedIntoServiceInterface)
                    {
                        Info.ServiceInterface.LogIn(AuthenticationCredentialTypes.Badge, Info.CurrentEmployee.GetBadge(), null);
                    }
                    Info.ServiceInterface.CompleteToolProcesses(toolDisplays.Select(td => td.Id).ToList(), null, Info.GuiType.IsInDevicesTable());
                    if (!mIsLoggedIntoServiceInterface)
                    {
                        Info.ServiceInterface.LogOut();
                    }
                }, false, true);
            // Let not selected ones know that the user has responded to the prompt
            foreach (ToolDisplay tDisplay in NotSelectedCollection)
            {
                if (tDisplay != null)
                {
                    var td = tDisplay;
                    td.IsCompleteProcessPromptResponseReceived = true;
                }
            }

            // Clear local notifications for all selected tools
            toolDisplays.ForEach(td =>
            {
                td.IsCompleteProcessPromptResponseReceived = true;
                td.ToolProcessStatus?.Clear();
            });

            OnFinished();
        }
    }
}
