/*
 * Builds the event-log records for a tool's assignment to an employee being added or removed. The
 * two static methods differ only in the Action they set. Each returns a new WcfEventLog and does
 * not store it.
 */
using System;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;

namespace ToolControlSystem.EventLog.DbChange
{
    public class AssignedToolLogBuilder
    {
        public static WcfEventLog EmployeeAssigned(DateTime? eventTime, int? employeeId, int affectedEmployeeId, int toolId, int toolHomeId, int toolHomeParentId)
        {
            // Any negative caller id becomes null, so no employee is recorded; for example, -1
            // gives null. A null id compares false here and stays null.
            if (employeeId < 0)
            {
                employeeId = null;
            }

            var eventLogItem = new WcfEventLog
            {
                Action = LogActions.ToolAssignedToEmployee,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ToolId = toolId,
                LocationSourceID = toolHomeId,
                ParentSourceID = toolHomeParentId
            };

            return eventLogItem;
        }

        public static WcfEventLog EmployeeRemoved(DateTime? eventTime, int? employeeId, int affectedEmployeeId, int toolId, int toolHomeId, int toolHomeParentId)
        {
            if (employeeId < 0)
            {
                employeeId = null;
            }

            var eventLogItem = new WcfEventLog
            {
                Action = LogActions.ToolAssignmentRemoved,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ToolId = toolId,
                LocationSourceID = toolHomeId,
                ParentSourceID = toolHomeParentId
            };

            return eventLogItem;
        }
    }
}
