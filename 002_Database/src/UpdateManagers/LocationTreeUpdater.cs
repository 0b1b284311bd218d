/*
 * Replaces the whole location tree, given as an array of closure entries, inside a single
 * transaction. Validation, change logging and the update and previous info are all empty, so the
 * tree replacement is the only effect.
 */
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using Database.ChangeLogging;
using Database.Update;
using Database.Validators;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.UpdateManagers
{
    public class LocationTreeUpdater : IDbUpdateManager
    {
        WcfLocationClosure[] mUpdate;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.LocationTreeUpdateRequest;
        List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();

        public LocationTreeUpdater(WcfLocationClosure[] update)
        {
            mUpdate = update;
        }

        public string GetUpdateType()
        {
            return "LocationTreeUpdater";
        }

        public string GetUpdateInfo()
        {
            return "";
        }

        public string GetPreviousInfo()
        {
            return "";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return new List<WcfEventLog>();
        }
        public List<WcfEventLog> RecordedEvents => mRecordedEvents;

        public List<ValidationError> Validate(LogInfo logInfo)
        {
            return new List<ValidationError>(0);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            using (var transaction = new TransactionScope())
            {
                // A connection opened before the scope began does not join it by itself; enlisting
                // it here puts ReplaceTree's writes on this connection inside the scope.
                logInfo.DbConnection.EnlistTransaction(Transaction.Current); // make sure it's enlisted

                var locTreeDb = new LocationTreeDb(logInfo.DbConnection);
                locTreeDb.ReplaceTree(mUpdate.ToList());

                // Without Complete, disposing the scope rolls the work back, so an exception in
                // ReplaceTree leaves the old tree in place.
                transaction.Complete();
            }
        }
    }
}
