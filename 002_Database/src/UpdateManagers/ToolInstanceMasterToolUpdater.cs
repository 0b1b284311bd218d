/*
 * Reassigns one tool instance to a different master tool and brings its dependent records into
 * line with the new master. ManageUpdate does all the work. It loads the tool and moves its
 * pocket, if it has one, to the new master. It then saves the tool, rewrites the issued-tool
 * record when the issue behavior changes, and replaces the tool's maintenance items with the new
 * master's, queuing a device pending update after each of these steps. ManageUpdate must run
 * before GetPreviousInfo and LogChanges, because only ManageUpdate fills mPreviousTool. Until then
 * GetPreviousInfo returns null and LogChanges receives -1 as the previous tool ID.
 */
using System;
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Database.ChangeLogging;
using Database.Getters;
using Database.Update;
using Database.Validators;

namespace Database.UpdateManagers
{
    public class ToolInstanceMasterToolUpdater : IDbUpdateManager
    {
        private readonly int mToolId;
        private readonly int mNewMasterToolId;
        private readonly int mDeviceLocationId;
        private readonly int mDeviceParentLocationId;
        private readonly bool mIsServiceDb;
        /// <summary>
        /// Set by ManageUpdate to the tool as read before any change, and read afterwards by
        /// GetPreviousInfo and LogChanges.
        /// </summary>
        private WcfTool mPreviousTool;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.TOOL_INSTANCE_MANAGER;

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        public ToolInstanceMasterToolUpdater(int toolId, int newMasterToolId, int deviceLocationId, int deviceParentLocationId, IUserDefinedFieldCacheProvider udfCache)
        {
            mToolId = toolId;
            mNewMasterToolId = newMasterToolId;
            mDeviceLocationId = deviceLocationId;
            mDeviceParentLocationId = deviceParentLocationId;
            mUdfCache = udfCache;
        }
        public string GetUpdateType()
        {
            return $"{nameof(ToolInstanceMasterToolUpdater)}";
        }

        public string GetUpdateInfo()
        {
            return $"ToolId {mToolId}, masterToolId {mNewMasterToolId}";
        }

        public string GetPreviousInfo()
        {
            return mPreviousTool?.LogInfo();
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return ToolInstanceMasterToolUpdaterChangeLogger.LogChanges(mToolId, mNewMasterToolId,mPreviousTool?.ID??-1, mDeviceLocationId, mDeviceParentLocationId, logInfo);
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return ToolInstanceMasterToolUpdateValidator.Validate(mToolId, mNewMasterToolId, logInfo.DbConnection, mUdfCache);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            mPreviousTool = new WcfToolGetter(logInfo.DbConnection).GetByPrimaryKey(mToolId);
            var newTool = new WcfTool(mPreviousTool);
            var masterToolGetter = new WcfMasterToolGetter(logInfo.DbConnection, mUdfCache);
            var newMasterTool = masterToolGetter.GetByPrimaryKey(mNewMasterToolId);
            // The old master is looked up from the tool's current MasterToolID, so this lookup
            // must come before MasterToolID is reassigned below; the two masters' IssueBehavior
            // values are compared later.
            var oldMasterTool = masterToolGetter.GetByPrimaryKey(newTool.MasterToolID);
            WcfPendingUpdate wpu;
            // A tool in a pocket also gets the pocket's master tool changed, through a nested
            // PocketUpdater run on the same LogInfo, so pocket and tool point at the same master.
            if (newTool.PocketID.HasValue)
            {
                var pocket = new WcfPocketGetter(logInfo.DbConnection).GetByPrimaryKey(newTool.PocketID.Value);
                pocket.MasterToolID = mNewMasterToolId;
                new PocketUpdater(pocket, mIsServiceDb, true).ManageUpdate(logInfo);
            }
            newTool.MasterToolID = mNewMasterToolId;
            var wtd = new ToolsDb(logInfo.DbConnection, mIsServiceDb);
            wtd.Update(newTool);
            // Pending updates use the tool's own DeviceLocationID; the device locations passed to
            // the constructor only feed LogChanges and the final ToolChangeUpdater.
            wpu = new WcfPendingUpdate()
            {
                ToolId = mToolId,
                TimeUpdated = DateTime.UtcNow,
                LocationId = newTool.DeviceLocationID,
                UpdateType = PendingUpdateTypes.Tool,
            };
            new PendingUpdateDb(logInfo.DbConnection).UpdateForDevice(wpu);
            // The issued-tool record is touched only when old and new masters differ in issue
            // behavior; if the tool is not currently issued, nothing changes and no ToolIssue
            // update is queued.
            if (oldMasterTool.IssueBehavior != newMasterTool.IssueBehavior)
            {
                var issuedToolGetter = new WcfIssuedToolGetter(logInfo.DbConnection);
                var issuedTool = issuedToolGetter.GetByPrimaryKey(mToolId);
                if (issuedTool != null)
                {
                    var issuedToolUpdater = new IssuedToolDb(logInfo.DbConnection);
                    // The issued record is deleted and then re-added from the object just read,
                    // with only IssueBehavior set to the new master's value.
                    issuedToolUpdater.Delete(mToolId);
                    issuedTool.IssueBehavior = newMasterTool.IssueBehavior;
                    issuedToolUpdater.Add(issuedTool);
                    wpu = new WcfPendingUpdate()
                    {
                        ToolId = mToolId,
                        TimeUpdated = DateTime.UtcNow,
                        LocationId = newTool.DeviceLocationID,
                        UpdateType = PendingUpdateTypes.ToolIssue,
                    };
                    new PendingUpdateDb(logInfo.DbConnection).UpdateForDevice(wpu);
                }
            }
            // Maintenance is rebuilt from scratch: every existing item for the tool is deleted,
            // then each item of the new master is converted into a tool item. If the new master
            // has none, the tool ends with no maintenance items, but the ToolMaintenanceChange
            // update is still queued.
            var toolMaintenanceUpdater = new ToolMaintenanceDb(logInfo.DbConnection, false);
            toolMaintenanceUpdater.DeleteAllForToolId(mToolId);
            var masterMaintenceItems =
                new MasterMaintenanceDb(logInfo.DbConnection, mIsServiceDb).GetListForMasterToolId(mNewMasterToolId);
            foreach (var masterMaintenance in masterMaintenceItems)
            {
                var toolMaintenance = masterMaintenance.ConvertToNewToolMaintenance(mToolId);
                toolMaintenanceUpdater.Add(toolMaintenance);
            }
            wpu = new WcfPendingUpdate()
            {
                ToolId = mToolId,
                TimeUpdated = DateTime.UtcNow,
                LocationId = newTool.DeviceLocationID,
                UpdateType = PendingUpdateTypes.ToolMaintenanceChange,
            };
            new PendingUpdateDb(logInfo.DbConnection).UpdateForDevice(wpu);
            // A final ToolChangeUpdater pass runs for this single tool, with the constructor's
            // device and parent locations as event context.
            var updateParentChild = new List<WcfToolChangeUpdate>
            {
                new WcfToolChangeUpdate(mToolId),
            };
            new ToolChangeUpdater(updateParentChild, new EventLogInfo()
                {
                    DeviceLocationId = mDeviceLocationId,
                    DeviceParentLocationId = mDeviceParentLocationId
                }, mUdfCache)
                .ManageUpdate(logInfo);
        }
    }
}
