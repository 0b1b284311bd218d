/*
 * Updates one existing pocket record; it never adds or deletes a pocket. ManageUpdate loads the
 * stored pocket by ID into mPreviousItem and writes the update only when that pocket exists. When
 * requested, it also records a pending pocket update for the pocket's location. A missing pocket
 * produces an error log line, not an exception. Unless mUseDbIdentity is set, LogChanges combines
 * mPreviousItem with the parent logging location and the tool holding the pocket.
 */
using System;
using System.Collections.Generic;
using Common;
using Database.ChangeLogging;
using Database.Getters;
using Database.Update;
using Database.Validators;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.UpdateManagers
{
    public class PocketUpdater : IDbUpdateManager
    {
        private readonly bool mUseDbIdentity;
        private readonly WcfPocket mUpdate;
        private WcfPocket mPreviousItem;
        /// <summary>
        /// Set by the caller; when true, each successful update also writes a pending update for
        /// the device.
        /// </summary>
        private readonly bool mWritePendingUpdates;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.PocketUpdated;

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        public PocketUpdater(WcfPocket update, bool useDbIdentity, bool writePendingUpdates)
        {
            mUseDbIdentity = useDbIdentity;
            mUpdate = update;
            mWritePendingUpdates = writePendingUpdates;
        }

        public string GetUpdateType()
        {
            return nameof(PocketUpdater);
        }

        public string GetUpdateInfo()
        {
            return mUpdate?.LogInfo() ?? "(Empty)";

        }

        public string GetPreviousInfo()
        {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            List<WcfEventLog> rtn;
            // With mUseDbIdentity set, no change events are produced, and the location and tool
            // lookups are skipped.
            if (mUseDbIdentity)
            {
                rtn = new List<WcfEventLog>();
            }
            else
            {
                LocationTreeDb dbTree = new LocationTreeDb(logInfo.DbConnection);
                int locationIdParent = dbTree.GetParentLocationLoggingForLocationId(mUpdate.LocationID);
                WcfToolGetter dbToolGetter = new WcfToolGetter(logInfo.DbConnection);
                // Null when no tool is found for this pocket, and that null is handed to the
                // change logger.
                int? toolId = dbToolGetter.GetByPocketId(mUpdate.ID)?.ID;
                rtn = PocketChangeLogger.LogChanges(mUpdate, mPreviousItem, locationIdParent, toolId, logInfo);
            }
            return rtn;
        }

        public List<ToolControlSystem.ValidationError> Validate(LogInfo logInfo)
        {
            return WcfPocketValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            PocketsDb dbPocket = new PocketsDb(logInfo.DbConnection, mUseDbIdentity);
            mPreviousItem = new WcfPocketGetter(logInfo.DbConnection)
                .GetByPrimaryKey(mUpdate.ID);
            // For a pocket ID with no stored row, only an error line is logged and the database is
            // left untouched.
            if (mPreviousItem != null)
            {
                dbPocket.Update(mUpdate);
                if (mWritePendingUpdates)
                {
                    // The pending update carries the pocket ID, its location and the current UTC
                    // time, and is passed to UpdateForDevice.
                    WcfPendingUpdate update = new WcfPendingUpdate()
                    {
                        UpdateId = mUpdate.ID,
                        TimeUpdated = DateTime.UtcNow,
                        LocationId = mUpdate.LocationID,
                        UpdateType = PendingUpdateTypes.Pocket
                    };
                    PendingUpdateDb dbPendingUpdate = new PendingUpdateDb(logInfo.DbConnection); ;
                    dbPendingUpdate.UpdateForDevice(update);
                }
            }
            else
            {
                Log.Write(Log.Type.Error, string.Format("Pocket ID {0} not found in db.  No update performed.",
                                                            mUpdate.ID));
            }
        }
    }
}
