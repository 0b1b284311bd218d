/*
 * Overlay view model for editing one tool maintenance. CanEditInfo starts true and gates both
 * Finish and the maintenance-now command. Cancel reloads the stored maintenance from the database
 * by tool id and master maintenance id and restores the display before the base cancel runs. The
 * maintenance-now action runs at most once per overlay instance.
 */
using System.Windows.Input;
using Database;
using Database.Getters;
using GuiShared;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlGUI.Shared;

namespace ToolControlGUI.Tools.ToolMaintenances
{
    public class ToolMaintenanceOverlayVM : AbstractStandardDeviceOverlayVM
    {
        /// <summary>
        /// Set on the first maintenance-now execution and never cleared in this class, so later
        /// executions do nothing.
        /// </summary>
        private bool mMaintenancePending;
        private bool mCanEditInfo;

        public ToolMaintenanceDisplay ToolMaintenance { get; set; }

        public bool CanEditInfo
        {
            get { return mCanEditInfo; }
            set
            {
                if (mCanEditInfo != value)
                {
                    mCanEditInfo = value;
                    OnPropertyChanged(nameof(CanEditInfo));
                }
            }
        }

        public ICommand MaintenanceNowCommand { get; }

        public ToolMaintenanceOverlayVM(IDisplayManagerInfo info, ToolMaintenanceDisplay toolMaintenance)
            : base(toolMaintenance.MaintenanceType, info)
        {
            ToolMaintenance = toolMaintenance;
            CanEditInfo = true;
            // CanExecute reads CanEditInfo, so the command is disabled whenever editing is.
            MaintenanceNowCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DeviceUI, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => CanEditInfo,
                ExecuteDelegate = x => { MaintenanceNowCommandExecute(); },
            };
        }

        protected override bool FinishCommandCanExecute()
        {
            return CanEditInfo;
        }

        protected override void FinishCommandExecute()
        {
            OnFinished();
        }


        protected override void CancelCommandExecute()
        {
            // The connection lives only for the lookup and restore and is disposed by the using
            // block before the base cancel runs.
            using (var conn = DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                conn.Open();
                var wcfToolMaintenance = new WcfToolMaintenanceGetter(conn).GetByToolIdAndMasterMaintenanceId(
                    ToolMaintenance.ToolMaintenance.ToolId, ToolMaintenance.ToolMaintenance.MasterMaintenanceId);
                // Restoring first puts the stored values back into the shared display object,
                // discarding the edits before the base cancellation proceeds.
                ToolMaintenance.Restore(wcfToolMaintenance);
            }

            base.CancelCommandExecute();
        }

        private void MaintenanceNowCommandExecute()
        {
            if (!mMaintenancePending)
            {
                mMaintenancePending = true;
                ToolMaintenance.MaintenanceNow();
            }
        }
        
        protected override void OnFinished()
        {
            base.OnFinished();
        }
    }
}
