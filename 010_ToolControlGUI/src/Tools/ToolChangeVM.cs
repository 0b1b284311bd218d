using System;
using System.Data.Common;
using Common;
using Database;
using Database.DisplayClasses;
using Database.Getters;
using Database.Update;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// Editor of one tool instance: the tool shown (SelectedToolDisplay) with its id card, its
    /// statuses and the tab shown, the permissions of the session employee at the tool's home
    /// location, and saving the tool's changes.
    /// </summary>
    public class ToolChangeVM : NotifyPropertyChangedBase, IDisposable
    {
        #region DataMembers
        protected readonly IDisplayManagerInfo mInfo;
        private readonly WcfEmployee mSessionEmployee;

        /// <summary>
        /// The session employee's permissions at the tool's home location; null while no tool is shown.
        /// </summary>
        protected bool[] mPermissions;

        private ToolDisplay mSelectedToolDisplay;
        private bool mCanEditInfo;
        private bool mStatusTabSelected;
        private bool mMaintenanceTabSelected;
        private bool mIssuedTabSelected;
        #endregion

        public ToolChangeVM(IDisplayManagerInfo info, WcfEmployee sessionEmployee, bool searchInstance = true, bool showMaintenanceTab = true,
            bool statusEditOnly = false, bool initiallySelectStatusTab = false)
        {
            mInfo = info;
            mSessionEmployee = sessionEmployee;
            SearchInstance = searchInstance;
            ShowMaintenanceTab = showMaintenanceTab;
            StatusEditOnly = statusEditOnly;
            mStatusTabSelected = initiallySelectStatusTab;

            ToolDisplayCache cache;
            using (DbConnection connection = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                connection.Open();
                cache = new ToolDisplayCache(connection, info.UserDefinedFieldCache);
            }
            IdCard = new ToolIdCardVM(info);
            StatusChange = new ToolChangeStatusVM(info, cache, IdCard);
        }

        #region Properties
        public IDisplayManagerInfo Info => mInfo;

        public ToolIdCardVM IdCard { get; }

        public ToolChangeStatusVM StatusChange { get; }

        /// <summary>
        /// Other instances of the tool may be looked for from the editor.
        /// </summary>
        public bool SearchInstance { get; }

        public bool ShowMaintenanceTab { get; }

        /// <summary>
        /// Only the statuses may be edited, not the tool's information.
        /// </summary>
        public bool StatusEditOnly { get; }

        public ToolDisplay SelectedToolDisplay
        {
            get { return mSelectedToolDisplay; }
            private set
            {
                mSelectedToolDisplay = value;
                OnPropertyChanged(nameof(SelectedToolDisplay));
            }
        }

        /// <summary>
        /// The session employee may edit the tool's information.
        /// </summary>
        public bool CanEditInfo
        {
            get { return mCanEditInfo; }
            private set
            {
                mCanEditInfo = value;
                OnPropertyChanged(nameof(CanEditInfo));
            }
        }

        /// <summary>
        /// Set when this client asked for the tool's responsibility to move to another location,
        /// so the tool leaving this device is expected.
        /// </summary>
        public bool ToolResponsibilityTransferRequested { get; set; }

        public bool StatusTabSelected
        {
            get { return mStatusTabSelected; }
            set
            {
                mStatusTabSelected = value;
                OnPropertyChanged(nameof(StatusTabSelected));
            }
        }

        public bool MaintenanceTabSelected
        {
            get { return mMaintenanceTabSelected; }
            set
            {
                mMaintenanceTabSelected = value;
                OnPropertyChanged(nameof(MaintenanceTabSelected));
            }
        }

        public bool IssuedTabSelected
        {
            get { return mIssuedTabSelected; }
            set
            {
                mIssuedTabSelected = value;
                OnPropertyChanged(nameof(IssuedTabSelected));
            }
        }
        #endregion

        #region Tool shown
        /// <summary>
        /// Shows the given tool (null shows none) with the session employee's permissions at its
        /// home location.
        /// </summary>
        public virtual void SelectedToolChanged(ToolDisplay tool)
        {
            mPermissions = null;
            if (tool != null)
            {
                using (DbConnection connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    connection.Open();
                    mPermissions = new ProfileDb(connection, false).GetEmployeeCombinedPermissions(mSessionEmployee.Id, tool.ToolInfo.HomeLocationID);
                }
            }
            ToolResponsibilityTransferRequested = false;
            SelectedToolDisplay = tool;
            CanEditInfo = !StatusEditOnly && mPermissions != null && mPermissions[(int)Permissions.ToolCanEditInfo];
            StatusChange.ChangeTool(tool, mPermissions);
            if (tool != null)
                IdCard.ChangeSelection(tool, null);
            else
                IdCard.ChangeSelectionId(-1);
        }

        /// <summary>
        /// The tool shown was changed: the view reads it again.
        /// </summary>
        public void Refresh()
        {
            OnPropertyChanged(nameof(SelectedToolDisplay));
            OnPropertyChanged(nameof(CanEditInfo));
        }
        #endregion

        /// <summary>
        /// Saves the tool's changes: to the service for the tool's device, and to this client's
        /// database.
        /// </summary>
        public void ExecuteChangeUpdater(WcfToolChangeUpdate update)
        {
            int? localInventoryId;
            using (DbConnection connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                localInventoryId = new WcfDeviceGetter(connection).GetForCurrentDevice()?.InventoryLocationId;
            }
            ToolChangeUpdaterFactory.ExecuteUpdater(mInfo, update, SelectedToolDisplay.ToolInfo.DeviceLocationID, localInventoryId);
        }

        public virtual void Dispose()
        {
            IdCard.Dispose();
        }
    }
}
