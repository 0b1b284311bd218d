/*
 * Walks through a list of tools one at a time in an overlay so a status can be assigned to each.
 * The constructor snapshots the tools, reuses or builds a ToolDisplayCache, wires the forward,
 * backward and cancel commands, and selects the first tool. Each selection loads the employee's
 * combined permissions at that tool's home location. It then retargets the shared
 * ToolChangeStatusVM and ID card, and registers a change callback that refreshes the status view.
 * Moving forward from the last tool calls the callback with true and finishes; cancelling calls it
 * with false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Database.DisplayClasses;
using Database.Update;
using GuiShared;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools.InProcess
{
    public class ToolStatusAssignToListVM : AbstractOverlayVM
    {
        private readonly List<ToolDisplay> mTools;
        private readonly ToolDisplayCache mToolDisplayCache;
        private readonly Action<bool> mCallback;

        public ToolStatusAssignToListVM(
            IEnumerable<ToolDisplay> tools,
            IDisplayManagerInfo info,
            ToolDisplayCache toolDisplayCache,
            Action<bool> callback)
            : base(info)
        {
            mToolDisplayCache = toolDisplayCache;
            mCallback = callback;
            // With no cache supplied, a connection is opened only long enough to build one.
            if (toolDisplayCache == null)
            {
                using (var conn = Database.DalFactory.GetDbConnection(info.DbConnectionString))
                {
                    conn.Open();
                    mToolDisplayCache = new ToolDisplayCache(conn, info.UserDefinedFieldCache);
                }
            }
            else
            {
                mToolDisplayCache = toolDisplayCache;
            }

            // The tools are copied once, so TotalToolNumber stays fixed for the overlay's
            // lifetime.
            mTools = tools.ToList();
            TotalToolNumber = mTools.Count;
            MoveForwardCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolStatusAssignToListVM_MoveForward, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => true, ExecuteDelegate = x => MoveForwardCommandExecute()
            };

            MoveBackwardCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolStatusAssignToListVM_MoveBackward, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => MoveBackwardCommandCanExecute(), ExecuteDelegate = x => MoveBackwardCommandExecute()
            };

            CancelCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ToolStatusAssignToListVM_Cancel, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => true, ExecuteDelegate = x => CancelCommandExecute()
            };

            IdCard = new ToolIdCardVM(info);
            // The status view and this overlay share one IdCard instance, so selection changes
            // show in both.
            StatusChange = new ToolChangeStatusVM(Info, mToolDisplayCache, IdCard);
            ChangeSelectedTool();
        }

        protected override void OnFinished()
        {
            // This unregisters the refresh callback from the current tool, so the tool no longer
            // refreshes this overlay after it closes.
            SelectedToolDisplay?.ChangedCallbacks.Remove(nameof(ToolStatusAssignToListVM));
            base.OnFinished();
        }

        /// <summary>
        /// One-based position. For example, with 3 tools the values run from 1 to 3 and index
        /// mTools[0..2]; with an empty list no tool is selected.
        /// </summary>
        private int mCurrentToolNumber = 1;
        public int CurrentToolNumber
        {
            get => mCurrentToolNumber;
            set
            {
                mCurrentToolNumber = value;
                OnPropertyChanged(nameof(CurrentToolNumber));
            }
        }

        public int TotalToolNumber { get; }

        private ToolDisplay mSelectedToolDisplay;
        public ToolDisplay SelectedToolDisplay
        {
            get => mSelectedToolDisplay;
            set
            {
                mSelectedToolDisplay = value;
                OnPropertyChanged(nameof(SelectedToolDisplay));
            }
        }

        public ToolChangeStatusVM StatusChange { get; }
        public ToolIdCardVM IdCard { get; }
        #region MoveForwardCommand

        public ICommand MoveForwardCommand { get; }

        private void MoveForwardCommandExecute()
        {
            // Forward from the last tool completes instead of advancing. For example, at 3 of 3 it
            // finishes. With an empty list it finishes on the first press, since 1 >= 0.
            if (CurrentToolNumber >= TotalToolNumber)
            {
                mCallback?.Invoke(true);
                OnFinished();
            }
            else
            {
                CurrentToolNumber++;
            }
            ChangeSelectedTool();
        }

        #endregion

        #region MoveBackwardCommand

        public ICommand MoveBackwardCommand { get; }

        /// <summary>
        /// Going back is disabled at the first tool; the execute method repeats this guard in case
        /// it is called anyway.
        /// </summary>
        private bool MoveBackwardCommandCanExecute() => CurrentToolNumber > 1;

        private void MoveBackwardCommandExecute()
        {
            if (CurrentToolNumber > 1)
            {
                CurrentToolNumber--;
            }
            ChangeSelectedTool();
        }

        #endregion

        private void ChangeSelectedTool()
        {
            // The callback is removed from the previous tool before switching, so only the tool
            // currently shown refreshes the status view. With an empty list, nothing is selected.
            SelectedToolDisplay?.ChangedCallbacks.Remove(nameof(ToolStatusAssignToListVM));
            if (mTools.Count == 0)
            {
                return;
            }
            // Converts the one-based position to an index: position 2 selects mTools[1].
            SelectedToolDisplay = mTools[CurrentToolNumber - 1];
            bool[] permissions;
            using (var conn = Database.DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                conn.Open();
                // Permissions are loaded per tool because they depend on that tool's home
                // location.
                permissions = new ProfileDb(conn, false).GetEmployeeCombinedPermissions(Info.CurrentEmployee.Id, SelectedToolDisplay.ToolInfo.HomeLocationID);
            }

            // The status view is pointed at the new tool and its permissions before its views are
            // rebuilt.
            StatusChange.ChangeTool(SelectedToolDisplay, permissions);
            StatusChange.CreateViews();
            SelectedToolDisplay.ChangedCallbacks.Add(nameof(ToolStatusAssignToListVM), _ => { StatusChange.Refresh(); });
            IdCard.ChangeSelection(SelectedToolDisplay.MasterTool, SelectedToolDisplay.HomeLocationPath);
        }


        public ICommand CancelCommand { get; }

        private void CancelCommandExecute()
        {
            // Cancelling reports false to the caller and closes the overlay without moving on.
            mCallback?.Invoke(false);
            OnFinished();
        }
    }
}
