/*
 * Creates log entries for a certification attached to or removed from a master tool. Each entry
 * records the acting employee, the tool id and the certification name under the master tools data
 * type.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    public class MasterTools_CertificationsLogBuilder
    {
        /// <summary>
        /// The certification name goes into Data. When no eventTime is given, the entry is stamped
        /// with DateTime.UtcNow.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int masterToolId, string certificationName) => new WcfEventLog
        {
            Action = LogActions.MasterToolCertificationAdded,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.MasterTools,
            DataIDIs = masterToolId,
            Data = certificationName
        };

        /// <summary>
        /// Same field mapping as Added, but with the deletion action code.
        /// </summary>
        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, int masterToolId, string certificationName) => new WcfEventLog
        {
            Action = LogActions.MasterToolCertificationDeleted,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.MasterTools,
            DataIDIs = masterToolId,
            Data = certificationName
        };
    }
}
