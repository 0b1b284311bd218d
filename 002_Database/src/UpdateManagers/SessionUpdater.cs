/*
 * Records a session only if it is not yet stored. ManageUpdate looks it up by location ID and
 * session ID and adds it only when no row exists, so an existing session is left untouched. There
 * is no previous item, validation or change logging, so those members return fixed empty results.
 */
using System.Collections.Generic;
using Database.ChangeLogging;
using Database.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.UpdateManagers
{
    public class SessionUpdater : IDbUpdateManager
    {
        private WcfSession mUpdate;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.SessionUpdated;

        public List<WcfEventLog> RecordedEvents { get; } = new List<WcfEventLog>();

        // public method(s)
        public SessionUpdater(WcfSession update)
        {
            mUpdate = update;
        }

        public string GetUpdateType()
        {
            return nameof(SessionUpdater);
        }

        public string GetUpdateInfo()
        {
            return mUpdate?.LogInfo() ?? "(Empty)";

        }

        public string GetPreviousInfo()
        {
            return "(Empty)";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return new List<WcfEventLog>();
        }

        public List<ToolControlSystem.ValidationError> Validate(LogInfo logInfo)
        {
            return new List<ToolControlSystem.ValidationError>(0);
        }

        public void ManageUpdate(LogInfo logInfo)
        {
            SessionDb dbSession = new SessionDb(logInfo.DbConnection);
            WcfSession record = dbSession.GetFromIndex(mUpdate.LocationID, mUpdate.SessionID);
            // Repeating the same session is harmless: the second call finds the row and writes
            // nothing.
            if (record == null)
            {
                dbSession.Add(mUpdate);
            }
        }
    }
}
