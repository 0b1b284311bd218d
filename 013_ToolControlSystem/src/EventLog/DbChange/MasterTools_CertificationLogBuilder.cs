/*
 * Builds event-log records for a certification added to or deleted from a master tool. Both
 * factories fill the same fields and differ only in the action code, with the root location as the
 * source.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    public class MasterTools_CertificationLogBuilder
    {
        /// <summary>
        /// The certificate name is stored as text in Data, next to the tool id in DataIDIs, so the
        /// entry names the certificate without a lookup.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int masterToolId, string toolcertificateName) => new WcfEventLog
        {
            Action = LogActions.MasterToolCertificationAdded,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.MasterTools,
            DataIDIs = masterToolId,
            Data = toolcertificateName
        };

        /// <summary>
        /// Like Added, a null eventTime is replaced by DateTime.UtcNow.
        /// </summary>
        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, int masterToolId, string toolcertificateName) => new WcfEventLog
        {
            Action = LogActions.MasterToolCertificationDeleted,
            EventTime = eventTime ?? DateTime.UtcNow,
            EmployeeId = employeeId,
            ParentSourceID = EventLog.ROOT_LOCATION_ID,
            DataType = EventLogDataTypes.MasterTools,
            DataIDIs = masterToolId,
            Data = toolcertificateName
        };
    }
}
