/*
 * Adds or updates a batch of default tools in one pass, choosing add or update for each item by
 * looking up its Id. On the service database each item also produces change-log events and a
 * pending update for active devices, and all collected events are saved together at the end.
 * LogChanges therefore returns an empty list, and the events are exposed through RecordedEvents
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Database.ChangeLogging;
using Database.Getters;
using Database.Update;
using Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.UpdateManagers
{
    public class DefaultToolUpdater : IDbUpdateManager
    {
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.UpdateDefaultTool;

        private readonly List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();
        private readonly List<WcfDefaultTool> mUpdateList;
        private readonly bool mIsServiceDb;
        /// <summary>
        /// Overwritten on every loop iteration, so after ManageUpdate it holds the stored state of
        /// the last item only.
        /// </summary>
        private WcfDefaultTool mPreviousItem;

        public DefaultToolUpdater(List<WcfDefaultTool> updateList, bool isServiceDb)
        {
            mUpdateList = updateList;
            mIsServiceDb = isServiceDb;
        }

        public string GetPreviousInfo()
        {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        public string GetUpdateInfo()
        {
            return mUpdateList == null ? "(Empty)" : string.Join("\n", mUpdateList.Select(u => u.LogInfo()));
        }

        public string GetUpdateType()
        {
            return nameof(DefaultToolUpdater);
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return new List<WcfEventLog>();
        }

        public List<WcfEventLog> RecordedEvents => mRecordedEvents;

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            var validationErrors = new List<ValidationError>();
            // Errors from every item are gathered into one list rather than stopping at the first
            // item that has errors.
            foreach (var defaultTool in mUpdateList)
            {
                validationErrors.AddRange(WcfDefaultToolValidator.Validate(defaultTool, logInfo.DbConnection, mIsServiceDb));
            }

            return validationErrors;
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var db = new DefaultToolDb(logInfo.DbConnection, mIsServiceDb);
            var getter = new WcfDefaultToolGetter(logInfo.DbConnection);
            var pendingUpdateDb = new PendingUpdateDb(logInfo.DbConnection);
            // One timestamp is shared by all pending updates in the batch.
            var time = DateTime.UtcNow;

            foreach (var defaultTool in mUpdateList)
            {
                mPreviousItem = getter.GetByPrimaryKey(defaultTool.Id);
                if (mPreviousItem == null)
                {
                    db.Add(defaultTool);
                }
                else
                {
                    db.Update(defaultTool);
                }

                if (mIsServiceDb)
                {
                    //The changes are not applied yet, but LogChanges only needs the original info. The changes will be updated separately.
                    mRecordedEvents.AddRange(DefaultToolChangeLogger.LogChanges(defaultTool, mPreviousItem, logInfo));
                    // Each tool in the batch gets its own pending update entry, keyed by that
                    // tool's Id.
                    pendingUpdateDb.UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.DefaultTool, defaultTool.Id, time));
                }
            }

            // Events are written once, after the loop. On a non-service database no events were
            // recorded, so nothing is written.
            if (mIsServiceDb)
            {
                var eventLogDb = new EventLogDb(logInfo.DbConnection, mIsServiceDb);
                eventLogDb.AddEventLogs(mRecordedEvents);
            }
        }
    }
}
