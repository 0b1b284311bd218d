/*
 * Builds the single event-log entry recording that the work order whitelist was updated. The entry
 * carries no Data payload.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    public static class WorkOrderWhiteListLogBuilder
    {
        /// <summary>
        /// Only the action, the time, the acting employee and the root parent are set, so the entry
        /// does not say what changed.
        /// </summary>
        public static WcfEventLog Updated(DateTime? eventTime, int employeeId)
        {
            return new WcfEventLog
            {
                Action = LogActions.WorkOrderWhitelistUpdated,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID
            };
        }
    }
}
