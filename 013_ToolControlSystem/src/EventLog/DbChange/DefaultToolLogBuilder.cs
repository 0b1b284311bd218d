/*
 * Builds the log entry for a change of the master tool assigned to a default part number, typed as
 * EventLogDataTypes.MasterTools at the root location.
 */
using ToolControlSystem.Wcf;
using System;
using ToolControlSystem.Enums;

namespace ToolControlSystem.EventLog.DbChange
{
    public class DefaultToolLogBuilder
    {
        /// <summary>
        /// Either master tool id may be null and is stored unchanged in DataIDWas or DataIDIs,
        /// while the part number becomes Data.
        /// </summary>
        public static WcfEventLog MasterDefaultChanged(DateTime? eventTime, int employeeId, string defaultPartNumber, int? masterToolIdWas, int? masterToolIdIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.DefaultToolsMasterDefaultChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDWas = masterToolIdWas,
                DataIDIs = masterToolIdIs,
                Data = defaultPartNumber,
            };
        }
    }
}
