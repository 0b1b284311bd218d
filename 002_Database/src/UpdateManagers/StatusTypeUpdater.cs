/*
 * Updates an existing status type and never adds or deletes one. ManageUpdate requires the stored
 * record and keeps it in mPreviousItem, where GetPreviousInfo and LogChanges read it. It then
 * hands both the update and the stored version to UpdateSpecial.
 */
using System;
using System.Collections.Generic;
using Database.ChangeLogging;
using Database.Getters;
using Database.Update;
using Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
// ReSharper disable InconsistentNaming

namespace Database.UpdateManagers
{
    public class StatusTypeUpdater : IDbUpdateManager
    {
        private WcfStatusType mUpdate;
        private WcfStatusType mPreviousItem;
        /// <summary>
        /// Passed to both the StatusTypeDb constructor and the validator; unlike in ShiftUpdater,
        /// it does not change the update path here.
        /// </summary>
        private bool mUseDbIdentity;
        public ConditionLocations ConditionLocation { get; } = ConditionLocations.SERVER_STATUS_TYPE;
        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        public StatusTypeUpdater(WcfStatusType update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }
        public string GetUpdateType()
        {
            return "StatusTypeUpdater";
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
            return StatusTypeChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }
        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return WcfStatusTypeValidator.Validate(mUpdate, logInfo.DbConnection, mUseDbIdentity);
        }
        public void ManageUpdate(LogInfo logInfo)
        {
            var statusTypeDbUpdate = new StatusTypeDb(logInfo.DbConnection, mUseDbIdentity);
            var statusTypeGetter = new WcfStatusTypeGetter(logInfo.DbConnection);
            // mPreviousItem stays null until this lookup runs, so previous info reads "(Empty)"
            // before ManageUpdate.
            mPreviousItem = statusTypeGetter.GetByPrimaryKey(mUpdate.Id);
            // A missing record always throws, whatever mUseDbIdentity is set to.
            if (mPreviousItem == null)
                throw new ArgumentException($"Status type id {mUpdate.Id} was not retrieved from dB");
            // UpdateSpecial receives the stored version as well as the update, not just the new
            // values.
            statusTypeDbUpdate.UpdateSpecial(mUpdate, mPreviousItem);
        }
    }
}
