/*
 * Applies a batch of tool quantity monitors as adds, updates or deletes, where each monitor is
 * keyed by location and master tool, and then logs and propagates them. ManageUpdate writes the
 * changes and keeps the rows it found before writing in mPreviousItems. GetPreviousInfo and
 * LogChanges read that list, so they only give the full picture after ManageUpdate has run.
 * CreatePendingUpdates queues a device notification for each monitor whose location lies under a
 * device.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Database.ChangeLogging;
using Database.Update;

namespace Database.UpdateManagers
{
    public class ToolQuantityMonitorUpdater : IDbUpdateManager
    {
        private readonly WcfToolQuantityMonitor[] mUpdates;
        /// <summary>
        /// Filled by ManageUpdate with the existing row for each update that matched one; updates
        /// that create a new monitor add nothing here.
        /// </summary>
        private readonly List<WcfToolQuantityMonitor> mPreviousItems = new List<WcfToolQuantityMonitor>();
        public ToolQuantityMonitorUpdater(WcfToolQuantityMonitor[] updates)
        {
            mUpdates = updates;
        }

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.TOOL_QTY_MANAGER;
        public List<WcfEventLog> RecordedEvents => new List<WcfEventLog>();
        public string GetPreviousInfo()
        {
            if (mPreviousItems.Count == 0) return "(Empty)";
            var result = new System.Text.StringBuilder();
            mPreviousItems.ForEach(i =>{result.AppendLine(i.LogInfo());});
            return result.ToString();
        }

        public string GetUpdateInfo()
        {
            var result = new System.Text.StringBuilder();
            mUpdates.ToList().ForEach(i=>{result.AppendLine(i.LogInfo());});
            return result.ToString();
        }

        public string GetUpdateType()
        {
            return $"{nameof(ToolQuantityMonitorUpdater)}";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            // Caches the parent logging location per LocationID, so updates at locations 5, 5 and
            // 7 need only two lookups.
            var locations = new Dictionary<int,int>();
            var logs = new List<WcfEventLog>();
            foreach(var update in mUpdates)
            {
                if (!locations.TryGetValue(update.LocationID, out var deviceParentLocationId))
                {
                    deviceParentLocationId = new LocationTreeDb(logInfo.DbConnection).GetParentLocationLoggingForLocationId(update.LocationID);
                    locations.Add(update.LocationID, deviceParentLocationId);
                }
                // previous is null for a monitor newly added by ManageUpdate; if the batch repeats
                // a key, the first stored row is used for every repetition.
                var previous = mPreviousItems.FirstOrDefault(i => i.LocationID == update.LocationID && i.MasterToolID == update.MasterToolID);
                logs.AddRange(ToolQuantityMonitorLogger.LogChanges(update, previous, deviceParentLocationId, logInfo));
            }
            return logs;
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var db = new ToolQuantityMonitorsDb(logInfo.DbConnection);
            foreach(var update in mUpdates)
            {
                var previous = db.GetByIds(update.LocationID, update.MasterToolID);
                // An existing row is updated or deleted; a missing row is added, unless the update
                // is a delete, in which case nothing happens.
                if (previous != null)
                {
                    mPreviousItems.Add(previous);
                if (update.IsDeleted)
                {
                    db.Delete(update);
                } else {
                    db.Update(update);
                }
                } else if (!update.IsDeleted) {
                    db.Add(update);
                } 
            }
        }

        public void CreatePendingUpdates(LogInfo logInfo)
        {
            var db = new PendingUpdateDb(logInfo.DbConnection);
            var locationDb = new LocationTreeDb(logInfo.DbConnection);
            foreach (var update in mUpdates)
            {
                var deviceLocationId = locationDb.GetDeviceAncestorId(update.LocationID);
                // A negative ancestor ID skips the monitor, so no pending update is queued for it.
                if (deviceLocationId >= 0)
                {
                    // The monitor is identified by MasterToolID in ToolId and LocationID in
                    // UpdateId, and the time comes from logInfo.LogTime rather than the current
                    // clock.
                    var pendingUpdate = new WcfPendingUpdate
                    {
                        UpdateType = PendingUpdateTypes.ToolQuantityMonitor,
                        TimeUpdated = logInfo.LogTime,
                        LocationId = deviceLocationId,
                        ToolId = update.MasterToolID,
                        UpdateId = update.LocationID
                    };
                    db.UpdateForDevice(pendingUpdate);
                }
            }
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return Validators.WcfToolQuantityMonitorValidator.Validate(mUpdates);
        }
    }
}
