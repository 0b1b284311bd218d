/*
 * Builds WcfEventLog records for changes to a tool's maintenance counters and dates, one method
 * per tracked value. Each record ties the change to the tool and its home location, and names the
 * maintenance type through DataType MaintenanceTypes and DataIDIs. Data holds a labelled before
 * and after text, using the type's custom text as the label. Counters arrive as strings, and dates
 * arrive as nullable DateTimes that go through the date-only formatter. Methods share no state and
 * can be called in any order.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    public class ToolMaintenancesLogBuilder
    {
        /// <summary>
        /// DataIDIs holds the maintenance type, not a new value. The cycle counts themselves appear
        /// only in the Data text, labelled with maintenanceTypeCustomText.
        /// </summary>
        public static WcfEventLog ToolCyclesChanged(DateTime? eventTime, int? employeeId, int toolId,
            int locationHomeId,
            int locationHomeParentId, int maintenanceTypeId, string maintenanceTypeCustomText, string cyclesWas,
            string cyclesIs)
        {
            // Any negative id is treated as no employee and stored as null: -1 becomes null, while
            // 0 stays 0. A null input stays null because a lifted comparison with null is false.
            // All five methods in this class apply the same rule.
            if (employeeId < 0) employeeId = null;
            return new WcfEventLog
            {
                Action = LogActions.ToolMaintenanceCyclesChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                LocationSourceID = locationHomeId,
                ParentSourceID = locationHomeParentId,
                DataType = EventLogDataTypes.MaintenanceTypes,
                DataIDIs = maintenanceTypeId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(maintenanceTypeCustomText, cyclesWas, cyclesIs),
            };
        }

        /// <summary>
        /// Dates go through FormatDataFieldForDateOnlyChangeWithLabel. Both sides are nullable, so
        /// a due date that was unset before, or is being cleared now, can still be passed in.
        /// </summary>
        public static WcfEventLog ToolDateDueChanged(DateTime? eventTime, int? employeeId, int toolId,
            int locationHomeId, int locationHomeParentId, int maintenanceTypeId, string maintenanceTypeCustomText,
            DateTime? dateDueWas, DateTime? dateDueIs)
        {
            if (employeeId < 0) employeeId = null;
            return new WcfEventLog
            {
                Action = LogActions.ToolMaintenanceDateDueChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                LocationSourceID = locationHomeId,
                ParentSourceID = locationHomeParentId,
                DataType = EventLogDataTypes.MaintenanceTypes,
                DataIDIs = maintenanceTypeId,
                Data = EventLog.FormatDataFieldForDateOnlyChangeWithLabel(maintenanceTypeCustomText, dateDueWas,
                    dateDueIs)
            };
        }

        /// <summary>
        /// Same shape as ToolDateDueChanged, applied to the last maintenance date under its own
        /// action.
        /// </summary>
        public static WcfEventLog ToolDateLastMaintenanceChanged(DateTime? eventTime, int? employeeId, int toolId,
            int locationHomeId, int locationHomeParentId, int maintenanceTypeId, string maintenanceTypeCustomText,
            DateTime? dateLastMaintenanceChangedWas, DateTime? dateLastMaintenanceChangedIs)
        {
            if (employeeId < 0) employeeId = null;
            return new WcfEventLog
            {
                Action = LogActions.ToolMaintenanceDateLastMaintenanceChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                LocationSourceID = locationHomeId,
                ParentSourceID = locationHomeParentId,
                DataType = EventLogDataTypes.MaintenanceTypes,
                DataIDIs = maintenanceTypeId,
                Data = EventLog.FormatDataFieldForDateOnlyChangeWithLabel(maintenanceTypeCustomText,
                    dateLastMaintenanceChangedWas, dateLastMaintenanceChangedIs)
            };
        }

        /// <summary>
        /// Times issued follows the cycles pattern: string counts labelled with the maintenance
        /// type text, and the type id in DataIDIs.
        /// </summary>
        public static WcfEventLog ToolTimesIssuedsChanged(DateTime? eventTime, int? employeeId, int toolId,
            int locationHomeId,
            int locationHomeParentId, int maintenanceTypeId, string maintenanceTypeCustomText, string timesIssuedWas,
            string timesIssuedIs)
        {
            if (employeeId < 0) employeeId = null;
            return new WcfEventLog
            {
                Action = LogActions.ToolMaintenanceTimesIssuedChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                LocationSourceID = locationHomeId,
                ParentSourceID = locationHomeParentId,
                DataType = EventLogDataTypes.MaintenanceTypes,
                DataIDIs = maintenanceTypeId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(maintenanceTypeCustomText, timesIssuedWas,
                    timesIssuedIs),
            };
        }

        /// <summary>
        /// Uses follow the same pattern as cycles and times issued, under the
        /// ToolMaintenanceUsesChanged action.
        /// </summary>
        public static WcfEventLog ToolUsesChanged(DateTime? eventTime, int? employeeId, int toolId,
            int locationHomeId,
            int locationHomeParentId, int maintenanceTypeId, string maintenanceTypeCustomText, string usesWas,
            string usesIs)
        {
            if (employeeId < 0) employeeId = null;
            return new WcfEventLog
            {
                Action = LogActions.ToolMaintenanceUsesChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                LocationSourceID = locationHomeId,
                ParentSourceID = locationHomeParentId,
                DataType = EventLogDataTypes.MaintenanceTypes,
                DataIDIs = maintenanceTypeId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(maintenanceTypeCustomText, usesWas, usesIs),
            };
        }
    }
}
