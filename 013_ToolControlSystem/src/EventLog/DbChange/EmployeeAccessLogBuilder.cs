/*
 * Builds log entries for an employee's access being added or deleted, or the password changed.
 * Each factory records who acted in EmployeeId, whose access changed in AffectedEmployeeId, and
 * that employee's home location in ParentAffEmpID. The time defaults to DateTime.UtcNow.
 */
using ToolControlSystem.Wcf;
using System;
using ToolControlSystem.Enums;

namespace ToolControlSystem.EventLog.DbChange
{
    public class EmployeeAccessLogBuilder
    {
        /// <summary>
        /// No DataType or Data is set, so the LogActions value alone tells these entries apart.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeLocationId)
        {
            return new WcfEventLog()
            {
                Action = LogActions.EmployeeAccessAdded,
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
                Action = LogActions.EmployeeAccessDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeLocationId,
            };
        }

        /// <summary>
        /// No Data field is set, so neither the old nor the new password is written into the
        /// record; only the fact and the people involved are logged.
        /// </summary>
        public static WcfEventLog PasswordChanged(DateTime? eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeLocationId)
        {
            return new WcfEventLog()
            {
                Action = LogActions.EmployeePasswordChange,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeLocationId,
            };
        }
    }
}
