/*
 * Edits tool quantity monitors for one master tool within the current location. Monitors load
 * through DbSyncer only when a stream interface exists; otherwise the list is empty.
 * ChangeSelection stores the tool id, and CreateNew resets it to -1. Add opens a location picker
 * scoped to the current location and passes the picked location id together with the stored tool
 * id. AddCommandCanExecute also queries the database for the employee's permissions.
 */
using Common;
using GuiShared;
using GuiShared.ServiceInterface;
using Database;
using Database.Update;
using GuiShared.ViewModels;
using System.Collections.Generic;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.ToolQuantityMonitors
{
    public class MasterToolQuantityMonitorEditorVM : AbstractToolQuantityMonitorEditorVM
    {
        private int mMasterToolId;


        /// <summary>
        /// A get-only auto-property with no initializer and no assignment here, so this editor
        /// reports false.
        /// </summary>
        public override bool ShowMasterToolColumns
        {
            get;
        }

        public MasterToolQuantityMonitorEditorVM(IDisplayManagerInfo info) : base(info) {}

        protected override List<WcfToolQuantityMonitor> GetItems(int id)
        {
            // Without a stream interface no sync is attempted and the editor shows an empty list.
            if (mInfo.StreamInterface != null)
                return new DbSyncer(mInfo).SyncToolQuantityMonitors(mInfo.CurrentLocation.Id, id);
            return new List<WcfToolQuantityMonitor>();
        }


        public override void ChangeSelection(int id, bool[] permissions)
        {
            mMasterToolId = id;
            base.ChangeSelection(id, permissions);
        }
        public override void CreateNew(int locationId, bool[] permissions)
        {
            // Setting -1 makes AddCommandCanExecute return false whatever the permissions are.
            mMasterToolId = -1;
            base.CreateNew(locationId, permissions);
        }


        protected override void AddCommandExecute()
        {
            // The picker is limited to the current location. A null pick passes a null location id
            // with the stored tool id.
            new ToolQuantityMonitorLocationPickerVM(mInfo, mInfo.CurrentLocation.Id, (x) => 
                OnNewSelectionPicked(x?.Id, mMasterToolId)).Launch();
        }


        protected override bool AddCommandCanExecute()
        {
            // A new connection is opened and disposed on every can-execute query, so Add's enabled
            // state reflects the database each time it is evaluated.
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                var permissionUpdate = new LocationTreeDb(dbConnection);
                // Two permission flags are combined into one mask for the current employee. How
                // the mask is tested is up to PermissionCheck.
                var hasPermission = permissionUpdate.PermissionCheck(mInfo.CurrentEmployee.Id, Permissions.LocationToolControlAccess | Permissions.EditToolQuantityMonitors);

                // Both the permission result and a real tool selection are required. A tool id of
                // -1, as set by CreateNew, disables Add.
                return hasPermission && mMasterToolId != -1;
            }
        }
    }
}
