/*
 * Moves tool-related data between a device's local ids and the ids assigned by the service. The
 * read methods build sync payloads. Drawer data carries each pocket's current local ids, tools
 * with local ids are sent up, and tools with non-local ids are sent down with a newly chosen local
 * id. The remap methods take entries that pair a local id with a service-side record. For each
 * pair they make sure the new record exists, move every referencing row to the new id, and then
 * delete the old record. Every command uses the one shared connection, and any failed entry is
 * logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Common;
using Database.ChangeLogging;
using Database.Getters;
using Database.UpdateManagers;
using ToolControlSystem;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class DeviceToolSyncDb
    {
        private readonly RoiDb mRoiDb;
        private readonly WcfRoiGetter mRoiGetter;
        private readonly PocketsDb mPocketDb;
        private readonly WcfPocketGetter mPocketGetter;
        private readonly ToolsDb mToolDb;
        private readonly WcfToolGetter mToolGetter;
        private readonly ToolStatusDb mStatusDb;
        private readonly WcfToolStatusGetter mToolStatusGetter;
        private readonly ToolMaintenanceDb mToolMaintenanceDb;
        private readonly WcfToolMaintenanceGetter mToolMaintenanceGetter;
        private readonly IssuedToolDb mIssuedToolDb;
        private readonly ToolsParentChildDb mKitDb;
        private readonly WcfToolsParentChildGetter mToolParentChildGetter;
        private readonly PendingUpdateDb mPendingUpdateDb;

        private readonly LogInfo mLogInfo;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;
        private readonly DbConnection mDbConnection;

        public DeviceToolSyncDb(DbConnection dbConnection, int employeeId, IUserDefinedFieldCacheProvider udfCache)
        {
            mDbConnection = dbConnection;
            mUdfCache = udfCache;

            mRoiDb = new RoiDb(mDbConnection, false);
            mRoiGetter = new WcfRoiGetter(mDbConnection);
            mPocketDb = new PocketsDb(mDbConnection, false);
            mPocketGetter = new WcfPocketGetter(mDbConnection);
            mToolDb = new ToolsDb(mDbConnection, false);
            mToolGetter = new WcfToolGetter(mDbConnection);
            mStatusDb = new ToolStatusDb(mDbConnection);
            mToolStatusGetter = new WcfToolStatusGetter(mDbConnection);
            mToolMaintenanceDb = new ToolMaintenanceDb(mDbConnection, false);
            mToolMaintenanceGetter = new WcfToolMaintenanceGetter(mDbConnection);
            mIssuedToolDb = new IssuedToolDb(mDbConnection);
            mKitDb = new ToolsParentChildDb(mDbConnection);
            mToolParentChildGetter = new WcfToolsParentChildGetter(mDbConnection);
            mPendingUpdateDb = new PendingUpdateDb(mDbConnection);

            // The employee id and construction-time UTC timestamp are fixed here and reused for
            // every ToolUpdater call made through this instance.
            mLogInfo = new LogInfo(mDbConnection, employeeId, DateTime.UtcNow);
        }

        /// <summary>
        /// Builds one sync entry per pocket in the drawer at that location. Each entry records the
        /// current pocket, ROI and tool ids as Local*ID. RemapPocket later compares those against
        /// the ids the service sends back.
        /// </summary>
        public WcfDeviceDrawerSyncInfo GetDrawerSyncInfoForService(int drawer, int deviceLocationId)
        {
            var pocketSyncInfoList = new List<WcfPocketSyncData>();
            foreach (var pocket in mPocketGetter.FilterByDrawerAndDeviceLocation(drawer, deviceLocationId))
            {
                var roi = mRoiGetter.GetByPrimaryKey(pocket.ROIID);
                var tool = mToolGetter.GetByPocketId(pocket.ID);

                pocketSyncInfoList.Add(new WcfPocketSyncData
                {
                    Pocket = pocket,
                    LocalPocketID = pocket.ID,
                    Roi = roi,
                    LocalRoiID = roi.ID,
                    LocalToolID = tool.ID
                });
            }

            return new WcfDeviceDrawerSyncInfo
            {
                Drawer = drawer,
                DeviceLocationID = deviceLocationId,
                PalletInfo = new WcfPalletGetter(mDbConnection).FilterByDrawerNumber(drawer),
                PocketInfo = pocketSyncInfoList,
                DrawerData = new DrawerDataDb(mDbConnection).GetByDrawerNumber(drawer)
            };
        }

        /// <summary>
        /// ToolID and Tool.ID start equal here. The receiver changes Tool.ID when it assigns its
        /// own id, and RemapTool treats the difference as a remap.
        /// </summary>
        public List<WcfToolUpdate> GetToolSyncInfoForService()
        {
            var toolUpdateInfo = new List<WcfToolUpdate>();
            foreach (var tool in mToolGetter.FilterByLocalId())
            {
                toolUpdateInfo.Add(new WcfToolUpdate
                {
                    ToolID = tool.ID,
                    Tool = tool,
                });
            }

            return toolUpdateInfo;
        }

        /// <summary>
        /// Lazy iterator, so nothing runs until the result is enumerated. ToolID keeps the current
        /// id, while the Tool object, which is the same instance returned by the getter, is given a
        /// new local id. That makes ToolID differ from Tool.ID.
        /// </summary>
        public IEnumerable<WcfToolUpdate> GetDownShiftSyncInfoForDevice()
        {
            var toolList = mToolGetter.FilterByNonLocalId();
            foreach (var tool in toolList)
            {
                var toolUpdate = new WcfToolUpdate()
                {
                    ToolID = tool.ID,
                    Tool = tool,
                };
                toolUpdate.Tool.ID = mToolGetter.GetNextAvailableLocalId();
                yield return toolUpdate;
            }
        }

        /// <summary>
        /// Stops at the first failing entry after logging it. Entries already processed are not
        /// undone here.
        /// </summary>
        public void RemapDevicePockets(IEnumerable<WcfPocketSyncData> remapInfoList)
        {
            foreach (var remapInfo in remapInfoList)
            {
                try
                {
                    RemapPocket(remapInfo);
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
        /// Handles the ROI first, then the pocket. Each part is skipped when its new record is null
        /// or its id already equals the local one. If a pocket with the new id already exists, an
        /// exception is thrown after any ROI changes have been made but before any pocket reference
        /// moves.
        /// </summary>
        public void RemapPocket(WcfPocketSyncData remap)
        {
            if (remap.Roi != null && remap.Roi.ID != remap.LocalRoiID)
            {
                // The new ROI is added only if it is absent. An existing ROI with that id is
                // reused as is.
                if (mRoiGetter.GetByPrimaryKey(remap.Roi.ID) == null)
                {
                    mRoiDb.Add(remap.Roi);
                }

                using (var command = DalFactory.GetDbCommand("UPDATE Pockets SET ROIID = @newRoiID WHERE ROIID = @oldRoiID", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@newRoiID", SqlDbType.Int, remap.Roi.ID));
                    command.Parameters.Add(DalFactory.GetDbParameter("@oldRoiID", SqlDbType.Int, remap.LocalRoiID));
                    command.ExecuteNonQuery();
                }

                using (var command = DalFactory.GetDbCommand("UPDATE EventLog SET RoiID = @newRoiID WHERE RoiID = @oldRoiID", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@newRoiID", SqlDbType.Int, remap.Roi.ID));
                    command.Parameters.Add(DalFactory.GetDbParameter("@oldRoiID", SqlDbType.Int, remap.LocalRoiID));
                    command.ExecuteNonQuery();
                }

                // Deleted only after Pockets and EventLog stop referring to it.
                mRoiDb.Delete(remap.LocalRoiID);
            }

            if (remap.Pocket != null && remap.Pocket.ID != remap.LocalPocketID)
            {
                if (mPocketGetter.GetByPrimaryKey(remap.Pocket.ID) == null)
                {
                    mPocketDb.Add(remap.Pocket);
                }
                else
                {
                    throw new NotImplementedException("Remapping pocket conflicts not handled yet");
                }

                using (var command = DalFactory.GetDbCommand("UPDATE Tools SET PocketID = @newPocketID WHERE PocketID = @oldPocketID", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@newPocketID", SqlDbType.Int, remap.Pocket.ID));
                    command.Parameters.Add(DalFactory.GetDbParameter("@oldPocketID", SqlDbType.Int, remap.LocalPocketID));
                    command.ExecuteNonQuery();
                }

                using (var command = DalFactory.GetDbCommand("UPDATE Pallets SET PalletPocketID = @newPocketID WHERE PalletPocketID = @oldPocketID", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@newPocketID", SqlDbType.Int, remap.Pocket.ID));
                    command.Parameters.Add(DalFactory.GetDbParameter("@oldPocketID", SqlDbType.Int, remap.LocalPocketID));
                    command.ExecuteNonQuery();
                }

                using (var command = DalFactory.GetDbCommand("UPDATE Pallets SET ToolPocketID = @newPocketID WHERE ToolPocketID = @oldPocketID", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@newPocketID", SqlDbType.Int, remap.Pocket.ID));
                    command.Parameters.Add(DalFactory.GetDbParameter("@oldPocketID", SqlDbType.Int, remap.LocalPocketID));
                    command.ExecuteNonQuery();
                }

                // The signature is re-keyed by adding a copy under the new pocket id and then
                // deleting the old one. Adding first means both exist briefly rather than neither.
                var pocketSigsDb = new PocketSignaturesDb(mDbConnection, remap.Pocket.LocationID);
                var pocketSig = pocketSigsDb.GetByPocketId(remap.LocalPocketID);
                if (pocketSig != null)
                {
                    pocketSig.PocketID = remap.Pocket.ID;
                    pocketSigsDb.Add(pocketSig);
                    pocketSigsDb.Delete(remap.LocalPocketID);
                }

                // The old pocket is deleted last, once tools, pallets and signatures point at the
                // new id.
                mPocketDb.Delete(remap.LocalPocketID);
            }
        }

        /// <summary>
        /// Event logs are saved before any tool is remapped. If saving them fails, the exception is
        /// rethrown and no tool is touched. Tool entries then run in order and stop at the first
        /// failure.
        /// </summary>
        public void RemapDeviceTools(IEnumerable<WcfToolUpdate> remapInfoList, List<WcfEventLog> infoConflictEventLogs, bool forceReactivate = true)
        {
            try
            {
                new EventLogDb(mLogInfo.DbConnection, false).AddEventLogs(infoConflictEventLogs);
            }
            catch (Exception ex)
            {
                Log.Write("Failed to save event logs");
                Log.Write(ex);
                throw;
            }

            foreach (var remapInfo in remapInfoList)
            {
                try
                {
                    RemapTool(remapInfo, forceReactivate);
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
        /// Ids are read before ManageUpdate runs. ToolUpdater is applied to every entry, even when
        /// the ids match. The re-keying block runs only when they differ, for example from local
        /// 1003 to service 250. forceReactivate, which is on by default, clears Deactivated first.
        /// </summary>
        public void RemapTool(WcfToolUpdate remap, bool forceReactivate = true)
        {
            var oldToolId = remap.ToolID;
            var newToolId = remap.Tool.ID;
            if(forceReactivate)
            {
                remap.Tool.Deactivated = false;
            }
            new ToolUpdater(remap, mUdfCache)
                .ManageUpdate(mLogInfo);
            

            if (newToolId != oldToolId)
            {
                using (var command = DalFactory.GetDbCommand("UPDATE Devices SET ToolID = @newToolID WHERE ToolID = @oldToolID", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@newToolID", SqlDbType.Int, newToolId));
                    command.Parameters.Add(DalFactory.GetDbParameter("@oldToolID", SqlDbType.Int, oldToolId));
                    command.ExecuteNonQuery();
                }

                using (var command = DalFactory.GetDbCommand("UPDATE Compartments SET ToolID = @newToolID WHERE ToolID = @oldToolID", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@newToolID", SqlDbType.Int, newToolId));
                    command.Parameters.Add(DalFactory.GetDbParameter("@oldToolID", SqlDbType.Int, oldToolId));
                    command.ExecuteNonQuery();
                }

                // Tags for the old tool are deleted, not moved to the new id.
                using (var command = DalFactory.GetDbCommand("DELETE FROM Tags WHERE ToolID = @oldToolID", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@oldToolID", SqlDbType.Int, oldToolId));
                    command.ExecuteNonQuery();
                }
                // Status rows are re-keyed by deleting and then re-adding each one with the new
                // ToolID.
                foreach (var toolStatus in mToolStatusGetter.FilterByToolId(oldToolId))
                {
                    mStatusDb.Delete(toolStatus);
                    toolStatus.ToolID = newToolId;
                    mStatusDb.Add(toolStatus);
                }

                // Collects the Id2 values assigned to the old tool. The old tool's list is then
                // cleared and the same values are assigned to the new tool. When none are found,
                // nothing changes.
                var atVirtualEmployees = new AssignedToolsGetter(mLogInfo.DbConnection).FilterByToolId(oldToolId);
                var empIds = atVirtualEmployees.Select(at => at.Id2).ToList();
                if (empIds.Count > 0)
                {
                    var assignedToolsDb = new AssignedToolsDb(mLogInfo.DbConnection);
                    assignedToolsDb.UpdateEmployeesAssignedToTool(oldToolId, new List<int>());
                    assignedToolsDb.UpdateEmployeesAssignedToTool(newToolId, empIds);
                }

                // The row found by the old tool id as its key has ChildId set to the new id and is
                // re-added. The two UPDATEs below then cover rows where the old tool is a parent
                // or top parent.
                var toolParentChild = mToolParentChildGetter.GetByPrimaryKey(oldToolId);
                if (toolParentChild != null)
                {
                    mKitDb.Delete(toolParentChild);
                    toolParentChild.ChildId = newToolId;
                    mKitDb.Add(toolParentChild);
                }
                using (var command = DalFactory.GetDbCommand("UPDATE ToolsParentChild SET ParentId = @newToolID WHERE ParentId = @oldToolID", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@newToolID", SqlDbType.Int, newToolId));
                    command.Parameters.Add(DalFactory.GetDbParameter("@oldToolID", SqlDbType.Int, oldToolId));
                    command.ExecuteNonQuery();
                }
                using (var command = DalFactory.GetDbCommand("UPDATE ToolsParentChild SET TopParentId = @newToolID WHERE TopParentId = @oldToolID", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@newToolID", SqlDbType.Int, newToolId));
                    command.Parameters.Add(DalFactory.GetDbParameter("@oldToolID", SqlDbType.Int, oldToolId));
                    command.ExecuteNonQuery();
                }
                // Maintenance rows of the old tool are deleted, not carried over to the new id.
                foreach (var toolMaintenance in mToolMaintenanceGetter.FilterByToolId(oldToolId))
                {
                    mToolMaintenanceDb.Delete(toolMaintenance);
                }

                // The issued-tool record is re-keyed by deleting it and adding it again with the
                // new ToolId.
                var issuedTool = mIssuedToolDb.GetById(oldToolId);
                if (issuedTool != null)
                {
                    mIssuedToolDb.Delete(oldToolId);
                    issuedTool.ToolId = newToolId;
                    mIssuedToolDb.Add(issuedTool);
                }

                using (var command = DalFactory.GetDbCommand("UPDATE IssuedTools SET LoggingToolID = @newToolID WHERE LoggingToolID = @oldToolID", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@newToolID", SqlDbType.Int, newToolId));
                    command.Parameters.Add(DalFactory.GetDbParameter("@oldToolID", SqlDbType.Int, oldToolId));
                    command.ExecuteNonQuery();
                }

                using (var command = DalFactory.GetDbCommand("UPDATE PendingUpdates SET ToolId = @newToolID WHERE ToolId = @oldToolID", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@newToolID", SqlDbType.Int, newToolId));
                    command.Parameters.Add(DalFactory.GetDbParameter("@oldToolID", SqlDbType.Int, oldToolId));
                    command.ExecuteNonQuery();
                }

                // One object is reused for four calls, with only UpdateType changed between them.
                // This queues tool, user-defined-field, custom-label and flexible-field updates
                // for the new tool at its DeviceLocationID.
                var pendingUpdate = new WcfPendingUpdate()
                {
                    ToolId = newToolId,
                    TimeUpdated = DateTime.UtcNow,
                    LocationId = remap.Tool.DeviceLocationID
                };
                pendingUpdate.UpdateType = ToolControlSystem.Enums.PendingUpdateTypes.Tool;
                mPendingUpdateDb.UpdateForDevice(pendingUpdate);
                pendingUpdate.UpdateType = ToolControlSystem.Enums.PendingUpdateTypes.UserDefinedFields;
                mPendingUpdateDb.UpdateForDevice(pendingUpdate);
                pendingUpdate.UpdateType = ToolControlSystem.Enums.PendingUpdateTypes.CustomLabels;
                mPendingUpdateDb.UpdateForDevice(pendingUpdate);
                pendingUpdate.UpdateType = ToolControlSystem.Enums.PendingUpdateTypes.FlexibleFields;
                mPendingUpdateDb.UpdateForDevice(pendingUpdate);

                using (var command = DalFactory.GetDbCommand("UPDATE EventLog SET ToolId = @newToolID WHERE ToolId = @oldToolID", mDbConnection))
                {
                    command.Parameters.Add(DalFactory.GetDbParameter("@newToolID", SqlDbType.Int, newToolId));
                    command.Parameters.Add(DalFactory.GetDbParameter("@oldToolID", SqlDbType.Int, oldToolId));
                    command.ExecuteNonQuery();
                }

                // The old tool row is removed only after every reference above has been moved or
                // deleted.
                mToolDb.Delete(oldToolId);
            }
        }
    }
}
