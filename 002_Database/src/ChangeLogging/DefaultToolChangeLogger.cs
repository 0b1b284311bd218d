using System.Collections.Generic;
using ToolControlSystem.Wcf;
using static ToolControlSystem.EventLog.DbChange.DefaultToolLogBuilder;
using ToolControlSystem.Enums;

namespace Database.ChangeLogging
{
    /// <summary>
    /// Provides extension methods for the WcfDefaultTool class to generate event log entries with the
    /// changes between the passed WcfDefaultTool object and the old one.
    /// </summary>
    public static class DefaultToolChangeLogger
    {
        /// <summary>
        /// Returns a List of WcfEventLogs containing change events for each property on the item that changed
        /// compared to the old item.
        /// </summary>
        /// <param name="update">The updated default tool whose changes will be logged as events.</param>
        /// <param name="old">The presumed unchanged default tool whose value will be compared to for changes.</param>
        /// <param name="info">Log info of the user triggering the change.</param>
        /// <returns>A list of WcfEventLog entries with change event data.</returns>
        public static List<WcfEventLog> LogChanges(this WcfDefaultTool update, WcfDefaultTool old, LogInfo info)
        {
            List<WcfEventLog> logs = new List<WcfEventLog>();
            // Nothing is logged when there is no old item, so adding a default tool produces no
            // entry. Only a change to the master default is tracked.
            if (old != null && old.MasterIdDefault != update.MasterIdDefault)
            {
                logs.Add(MasterDefaultChanged(info.LogTime,
                    info.EmployeeId, update.PartNumber, old.MasterIdDefault, update.MasterIdDefault));
            }

            return logs;
        }
    }
}
