/*
 * Lets the user pick statuses to attach to a bag inside an overlay, reusing the base tool-status
 * control but with its add, diagnostics and edit commands disabled. Picking a status type
 * activates it in a private collection that the view sees through a read-only wrapper. Statuses
 * deleted later are removed from that collection and the view is refreshed. Finishing hands the
 * active status types to the caller's callback, and cancelling hands it null.
 */
using ToolControlSystem.Enums;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

using GuiShared;
using ToolControlOperations;
using ToolControlSystem.Wcf;
using Database.DisplayClasses;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlGUI.Tools.DisplayClasses;

namespace ToolControlDevice.Hardware.LockerHub.Pickup
{
    public class BagStatusSelectVM : AbstractToolStatusControlVM, IStandardOverlayContent
    {
        private readonly Action<IEnumerable<WcfStatusType>> mFinishedCallback;

        private readonly ObservableCollectionRange<ToolStatusDisplay> mToolStatusesSource;
        public override ReadOnlyObservableCollection<ToolStatusDisplay> ToolStatusesCollection { get; }

        public event Action UpdateInfoRequested;

        public BagStatusSelectVM(IDisplayManagerInfo info, ToolDisplayCache infoCache, bool[] userPermissions, Action<IEnumerable<WcfStatusType>> finishedCallback)
            : base(info, infoCache.StatusTypes)
        {
            mFinishedCallback = finishedCallback;

            mPermissions = userPermissions;

            // Each of these commands can never execute and does nothing, so the base view's
            // matching buttons stay inert.
            AddStatusCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.BagStatusSelect_AddStatusCommand) { CanExecuteDelegate = o => false, ExecuteDelegate = o => {} };
            DiagnosticsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.BagStatusSelect_DiagnosticsCommand) { CanExecuteDelegate = o => false, ExecuteDelegate = o => {} };
            EditCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.BagStatusSelect_EditCommand) { CanExecuteDelegate = o => false, ExecuteDelegate = o => {} };

            // Setup the base tool status data
            mToolStatusesSource = new ObservableCollectionRange<ToolStatusDisplay>();
            // The read-only wrapper tracks mToolStatusesSource, so adds and removals made through
            // ActivateStatus or ToolStatusChanged show up in the view.
            ToolStatusesCollection = new ReadOnlyObservableCollection<ToolStatusDisplay>(mToolStatusesSource);
            CreateToolStatusesCollectionViewSource();
            CreateAvailableStatusTypesCollectionView();
        }

        /// <summary>
        /// Passed to ActivateStatus as its change callback. A deleted entry is removed here, and
        /// the view is refreshed on every change.
        /// </summary>
        private void ToolStatusChanged(ToolStatusDisplay toolStatus)
        {
            // A null argument fails the `== true` test, so nothing is removed but Refresh still
            // runs.
            if (toolStatus?.IsDeleted == true)
            {
                mToolStatusesSource.Remove(toolStatus);
            }
            Refresh();
        }

        protected override bool GetStatusPermission(int statusId)
        {
            // Only the first element of the permission tuple decides whether a status may be used
            // here.
            return GetStatusPermissions(statusId).Item1;
        }

        protected override void OnStatusTypeSelected(ToolControlSystem.Interfaces.IScreenObject screenObjectDisplay)
        {
            int statusId = screenObjectDisplay.Id;

            // The selected screen object's Id is cast straight to ToolStatuses, so it must match a
            // value of that enum.
            mToolStatusesSource.ActivateStatus((ToolControlSystem.Enums.ToolStatuses)statusId, -1, mStatusTypes, ToolStatusChanged,
                mInfo.CurrentEmployee);
        }

        public override ICommand AddStatusCommand { get; }
        public override ICommand DiagnosticsCommand { get; }
        public override ICommand EditCommand { get; }

        #region IStandardOverlayContent

        public bool FinishRequest()
        {
            // The query is deferred, so the callback sees whichever statuses are active when it
            // enumerates the sequence. With no active statuses it gets an empty sequence, not
            // null.
            mFinishedCallback?.Invoke(from ts in mToolStatusesSource
                                      where ts.IsActive
                                      select ts.StatusType);
            return true;
        }

        public bool CancelRequest()
        {
            // Null tells the caller the user cancelled, unlike an empty selection from
            // FinishRequest.
            mFinishedCallback?.Invoke(null);
            return true;
        }

        public void Dispose()
        {
        }

        public bool CanFinish => true;
        public bool CanCancel => true;

        #endregion
    }
}
