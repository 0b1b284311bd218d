/*
 * Builds event-log entries for an authentication domain being added or deleted.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    public class UserDomainLogBuilder
    {
        /// <summary>
        /// No DataType or DataIDIs is set, so the domain is identified only by its name in Data,
        /// under the root location.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, string domainName)
        {
            return new WcfEventLog
            {
                Action = LogActions.AuthenticationDomainAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = domainName
            };
        }

        /// <summary>
        /// Matches Added apart from the action.
        /// </summary>
        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, string domainName)
        {
            return new WcfEventLog
            {
                Action = LogActions.AuthenticationDomainDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = domainName
            };
        }
    }
}
