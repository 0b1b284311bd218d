/*
 * Adds, updates or deletes one report by id. ManageUpdate reads the stored report into
 * mPreviousItem, then picks the action from whether the report exists and from Delete. LogChanges
 * and GetPreviousInfo use that stored copy, so they see none until ManageUpdate runs. Checking the
 * request is left to WcfReportUpdateValidator.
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
    public class ReportUpdater : IDbUpdateManager
    {
        private WcfReport mUpdate;
        private WcfReport mPreviousItem;
        /// <summary>
        /// Passed to ReportDb and to the validator only.
        /// </summary>
        private bool mUseDbIdentity;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.ReportUpdated;

        /// <summary>
        /// Never filled in this class, so RecordedEvents stays empty.
        /// </summary>
        private List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();

        // public method(s)
        public ReportUpdater(WcfReport update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }

        public string GetUpdateType()
        {
            return nameof(ReportUpdater);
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
            return ReportChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }

        public List<WcfEventLog> RecordedEvents { get => mRecordedEvents; }

        public List<ToolControlSystem.ValidationError> Validate(LogInfo logInfo)
        {
            return WcfReportUpdateValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            ReportDb dbReport = new ReportDb(logInfo.DbConnection, mUseDbIdentity);
            mPreviousItem = new WcfReportGetter(logInfo.DbConnection)
                .GetByPrimaryKey(mUpdate.Id);
            // A missing report is added unless Delete is true; deleting a missing report
            // changes nothing.
            if (mPreviousItem == null)
            {
                // Only true is tested, so a null Delete counts as not deleting.
                if (mUpdate.Delete != true)
                {
                    dbReport.Add(mUpdate);
                }
            }
            else
            {
                // An existing report is deleted by id only when Delete is true; null or false
                // updates it.
                if (mUpdate.Delete == true)
                {
                    dbReport.Delete(mUpdate.Id);
                }
                else
                {
                    dbReport.Update(mUpdate);
                }
            }
        }
    }
}
