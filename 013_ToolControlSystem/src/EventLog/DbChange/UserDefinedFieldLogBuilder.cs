/*
 * Builds event-log entries for a user-defined column being added, deleted or renamed. Each entry
 * is typed UserDefinedFieldTarget and stores the target table enum, cast to int, as DataIDIs. The
 * log therefore identifies the table the column belongs to, not the column itself, and the column
 * name goes in Data. Every entry is parented to the root location, and a null eventTime becomes
 * the current UTC time.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    public static class UserDefinedFieldLogBuilder
    {
        /// <summary>
        /// Data holds the column name as given, with no formatting.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, UserDefinedFieldTargets targetTable, string name)
        {
            return new WcfEventLog
            {
                Action = LogActions.UserDefinedColumnAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.UserDefinedFieldTarget,
                DataIDIs = (int)targetTable,
                Data = name
            };
        }

        /// <summary>
        /// Mirrors Added, with the delete action.
        /// </summary>
        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, UserDefinedFieldTargets targetTable, string name)
        {
            return new WcfEventLog
            {
                Action = LogActions.UserDefinedColumnDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.UserDefinedFieldTarget,
                DataIDIs = (int)targetTable,
                Data = name
            };
        }

        /// <summary>
        /// A rename records the old and new names labelled with the language through
        /// EventLog.FormatDataFieldForChangeWithLabel, so the change is tied to one language.
        /// </summary>
        public static WcfEventLog NameChanged(DateTime? eventTime, int employeeId, UserDefinedFieldTargets targetTable, string language, string nameWas, string nameIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.UserDefinedColumnNameChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.UserDefinedFieldTarget,
                DataIDIs = (int)targetTable,
                Data = EventLog.FormatDataFieldForChangeWithLabel(language, nameWas, nameIs)
            };
        }
    }
}
