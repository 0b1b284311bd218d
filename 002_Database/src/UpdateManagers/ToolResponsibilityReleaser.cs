/*
 * Releases responsibility for a set of tools, and for every tool nested beneath them, to the
 * update's admin location. ManageUpdate first makes sure each listed tool is issued to the
 * transferring employee, creating an issued record where none exists, and runs those changes
 * through ToolChangeUpdater. It then collects all descendant tools. For descendants and listed
 * tools alike, it stores the tool as it was, sets its responsibility location and queues Tool and
 * ToolRelease pending updates for the target device. LogChanges reads mKitChildren, which only
 * ManageUpdate sets, so LogChanges must be called afterwards.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Database.ChangeLogging;
using Database.Getters;
using Database.Update;

namespace Database.UpdateManagers
{
    public class ToolResponsibilityReleaser : AbstractToolResponsibilityUpdater
    {
        /// <summary>
        /// Holds the descendant tool IDs collected by ManageUpdate; it is null until then, so
        /// GetAffectedChildToolIds returns null before ManageUpdate runs.
        /// </summary>
        private WcfToolResponsibilityUpdate mKitChildren;

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.TOOL_RESP_UPDATER;

        private readonly List<WcfEventLog> mToolIssueEventLogs = new List<WcfEventLog>();

        public ToolResponsibilityReleaser(WcfToolResponsibilityUpdate update, int targetDeviceLocationId, IUserDefinedFieldCacheProvider udfCache, bool canValidateOnLocalDb) : base(update, targetDeviceLocationId, udfCache, canValidateOnLocalDb) { }

        public override List<int> GetAffectedChildToolIds()
        {
            return mKitChildren?.ToolIds;
        }
        
        public override string GetUpdateType()
        {
            return $"{nameof(ToolResponsibilityReleaser)}";
        }
        
        public override List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            // Issue-change logs come first, then logs for the descendants, then logs for the
            // listed tools; both logger calls receive the same full previous list.
            return mToolIssueEventLogs
                .Concat(ToolResponsibilityChangeLogger.LogChanges(mKitChildren, mPreviousItems, mKitChildren.AdminLocationId, logInfo))
                .Concat(ToolResponsibilityChangeLogger.LogChanges(mUpdate, mPreviousItems, mUpdate.AdminLocationId, logInfo)).ToList();
        }
            
        public override void ManageUpdate(LogInfo logInfo)
        {
            var toolDb = new ToolsDb(logInfo.DbConnection, false);
            var toolGetter = new WcfToolGetter(logInfo.DbConnection);
            var issuedDb = new IssuedToolDb(logInfo.DbConnection);
            var pendingUpdateDb = new PendingUpdateDb(logInfo.DbConnection);
            var changeUpdates = new List<WcfToolChangeUpdate>();
            foreach(var toolId in mUpdate.ToolIds)
            {
                var issuedTool = issuedDb.GetById(toolId);
                var quantityChange = 0;
                // A tool with no issued record gets a new one for quantity 1 and employee -1, with
                // quantityChange 1; unless the transferring employee ID is also -1, the check
                // below then queues a change for it.
                if (issuedTool == null)
                {
                    issuedTool = new WcfIssuedTool
                    {
                        EmployeeId = -1,
                        ToolId = toolId,
                        LoggingToolId = toolId,
                        IssuedTime = logInfo.LogTime,
                        Quantity = decimal.One,
                    };
                    quantityChange = 1;
                }
                if (issuedTool.EmployeeId != mUpdate.TransferringEmployeeId)
                {
                    issuedTool.EmployeeId = mUpdate.TransferringEmployeeId;
                    changeUpdates.Add(new WcfToolChangeUpdate(toolId)
                    {
                        IssuedToolChange = new WcfIssuedToolUpdate(issuedTool, logInfo.EmployeeId, quantityChange),
                    });
                }
            }
            var toolIssuedUpdater = new ToolChangeUpdater(changeUpdates,
                new EventLogInfo {
                    CurrentEmployeeId = logInfo.EmployeeId,
                    DeviceLocationId = mTargetDeviceLocationId,
                }, mUdfCache);
            toolIssuedUpdater.ManageUpdate(logInfo);
            mToolIssueEventLogs.AddRange(toolIssuedUpdater.LogChanges(logInfo));
            var toolParentChildDb = new ToolsParentChildDb(logInfo.DbConnection);
            var childToolIds = new List<int>();
            // Collects descendants depth-first, adding each child after its own descendants: tool
            // 1 with child 2, whose child is 3, yields [3, 2]. Descendants get no issued-tool
            // check.
            mUpdate.ToolIds.ForEach(GetChildToolIds);
            mKitChildren = new WcfToolResponsibilityUpdate(childToolIds, mUpdate.AdminLocationId, mUpdate.TransferringEmployeeId, true,
                false);
            // Descendants are processed before the listed tools, so for the example above the
            // order is 3, 2, 1.
            mKitChildren.ToolIds.Concat(mUpdate.ToolIds).ToList().ForEach(UpdateToolRespKit);
            void GetChildToolIds(int tId)
            {
                toolParentChildDb.GetChildIdListForParentId(tId).ForEach(cId => {
                    GetChildToolIds(cId);
                    childToolIds.Add(cId);
                });
            }
            void UpdateToolRespKit(int toolId)
            {
                // The tool is read before its responsibility changes, so mPreviousItems holds the
                // prior state used by LogChanges.
                mPreviousItems.Add(toolGetter.GetByPrimaryKey(toolId));
                toolDb.UpdateToolResponsibility(toolId, mUpdate.AdminLocationId);
                pendingUpdateDb.UpdateForDevice(new WcfPendingUpdate
                {
                    ToolId = toolId,
                    TimeUpdated = System.DateTime.UtcNow,
                    LocationId = mTargetDeviceLocationId,
                    UpdateType = PendingUpdateTypes.Tool,
                });
                pendingUpdateDb.UpdateForDevice(new WcfPendingUpdate
                {
                    ToolId = toolId,
                    TimeUpdated = System.DateTime.UtcNow,
                    LocationId = mTargetDeviceLocationId,
                    UpdateType = PendingUpdateTypes.ToolRelease,
                });
            }
        }
    }
}
