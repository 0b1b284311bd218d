/*
 * Replaces a device's local master-tool and default-tool ids with the ids supplied by the service.
 * Each row that refers to an old id is moved to the new id, and then the old record is deleted.
 * RemapDevicePartNumbers handles the entries one at a time. For each entry, RemapDevicePartNumber
 * remaps the master tool first and then the default tool. All commands run on the one DbConnection
 * given to the constructor, and no transaction is opened here. If an entry fails, it is logged and
 * the exception is rethrown, so later entries are not processed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Common;
using Database.ChangeLogging;
using Database.Getters;
using Database.UpdateManagers;
using ToolControlSystem;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class DevicePartNumberSyncDb
    {
        private readonly DbConnection mDbConnection;
        private readonly MasterToolDb mMasterToolDb;
        private readonly DefaultToolDb mDefaultToolDb;
        private readonly WcfDefaultToolGetter mDefaultToolGetter;
        private readonly ToolMaintenanceDb mToolMaintenanceDb;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;

        /// <summary>
        /// Built once in the constructor with that moment's UTC time, so every MasterToolUpdater
        /// call made through this instance uses the same LogInfo and timestamp.
        /// </summary>
        private readonly LogInfo mLogInfo;
        /// <summary>
        /// Passed to MasterToolUpdater. None of the SQL below filters by location.
        /// </summary>
        private readonly int mDeviceLocationId;

        public DevicePartNumberSyncDb(DbConnection dbConnection, int deviceLocationId, IUserDefinedFieldCacheProvider udfCache)
        {
            mDbConnection = dbConnection;
            mUdfCache = udfCache;

            mDefaultToolDb = new DefaultToolDb(mDbConnection, false);
            mDefaultToolGetter = new WcfDefaultToolGetter(mDbConnection);
            mToolMaintenanceDb = new ToolMaintenanceDb(mDbConnection, false);

            mLogInfo = new LogInfo(mDbConnection, -1, DateTime.UtcNow);

            mDeviceLocationId = deviceLocationId;
            mMasterToolDb = new MasterToolDb(mDbConnection, false, mUdfCache);
        }

        /// <summary>
        /// Processes entries in order and stops at the first failure. The failing entry's LogInfo
        /// text and the exception are logged before rethrowing. An empty sequence does nothing.
        /// </summary>
        public void RemapDevicePartNumbers(IEnumerable<WcfDevicePartNumberSyncInfo> remapInfoList)
        {
            foreach (var remapInfo in remapInfoList)
            {
                try
                {
                    RemapDevicePartNumber(remapInfo);
                }
                catch (Exception ex)
                {
                    Log.Write("Failed to execute remap " + remapInfo.LogInfo());
                    Log.Write(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// The old master id is read from the device's own default tool record (MasterIdDefault),
        /// not from the update. RemapMasterTool also rewrites DefaultTools.MasterIdDefault, so it
        /// runs before RemapDefaultTool re-keys that default tool.
        /// </summary>
        public void RemapDevicePartNumber(WcfDevicePartNumberSyncInfo remapInfo)
        {
            RemapMasterTool(remapInfo.DeviceDefaultTool.MasterIdDefault, remapInfo.MasterToolUpdate);
            RemapDefaultTool(remapInfo.DeviceDefaultTool.Id, remapInfo.ServiceDefaultTool);
        }

        /// <summary>
        /// Does nothing when the old and new ids are equal. Otherwise, with old 12 and new 40,
        /// every Pockets, parent-child, Tools, DefaultTools, MasterToolsData, ToolQuantityMonitors
        /// and certification row holding 12 is changed to 40, and master tool 12 is deleted at the
        /// end.
        /// </summary>
        public void RemapMasterTool(int oldMasterToolId, WcfMasterToolUpdate MasterToolUpdate)
        {
            int newMasterToolId = MasterToolUpdate.Id;
            if(oldMasterToolId != newMasterToolId)
            {
                // Writes the service's master tool record through MasterToolUpdater before any
                // reference is moved to its id.
                new MasterToolUpdater(new List<WcfMasterToolUpdate>() { MasterToolUpdate }, mDeviceLocationId, mUdfCache, false).ManageUpdate(mLogInfo);

                using (var command = DalFactory.GetDbCommand("UPDATE Pockets SET MasterToolID = @newMasterToolID WHERE MasterToolID = @oldMasterToolID", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@newMasterToolID", SqlDbType.Int, newMasterToolId));
                    command.Parameters.Add(DalFactory.GetDbParameter("@oldMasterToolID", SqlDbType.Int, oldMasterToolId));
                    command.ExecuteNonQuery();
                }

                // Parent-child links are repointed on the parent side here and on the child side
                // in the next statement, so links in either direction follow the new id.
                using (var command = DalFactory.GetDbCommand(@"UPDATE MasterToolsParentChild SET ParentId = @newMasterToolID WHERE ParentId = @oldMasterToolID", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@newMasterToolID", SqlDbType.Int, newMasterToolId));
                    command.Parameters.Add(DalFactory.GetDbParameter("@oldMasterToolID", SqlDbType.Int, oldMasterToolId));
                    command.ExecuteNonQuery();
                }

                using (var command = DalFactory.GetDbCommand(@"UPDATE MasterToolsParentChild SET ChildId = @newMasterToolID WHERE ChildId = @oldMasterToolID", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@newMasterToolID", SqlDbType.Int, newMasterToolId));
                    command.Parameters.Add(DalFactory.GetDbParameter("@oldMasterToolID", SqlDbType.Int, oldMasterToolId));
                    command.ExecuteNonQuery();
                }

                // Removes tool maintenance rows tied to the old master tool's MasterMaintenance
                // entries. This must run before MasterMaintenance rows for the old id are deleted
                // further down, because the subquery joins through them.
                using (var command = DalFactory.GetDbCommand(
                    @"DELETE FROM ToolMaintenance
                WHERE MasterMaintenanceID IN (
                SELECT MasterMaintenanceID FROM ToolMaintenance tm
                INNER JOIN MasterMaintenance mm ON tm.MasterMaintenanceID = mm.ID
                WHERE mm.MasterToolID = @oldMasterToolID)", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@oldMasterToolID", SqlDbType.Int, oldMasterToolId));
                    command.ExecuteNonQuery();
                }
                // A null MasterMaintenances list skips recreating maintenance. The rows deleted
                // above stay deleted.
                if (MasterToolUpdate.MasterMaintenances != null)
                {
                    foreach (var MasterMaintenance in MasterToolUpdate.MasterMaintenances)
                    {
                        // The old id is passed on purpose: at this point Tools rows still carry
                        // the old MasterToolID, because they are repointed only in the next
                        // statement.
                        mToolMaintenanceDb.AddForAllMasterToolInstances(MasterMaintenance.ConvertToNewToolMaintenance(), oldMasterToolId);
                    }
                }

                using (var command = DalFactory.GetDbCommand("UPDATE Tools SET MasterToolID = @newMasterToolID WHERE MasterToolID = @oldMasterToolID", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@newMasterToolID", SqlDbType.Int, newMasterToolId));
                    command.Parameters.Add(DalFactory.GetDbParameter("@oldMasterToolID", SqlDbType.Int, oldMasterToolId));
                    command.ExecuteNonQuery();
                }

                using (var command = DalFactory.GetDbCommand("UPDATE DefaultTools SET MasterIdDefault = @newMasterToolID WHERE MasterIdDefault = @oldMasterToolID", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@newMasterToolID", SqlDbType.Int, newMasterToolId));
                    command.Parameters.Add(DalFactory.GetDbParameter("@oldMasterToolID", SqlDbType.Int, oldMasterToolId));
                    command.ExecuteNonQuery();
                }

                // Only safe after the dependent ToolMaintenance rows were deleted above.
                using (var command = DalFactory.GetDbCommand(@"DELETE FROM MasterMaintenance WHERE MasterToolID = @oldMasterToolID", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@oldMasterToolID", SqlDbType.Int, oldMasterToolId));
                    command.ExecuteNonQuery();
                }

                using (var command = DalFactory.GetDbCommand(@"UPDATE MasterToolsData SET MasterToolID = @newMasterToolID WHERE MasterToolID = @oldMasterToolID", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@newMasterToolID", SqlDbType.Int, newMasterToolId));
                    command.Parameters.Add(DalFactory.GetDbParameter("@oldMasterToolID", SqlDbType.Int, oldMasterToolId));
                    command.ExecuteNonQuery();
                }

                using (var command = DalFactory.GetDbCommand(@"UPDATE ToolQuantityMonitors SET MasterToolID = @newMasterToolID WHERE MasterToolID = @oldMasterToolID", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@newMasterToolID", SqlDbType.Int, newMasterToolId));
                    command.Parameters.Add(DalFactory.GetDbParameter("@oldMasterToolID", SqlDbType.Int, oldMasterToolId));
                    command.ExecuteNonQuery();
                }

                using (var command = DalFactory.GetDbCommand(@"UPDATE MasterTools_Certifications SET MasterToolID = @newMasterToolID WHERE MasterToolID = @oldMasterToolID", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@newMasterToolID", SqlDbType.Int, newMasterToolId));
                    command.Parameters.Add(DalFactory.GetDbParameter("@oldMasterToolID", SqlDbType.Int, oldMasterToolId));
                    command.ExecuteNonQuery();
                }

                // Runs last, after all listed references have been moved off the old id.
                mMasterToolDb.Delete(oldMasterToolId);
            }
        }


        /// <summary>
        /// Does nothing when the ids match. Otherwise the service's default tool is inserted only
        /// if no row with its id exists yet. Tools are then moved to it, and the old default tool
        /// is deleted. For example, with old 5 and new 9, Tools rows with DefaultToolID 5 become 9
        /// and row 5 is removed.
        /// </summary>
        public void RemapDefaultTool(int oldDefaultToolId, WcfDefaultTool DefaultToolUpdate)
        {
            int newDefaultToolId = DefaultToolUpdate.Id;
            if (oldDefaultToolId != newDefaultToolId)
            {
                // An existing row with the new id is not overwritten.
                if(mDefaultToolGetter.GetByPrimaryKey(newDefaultToolId) == null)
                {
                    mDefaultToolDb.Add(DefaultToolUpdate);
                }

                using (var command = DalFactory.GetDbCommand("UPDATE Tools SET DefaultToolID = @newDefaultToolID WHERE DefaultToolID = @oldDefaultToolID", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@newDefaultToolID", SqlDbType.Int, newDefaultToolId));
                    command.Parameters.Add(DalFactory.GetDbParameter("@oldDefaultToolID", SqlDbType.Int, oldDefaultToolId));
                    command.ExecuteNonQuery();
                }

                mDefaultToolDb.Delete(oldDefaultToolId);
            }
        }

    }
}
