/*
 * Builds event-log entries for a unit being added or deleted. Each is typed Units, with the unit
 * id in DataIDIs, and is parented to the root location.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    public static class UnitLogBuilder
    {
        /// <summary>
        /// Data pairs the language label with the unit name through
        /// EventLog.FormatDataFieldForNameWithLabel, so the entry records which language's name was
        /// given. A null eventTime becomes the current UTC time.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int unitId, string language, string unitName)
        {
            return new WcfEventLog
            {
                Action = LogActions.UnitAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                DataType = EventLogDataTypes.Units,
                DataIDIs = unitId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.FormatDataFieldForNameWithLabel(language, unitName)
            };
        }

        /// <summary>
        /// Same fields as Added; only the action differs.
        /// </summary>
        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, int unitId, string language, string unitName)
        {
            return new WcfEventLog
            {
                Action = LogActions.UnitDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                DataType = EventLogDataTypes.Units,
                DataIDIs = unitId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.FormatDataFieldForNameWithLabel(language, unitName)
            };
        }
    }
}
