/*
 * Builds the event log record for a change to a pocket's tolerance, tagged
 * EventLogDataTypes.Pockets with the pocket id, its drawer, its home and parent locations and the
 * tool currently in it.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    public static class PocketLogBuilder
    {
        public static WcfEventLog ToleranceChanged(DateTime? eventTime, int employeeId, int pocketId, int locationHomeId,
            int locationParentId, int? currentToolId, int drawer, string toleranceWas, string toleranceIs)
        {
            // ToolId is nullable, so a pocket with no tool still logs; a null eventTime becomes
            // DateTime.UtcNow.
            return new WcfEventLog
            {
                Action = LogActions.ToolToleranceChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = currentToolId,
                DataType = EventLogDataTypes.Pockets,
                DataIDIs = pocketId,
                LocationSourceID = locationHomeId,
                ParentSourceID = locationParentId,
                Drawer = drawer,
                Data = EventLog.FormatDataFieldForChange(toleranceWas, toleranceIs)
            };
        }
    }
}
