/*
 * Adds, updates or deletes one scheduled report by id. ManageUpdate stores the current row in
 * mPreviousItem and chooses the action. Deleting a scheduled report that does not exist throws.
 * LogChanges runs against that stored row and also looks up the parent logging location of the
 * report's location.
 */
using System.Collections.Generic;
using Database.ChangeLogging;
using Database.Getters;
using Database.Update;
using Database.Validators;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.UpdateManagers
{
    public class ScheduledReportUpdater : IDbUpdateManager
    {
        private WcfScheduledReport mUpdate;
        private WcfScheduledReport mPreviousItem;
        private bool mUseDbIdentity;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.ScheduledReportUpdated;

        /// <summary>
        /// Nothing here adds to it, so RecordedEvents stays empty.
        /// </summary>
        private List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();

        public ScheduledReportUpdater(WcfScheduledReport update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }

        public string GetUpdateType()
        {
            return nameof(ScheduledReportUpdater);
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
            LocationTreeDb dbTree = new LocationTreeDb(logInfo.DbConnection);
            // The parent is taken from the update's LocationId, not the stored copy's, so a report
            // moved to a new location logs under its new parent.
            int locationIdParent = dbTree.GetParentLocationLoggingForLocationId(mUpdate.LocationId);
            return ScheduledReportChangeLogger.LogChanges(mUpdate, mPreviousItem, locationIdParent, logInfo);
        }

        public List<WcfEventLog> RecordedEvents { get => mRecordedEvents; }

        public List<ToolControlSystem.ValidationError> Validate(LogInfo logInfo)
        {
            return WcfScheduledReportValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            ScheduledReportDb dbScheduledReport = new ScheduledReportDb(logInfo.DbConnection, mUseDbIdentity);
            mPreviousItem = new WcfScheduledReportGetter(logInfo.DbConnection)
                .GetByPrimaryKey(mUpdate.Id);
            // For example, Delete true with no stored row throws ArgumentException, and Delete
            // null or false with no row adds the report.
            if (mPreviousItem == null)
            {
                if (mUpdate.Delete == true)
                {
                    throw new System.ArgumentException(string.Format("Cannot delete non-existing scheduled report id {0}", mUpdate.Id));
                }
                dbScheduledReport.Add(mUpdate);
            }
            else
            {
                // An existing row is deleted by id only when Delete is true; null or false updates
                // it.
                if (mUpdate.Delete == true)
                {
                    dbScheduledReport.Delete(mUpdate.Id);
                }
                else
                {
                    dbScheduledReport.Update(mUpdate);
                }
            }
        }
    }
}
