/*
 * Records a request for responsibility of some tools without changing the tools themselves.
 * ManageUpdate stores each tool as currently read and queues a ToolRequest pending update at the
 * update's home location, carrying the requesting employee's ID in UpdateId. Logging goes through
 * the static LogChanges overload, which takes the old tools and the update as arguments; the
 * instance LogChanges throws NotSupportedException.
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

namespace Database.UpdateManagers
{
    public class ToolResponsibilityRequester : AbstractToolResponsibilityUpdater
    {
        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.TOOL_RESP_UPDATER_REQ;

        public ToolResponsibilityRequester(WcfToolResponsibilityUpdate update, int targetDeviceLocationId, IUserDefinedFieldCacheProvider udfCache, bool canValidateOnLocalDb) : base(update, targetDeviceLocationId, udfCache, canValidateOnLocalDb) { }

        public override List<int> GetAffectedChildToolIds()
        {
            // No kit children are expanded for a request, so the list is always empty.
            return new List<int>();
        }

        public override string GetUpdateType()
        {
            return $"{nameof(ToolResponsibilityRequester)}";
        }

        public override List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            throw new NotSupportedException();
        }

        public static List<WcfEventLog> LogChanges(LogInfo logInfo, List<WcfTool> oldTools, WcfToolResponsibilityUpdate update)
        {
            // Changes are logged against the update's HomeLocationId rather than its admin
            // location.
            return ToolResponsibilityChangeLogger.LogChanges(update, oldTools, update.HomeLocationId, logInfo);
        }
            
        public override void ManageUpdate(LogInfo logInfo)
        {
            var toolGetter = new WcfToolGetter(logInfo.DbConnection);
            var pendingUpdateDb = new PendingUpdateDb(logInfo.DbConnection);
            foreach(var toolId in mUpdate.ToolIds)
            {
                mPreviousItems.Add(toolGetter.GetByPrimaryKey(toolId));
                pendingUpdateDb.UpdateForDevice(new WcfPendingUpdate
                {
                    UpdateId = logInfo.EmployeeId,
                    ToolId = toolId,
                    TimeUpdated = DateTime.UtcNow,
                    LocationId = mUpdate.HomeLocationId,
                    UpdateType = PendingUpdateTypes.ToolRequest
                });
            }
        }
    }
}
