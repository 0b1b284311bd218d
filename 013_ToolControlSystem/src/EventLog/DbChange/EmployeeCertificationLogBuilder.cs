/*
 * Builds log entries for certifications added to or removed from an employee. Both factories
 * record the actor, the affected employee and that employee's home location. They put the
 * certification id in DataIDIs and its name in Data under EventLogDataTypes.Certifications.
 */
using ToolControlSystem.Wcf;
using System;
using ToolControlSystem.Enums;

namespace ToolControlSystem.EventLog.DbChange
{
    public class EmployeeCertificationLogBuilder
    {
        /// <summary>
        /// Id and name are copied as given; nothing here checks that they refer to the same
        /// certification.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeLocId,
            int certificationId, string certificationName)
        {
            return new WcfEventLog()
            {
                Action = LogActions.EmployeeCertificationAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeLocId,
                DataType = EventLogDataTypes.Certifications,
                DataIDIs = certificationId,
                Data = certificationName,
            };
        }

        /// <summary>
        /// Differs from Added only in the LogActions value.
        /// </summary>
        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, int affectedEmployeeId, int affectedEmployeeHomeLocId,
            int certificationId, string certificationName)
        {
            return new WcfEventLog()
            {
                Action = LogActions.EmployeeCertificationDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeLocId,
                DataType = EventLogDataTypes.Certifications,
                DataIDIs = certificationId,
                Data = certificationName,
            };
        }
    }
}
