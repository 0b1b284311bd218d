/*
 * Builds log entries for an employee's PIN being added, deleted or changed. Each factory records
 * the acting employee, the affected employee and that employee's home location. The time defaults
 * to DateTime.UtcNow.
 */
using ToolControlSystem.Wcf;
using System;
using ToolControlSystem.Enums;

namespace ToolControlSystem.EventLog.DbChange
{
    public class EmployeePinLogBuilder
    {
        /// <summary>
        /// Apart from the LogActions value, the three factories build identical records.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeLocationId)
        {
            return new WcfEventLog()
            {
                Action = LogActions.EmployeePinAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeLocationId,
            };
        }

        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeLocationId)
        {
            return new WcfEventLog()
            {
                Action = LogActions.EmployeePinDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeLocationId,
            };
        }

        /// <summary>
        /// No PIN value, old or new, is written to the entry. Data stays unset, so the log shows
        /// only that a change happened and who made it.
        /// </summary>
        public static WcfEventLog Changed(DateTime? eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeLocationId)
        {
            return new WcfEventLog()
            {
                Action = LogActions.EmployeePinChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeLocationId,
            };
        }
    }
}
