/*
 * Applies one automation record to the database. ManageUpdate reads the stored row by Id into
 * mPreviousItem, then deletes, adds or updates it. GetPreviousInfo and LogChanges read that field,
 * so they see no previous state until ManageUpdate has run. Validate checks only the incoming
 * record and does not touch the database.
 */
using System.Collections.Generic;
using Common;
using Database.ChangeLogging;
using Database.Getters;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Database.Update;
using Database.Validators;
using ToolControlSystem;

namespace Database.UpdateManagers
{
    public class AutomationUpdater : IDbUpdateManager
    {
        private readonly WcfAutomation mUpdate;
        private WcfAutomation mPreviousItem;
        /// <summary>
        /// Handed to the AutomationDb built in ManageUpdate, which performs the delete, add and
        /// update writes.
        /// </summary>
        private readonly bool mUseDbIdentity;

        public ConditionLocations ConditionLocation => ConditionLocations.LocationExists | ConditionLocations.AutomationExists;
        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        public AutomationUpdater(WcfAutomation update, bool useDbIdentity = false)
        {
            mUpdate = update;
            mUseDbIdentity = useDbIdentity;
        }

        public string GetUpdateType()
        {
            return "AutomationUpdater";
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
            return AutomationChangeLogger.LogChanges(mUpdate, mPreviousItem, logInfo);
        }

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            var validationErrors = WcfAutomationValidator.Validate(mUpdate);
            return validationErrors;
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            var updateDb = new AutomationDb(logInfo.DbConnection, mUseDbIdentity);
            var getter = new WcfAutomationGetter(logInfo.DbConnection);
            // The lookup decides the branch: a found row leads to update or delete, and no row
            // leads to add or an ignored delete.
            mPreviousItem = getter.GetByPrimaryKey(mUpdate.Id);
            if (mUpdate.Delete)
            {
                // A delete for a row that is not stored is not treated as an error; it is only
                // written to the log below.
                if (mPreviousItem != null)
                {
                    updateDb.Delete(mUpdate.Id);
                }
                else
                {
                    Log.Write("Ignoring delete for item not in db: " + mUpdate.LogInfo());   // we ignore this on the assumption that there are conditions where this would be ok.
                }
            }
            else
            {
                // With no stored row a save becomes an insert, otherwise it overwrites the
                // existing row with the same Id.
                if (mPreviousItem == null)
                {
                    updateDb.Add(mUpdate);
                }
                else
                {
                    updateDb.Update(mUpdate);
                }
            }
        }
    }
}
