using System.Collections.Generic;
using System.Linq;
using Common;
using Common.EventAggregator.Events;
using Database.DisplayClasses;
using GuiShared;
using static GuiShared.Events;
using ToolControlDevice.Hardware.LockerHub.UserControls;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.LockerHub.Issue
{
    internal class IssueToolSelectVM : AbstractLockerHubToolSelectVM
    {
        private int mInactivityTimeoutSeconds;
        private readonly IssuedToolCertificationChecker mCertificationChecker;
        // AC2 needs this as a constructor provided as IToolListProvider does not ensure this data member
        private readonly List<ToolControlGUI.Tools.DisplayClasses.ToolDisplay> mFullToolList;
        /// <summary>
        /// Each tool selected passes the certification check first; without a checker one is made
        /// for the employee at the device.
        /// </summary>
        public IssueToolSelectVM(IDeviceInfo info, List<ToolDisplay> candidateTools, List<ToolDisplay> selectedTools, List<ToolDisplay> fullToolList,
            bool selectAllEnabled, System.Action<List<ToolDisplay>> acceptCallback, string userInstructions, int inactivityTimeoutSeconds = 0,
            IssuedToolCertificationChecker certChecker = null)
            : base(info, userInstructions, candidateTools, selectedTools, acceptCallback, selectAllEnabled, true, true, inactivityTimeoutSeconds)
        {
            mInactivityTimeoutSeconds = inactivityTimeoutSeconds;
            mCertificationChecker = certChecker ?? new IssuedToolCertificationChecker(info, info.CurrentEmployee.Id);
            mFullToolList = fullToolList;
        }


        /// <summary>
        /// The inactivity timer is paused while the certification check runs, then reset once the
        /// result comes in, whether the tool was allowed or refused.
        /// </summary>
        private void SelectWithCertificationCheck(ToolControlGUI.Tools.DisplayClasses.ToolDisplay tool, System.Action callback = null)
        {
            PauseInactivityTimer();
            mCertificationChecker.Check(tool, mInactivityTimeoutSeconds,
                allow =>
                {
                    if (allow)
                    {
                        base.SelectCommandExecute(tool);
                    }
                    else
                    {
                        Log.Write($"Certification check failed for Tool/Master {tool.Id}/{tool.MasterTool.Id}");
                    }

                    ResetInactivityTimerCommand?.Execute(null);
                    callback?.Invoke();
                });
        }

        /// <summary>
        /// Selects the tool once its certification check allows it.
        /// </summary>
        protected override void SelectCommandExecute(ToolDisplay tool)
        {
            if (tool != null) SelectWithCertificationCheck(tool);
        }

        /// <summary>
        /// Selects every tool not yet selected, one by one, each after its certification check.
        /// </summary>
        protected override void SelectAllCommandExecute()
        {
            // The select all method will try to select all tools in the list one by one (inc all kits and kit children) except those already selected.
            void SelectNextFromRemainingSet(Queue<ToolDisplay> toolSelectQueue)
            {
                if (toolSelectQueue.Count > 0)
                {
                    var nextTool = toolSelectQueue.Dequeue();
                    // Each tool is selected only after the previous tool's check has finished, so
                    // only one certification dialog is open at a time. A refused tool does not
                    // stop the rest.
                    SelectWithCertificationCheck(nextTool, () => SelectNextFromRemainingSet(toolSelectQueue));
                }
            }

            // The queue is a snapshot of the tools not yet selected when the command starts, and
            // an empty queue does nothing.
            SelectNextFromRemainingSet(new Queue<ToolDisplay>(NotSelectedCollection.Except(SelectedCollection)));
        }

        /// <summary>
        /// If the finish is initiated whith status lockout tools selected (can occur with select all, manual selection cannot) notify the user.
        /// </summary>
        protected override void FinishCommandExecute()
        {
            if (SelectedCollection.Count == 0)
            {
                return;
            }

            // No cancel callback is passed, so the lockout dialogs offer only issue or remove.
            // Removing clears the tools from the selection without finishing.
            IssueCheckStatusLockoutVM.HandleCheckForIssuedLockOutStatus(SelectedCollection.ToList(), mFullToolList, mDeviceInfo, () =>
            {
                base.FinishCommandExecute();
            }, (List<ToolDisplay> lockedOutTools) =>
            {
                foreach (ToolDisplay tool in lockedOutTools)
                {
                    ClearCommandExecute(tool);
                }
            }, null);
        }

        protected override void OnProcessedScanWillSelect()
        {
            Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ToolOn, null));
        }
    }
}
