/*
 * Logs a bare marker when a master tool's signature constants differ; the entry carries no old or
 * new values.
 */
using System.Collections.Generic;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace Database.ChangeLogging
{
    public static class MasterToolsDataChangeLogger
    {
        public static List<WcfEventLog> LogChanges(this WcfMasterToolData update, WcfMasterToolData old, LogInfo info)
        {
            List<WcfEventLog> events = new List<WcfEventLog>();

            // With no previous record this compares against null, so a new record logs only if it
            // has signature constants, and no Added entry is produced.
            if (update.SignatureConstants != old?.SignatureConstants)
            {
                events.Add(MasterToolsDataLogBuilder.SignatureConstantsChanged(info.LogTime, info.EmployeeId, update.MasterToolId));
            }

            return events;
        }
    }
}
