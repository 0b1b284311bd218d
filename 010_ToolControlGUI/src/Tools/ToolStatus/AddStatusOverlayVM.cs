/*
 * Lets the user add and remove statuses on the tool that a ToolChangeStatusVM currently holds, and
 * then finish, undo or close the overlay. The constructor records the ids of the statuses active
 * at opening, and undo restores exactly that set. The save-mode flag decides which buttons work:
 * in save mode Save and Close are offered and Undo only after a change; otherwise Ok and Undo are
 * always offered. A ToolUpdateEvent subscription, dropped in OnFinished, hard-cancels the overlay
 * when the update names the selected tool.
 */
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Diagnostics;
using static GuiShared.Events;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.ToolStatus
{
    public class AddStatusOverlayVM : AbstractOverlayVM
    {
        private bool mSaveMode;
        /// <summary>
        /// Filled once in the constructor and never changed afterwards, so undo always returns to
        /// the state at opening.
        /// </summary>
        private readonly List<int> mStartingActiveStatusIds;

        public ToolChangeStatusVM StatusChange { get; }

        public ToolIdCardVM ToolIdCard { get; }

        public AddStatusOverlayVM(IDisplayManagerInfo info, ToolChangeStatusVM statusChangeVM, ToolIdCardVM toolIdCard, bool saveMode, System.Action<OverlayFinishTypes> onFinishedCallback = null) :
            base(info, 0, onFinishedCallback)
        {
            // This reads ToolStatusesCollection, which comes from SelectedToolDisplay, so a tool
            // must already be selected on the status view model.
            mStartingActiveStatusIds = statusChangeVM.ToolStatusesCollection.Where(ts => ts.IsActive).Select(ts => ts.StatusType.Id).ToList();
            StatusChange = statusChangeVM;
            ToolIdCard = toolIdCard;
            mSaveMode = saveMode;

            SaveChangesCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.AddStatusOverlay_SaveChanges, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = (x) => { return SaveChangesCommandsCanExecute(); },
                ExecuteDelegate = (x) => { SaveChangesCommandExecute(); }
            };

            OkChangesCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.AddStatusOverlay_OkChanges, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = (x) => { return OkChangesCommandsCanExecute(); },
                ExecuteDelegate = (x) => { OkChangesCommandExecute(); }
            };

            UndoChangesCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.AddStatusOverlay_UndoChanges, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = (x) => { return UndoChangesCommandsCanExecute(); },
                ExecuteDelegate = (x) => { UndoChangesCommandExecute(); }
            };

            CloseCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.AddStatusOverlay_Close, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = (x) => { return CloseCommandsCanExecute(); },
                ExecuteDelegate = (x) => { CloseCommandExecute(); }
            };

            // The handler runs on the UI thread; OnFinished removes it.
            Info.EventManager.GetEvent<ToolUpdateEvent>().Subscribe(OnToolUpdateEvent, ThreadOption.UIThread, true);
        }

        protected override void OnFinished()
        {
            // Unsubscribes before the base finish runs, so a late tool update cannot act on an
            // overlay that is closing.
            Info.EventManager.GetEvent<ToolUpdateEvent>().Unsubscribe(OnToolUpdateEvent);
            base.OnFinished();
        }

        private void OnToolUpdateEvent(object item)
        {
            // Any payload that is not a List<int> gives null and is ignored. For example, payload
            // [5, 9] with selected tool id 9 cancels; [5] does not.
            if ((item as List<int>)?.Contains(StatusChange.SelectedToolDisplay.Id) == true)
            {
                HardCancel();
            }
        }

        public ICommand SaveChangesCommand { get; }

        private void SaveChangesCommandExecute()
        {
            // Save does nothing itself beyond OnFinished; Ok does the same.
            OnFinished();
        }

        private bool SaveChangesCommandsCanExecute()
        {
            // Save needs both save mode and a changed tool display.
            return mSaveMode && StatusChange.SelectedToolDisplay.IsChanged;
        }

        public ICommand OkChangesCommand { get; }

        private void OkChangesCommandExecute()
        {
            OnFinished();
        }

        private bool OkChangesCommandsCanExecute()
        {
            return !mSaveMode;
        }

        public ICommand UndoChangesCommand { get; }

        private bool UndoChangesCommandsCanExecute()
        {
            // Outside save mode undo is always allowed; in save mode, only once the tool display
            // reports a change.
            return !mSaveMode || StatusChange.SelectedToolDisplay.IsChanged;
        }

        private void UndoChangesCommandExecute()
        {
            // A list copy taken before any change, walked instead of the live collection, which
            // the calls below may alter.
            List<ToolStatusDisplay> statusListCopy = StatusChange.ToolStatusesCollection.ToList();
            // First pass: each id active at opening is paired with its current display, or with
            // null when none exists.
            mStartingActiveStatusIds
                .Select(id => (id, statusListCopy.FirstOrDefault(s => s.StatusType.Id == id)))
                .ToList()
                .ForEach(x =>
                {
                    // Reactivates when the display is missing or inactive, keeping that display's
                    // employee if there is one. For example, snapshot {3} with status 3 now
                    // inactive calls ActivateStatus(3, its employee).
                    if (x.Item2?.IsActive != true)
                    {
                        // Status was originally active and is now inactive
                        StatusChange.SelectedToolDisplay.ActivateStatus((ToolStatuses)x.id, x.Item2?.Employee);
                    }
                });
            // Second pass clears every status active now but absent from the snapshot; statuses
            // active in both are left as they are.
            statusListCopy.Where(s => s.IsActive && !mStartingActiveStatusIds.Contains(s.StatusType.Id)).ToList().ForEach(s =>
            {
                // Status was originally inactive and is now active (regardless of state of status data)
                s.Clear();
            });
        }

        public ICommand CloseCommand { get; }

        private bool CloseCommandsCanExecute()
        {
            // Outside save mode the overlay ends through Ok instead.
            return mSaveMode;
        }

        private void CloseCommandExecute()
        {
            // Unsaved changes are the same condition that enables Save.
            if (SaveChangesCommandsCanExecute())
            {
                Log.Write("Unsaved changes, asking user to confirm close");

                new DialogUnsavedChangesVM(Info, (saveChanges) =>
                {
                    // The dialog result is a nullable bool: true saves, false discards through
                    // HardCancel, and null keeps the overlay open.
                    if (saveChanges == true)
                    {
                        Log.Write("User selected save changes");
                        SaveChangesCommandExecute();
                    }
                    else if (saveChanges == false)
                    {
                        Log.Write("User selected discard changes");
                        HardCancel();
                    }
                    else
                    {
                        Log.Write("User selected return to screen");
                    }
                }).Launch();
            }
            else
            {
                // With nothing to save, closing cancels at once without asking.
                HardCancel();
            }
        }
    }
}
