/*
 * Applies one WcfVerificationUpdate as an add, update or delete of a verification, then applies
 * the update's master tool assignments for issue and for return, collecting the resulting event
 * logs in RecordedEvents. ManageUpdate reads the previous item, so GetPreviousInfo and LogChanges
 * only reflect it after ManageUpdate has run. The service database uses a VerificationDb built
 * from the LogInfo; a client uses one built from the connection.
 */
using System.Collections.Generic;
using Database.ChangeLogging;
using Database.Getters;
using Database.Update;
using Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.UpdateManagers
{
    public class VerificationUpdater : IDbUpdateManager
    {
        private readonly WcfVerificationUpdate mUpdate;

        private WcfVerification mPreviousItem;

        private readonly bool mIsServiceDb;

        public ConditionLocations ConditionLocation { get; } = (ConditionLocations)95;

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        public VerificationUpdater(WcfVerificationUpdate update, bool isServiceDb)
        {
            mUpdate = update;
            mIsServiceDb = isServiceDb;
        }

        public string GetUpdateType() => nameof(VerificationUpdater);

        public string GetUpdateInfo() => mUpdate?.LogInfo() ?? "(Empty)";

        public string GetPreviousInfo() => mPreviousItem?.LogInfo() ?? "(Empty)";

        public List<WcfEventLog> LogChanges(LogInfo logInfo) => VerificationChangeLogger.LogChanges(mUpdate.Verification, mPreviousItem, logInfo);

        public List<ValidationError> Validate(LogInfo logInfo) => WcfVerificationUpdateValidator.Validate(mUpdate, logInfo.DbConnection, mIsServiceDb);

        public void ManageUpdate(LogInfo logInfo)
        {
            VerificationDb verificationDb = mIsServiceDb ? new VerificationDb(logInfo) : new VerificationDb(logInfo.DbConnection, false);

            if (!mIsServiceDb)
            {
                // On a client, this runs with the incoming id and name before the previous item is
                // read and before anything is written.
                verificationDb.ClearUniqueFieldsNotAssignedToId(mUpdate.Verification.Id, mUpdate.Verification.Name);
            }

            mPreviousItem = new WcfVerificationGetter(logInfo.DbConnection, null, null).GetByPrimaryKey(mUpdate.Verification.Id);

            // Deleting an item that does not exist throws on the service but does nothing on a
            // client, where the assignments below are skipped as well.
            if (mPreviousItem == null)  //No existing item
            {
                if (mUpdate.Delete)
                {
                    if (mIsServiceDb)
                    {
                        throw new System.ArgumentException($"Cannot delete non-existing verification id {mUpdate.Verification.Id}");
                    }
                    return;
                }
                else
                {
                    verificationDb.Add(mUpdate.Verification);
                }
            }
            else if (mUpdate.Delete)    //Deleting 
            {
                // For a delete, both assignment lists are emptied, so the assignment calls below
                // run with empty lists before the row itself is removed at the end.
                mUpdate.MasterToolIdsForIssue = new int[0];
                mUpdate.MasterToolIdsForReturn = new int[0];

                // A Deleted event is only written and recorded on the service database.
                if (mIsServiceDb)
                {
                    WcfEventLog eventLog = ToolControlSystem.EventLog.DbChange.VerificationLogBuilder.Deleted(logInfo.LogTime, logInfo.EmployeeId, mUpdate.Verification.Id, mPreviousItem.Name);
                    new EventLogDb(logInfo.DbConnection, mIsServiceDb).AddEventLog(eventLog);
                    RecordedEvents.Add(eventLog);
                }
            }
            else // (!mUpdate.Delete && mPreviousItem != null)
            {
                verificationDb.Update(mUpdate.Verification);
            }

            // A null list leaves assignments as they are, while an empty array is still passed on.
            // The flag is true for issue assignments and false for return assignments.
            if (mUpdate.MasterToolIdsForIssue != null)
            {
                RecordedEvents.AddRange(verificationDb.AssignToMasterTools(mUpdate.Verification, mUpdate.MasterToolIdsForIssue, true));
            }

            if (mUpdate.MasterToolIdsForReturn != null)
            {
                RecordedEvents.AddRange(verificationDb.AssignToMasterTools(mUpdate.Verification, mUpdate.MasterToolIdsForReturn, false));
            }

            // The delete runs last, after the assignment calls, and uses the previously stored
            // item.
            if (mUpdate.Delete)
            {
                verificationDb.Delete(mPreviousItem);
            }
        }
    }
}
