/*
 * Applies one notification update to the database. Validate checks the request with
 * WcfNotificationUpdateValidator. ManageUpdate reads the stored notification for the same source
 * and destination, then adds, updates or deletes it. LogChanges compares the request with that
 * stored copy. mPreviousItem is assigned only in ManageUpdate, so GetPreviousInfo and LogChanges
 * see no previous item until ManageUpdate has run.
 */
using System.Collections.Generic;
using Database.ChangeLogging;
using Database.Update;
using Database.Validators;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.UpdateManagers
{
    public class NotificationUpdater : IDbUpdateManager
    {
        private WcfNotificationUpdate mUpdate;
        private WcfNotificationUpdate mPreviousItem;
        /// <summary>
        /// Passed unchanged to NotificationsDb and to the validator; this class itself never
        /// branches on it.
        /// </summary>
        private bool mUseDbIdentity;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.NotificationUpdated;

        /// <summary>
        /// Nothing in this class adds to the list, so RecordedEvents stays empty.
        /// </summary>
        private List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();

        public NotificationUpdater(WcfNotificationUpdate update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }

        public List<WcfEventLog> RecordedEvents { get => mRecordedEvents; }

        public string GetPreviousInfo()
        {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        public string GetUpdateInfo()
        {
            return mUpdate?.LogInfo() ?? "(Empty)";
        }

        public string GetUpdateType()
        {
            return nameof(NotificationUpdater);
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return NotificationChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            NotificationsDb dbNotifications = new NotificationsDb(logInfo.DbConnection, mUseDbIdentity);
            // The stored record is matched by source and destination rather than by an id, and
            // that match alone decides the branch. For example, Delete true with no match throws,
            // and Delete null or false with no match adds a new notification.
            mPreviousItem = dbNotifications.GetForSourceAndDestination(mUpdate);
            if (mPreviousItem == null)
            {
                if (mUpdate.Delete == true)
                {
                    throw new System.ArgumentException(string.Format("Cannot delete non-existing notifications at source location id {0}", mUpdate.SourceLocationId));
                }
                dbNotifications.Add(mUpdate);
            }
            else
            {
                if (mUpdate.Delete == true)
                {
                    dbNotifications.DeleteForSourceAndDestination(mUpdate);
                }
                else
                {
                    dbNotifications.Update(mUpdate);
                }
            }
        }

        public List<ToolControlSystem.ValidationError> Validate(LogInfo logInfo)
        {
            return WcfNotificationUpdateValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
        }
    }
}
