/*
 * Builds the event-log record for a change to a master tool's signature constants, filed under the
 * master tools data type with the root location as source.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    public static class MasterToolsDataLogBuilder
    {
        /// <summary>
        /// A null eventTime falls back to the current UTC time.
        /// </summary>
        public static WcfEventLog SignatureConstantsChanged(DateTime? eventTime, int employeeId, int masterToolId)
            => new WcfEventLog
            {
                Action = LogActions.MasterToolsDataSignatureConstantsChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId
            };
    }
}
