/*
 * Builds WcfEventLog entries for custom report changes. Each entry is filed under
 * EventLog.ROOT_LOCATION_ID with DataType Reports and the report's ID in DataIDIs. A null
 * eventTime becomes the current UTC time, and employeeId is always stored as given. Added, Deleted
 * and DataChanged write Data as the localized GUIStrings.Name label, then " = ", then the name.
 * The name and description changes use EventLog.FormatDataFieldForChange with the old value first.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    public static class ReportLogBuilder
    {
        #region Static Public methods

        /// <summary>
        /// Data is built by plain string concatenation. A null name adds nothing, so the text then
        /// ends in " = ".
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int id, string name)
        {
            return new WcfEventLog
            {
                Action = LogActions.CustomReportAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Reports,
                DataIDIs = id,
                Data = GUIStrings.Name + " = " + name
            };
        }

        /// <summary>
        /// Uses the same layout as Added, so an entry for a deleted report still carries its ID and
        /// name.
        /// </summary>
        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, int id, string name)
        {
            return new WcfEventLog
            {
                Action = LogActions.CustomReportDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Reports,
                DataIDIs = id,
                Data = GUIStrings.Name + " = " + name
            };
        }

        public static WcfEventLog NameChanged(DateTime? eventTime, int employeeId, int id, string nameWas, string nameIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.CustomReportNameChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Reports,
                DataIDIs = id,
                Data = EventLog.FormatDataFieldForChange(nameWas, nameIs)
            };
        }

        /// <summary>
        /// The old and new descriptions are passed in that order. The report name is not included,
        /// so only the ID in DataIDIs ties the entry to a report.
        /// </summary>
        public static WcfEventLog DescriptionChanged(DateTime? eventTime, int employeeId, int id, string descriptionWas, string descriptionIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.CustomReportDescriptionChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Reports,
                DataIDIs = id,
                Data = EventLog.FormatDataFieldForChange(descriptionWas, descriptionIs)
            };
        }

        /// <summary>
        /// Records that the report's content changed without saying what changed. Data carries only
        /// the name label, the same as in Added and Deleted.
        /// </summary>
        public static WcfEventLog DataChanged(DateTime? eventTime, int employeeId, int id, string name)
        {
            return new WcfEventLog
            {
                Action = LogActions.CustomReportDataChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Reports,
                DataIDIs = id,
                Data = GUIStrings.Name + " = " + name
            };
        }

        #endregion
    }
}
