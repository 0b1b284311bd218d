using System.Collections.Generic;
using ToolControlSystem.Wcf;
using static ToolControlSystem.EventLog.EventLog;
using static ToolControlSystem.EventLog.DbChange.EmployeeAccessLogBuilder;
using ToolControlSystem.Enums;

namespace Database.ChangeLogging
{
    /// <summary>
    /// Provides extension methods for the WcfAccessGroup class to generate event log entries with the
    /// changes between the passed WcfAccessGroup object and the old one.
    /// </summary>
    public static class EmployeeAccessChangeLogger
    {
        /// <summary>
        /// Returns a List of WcfEventLogs containing change events for each property on the item that changed
        /// compared to the old item.
        /// </summary>
        /// <param name="update">The updated Employee Access whose changes will be logged as events.</param>
        /// <param name="old">The presumed unchanged Employee Access whose value will be compared to for changes.</param>
        /// <param name="info">Log info of the user triggering the change.</param>
        /// <param name="employeeHomeLocationId">The home location ID associated with this employee and access record.</param>
        /// <returns>A list of WcfEventLog entries with change event data.</returns>
        public static List<WcfEventLog> LogChanges(this WcfEmployeeAccess update, WcfEmployeeAccess old,
           int employeeHomeLocationId, LogInfo info)
        {
            List<WcfEventLog> eventLogs = new List<WcfEventLog>();
            // With no old record, a delete has nothing to remove, and an add produces only the
            // Added entry.
            if (old == null)
            {
                if (update.Delete)
                {
                    // Nothing to delete if old data does not exist.
                    return eventLogs;
                }
                eventLogs.Add(Added(info.LogTime, info.EmployeeId, update.EmployeeId, employeeHomeLocationId));
                // This placeholder is not read again, so the new password is not also logged as a
                // change.
                old = new WcfEmployeeAccess() { EmployeeId = update.EmployeeId };
            }
            else if (update.Delete)
            {
                eventLogs.Add(Deleted(info.LogTime, info.EmployeeId, update.EmployeeId, employeeHomeLocationId));
            }
            else if (update.PwHash != old.PwHash || update.PwSalt != old.PwSalt)
            {
                eventLogs.Add(PasswordChanged(info.LogTime, info.EmployeeId, update.EmployeeId, employeeHomeLocationId));
            }

            return eventLogs;
        }
    }
}
