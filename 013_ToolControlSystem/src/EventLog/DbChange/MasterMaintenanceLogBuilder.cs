/*
 * Builds WcfEventLog records that describe changes to a master tool's maintenance settings: a
 * maintenance entry added or deleted, and edits to its overdue and warning thresholds in days,
 * maintenance cycles, times issued and uses. Every method is a factory with no side effects that
 * fills the same fixed fields: the root location as parent source, data type MasterTools, and the
 * master tool id in DataIDIs. The methods differ only in the LogActions value and the Data text.
 * Add and delete store the maintenance type text as Data. Each threshold change passes that text
 * as a label, with the old and new values, to EventLog.FormatDataFieldForChangeWithLabel.
 */
using System;

using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;


namespace ToolControlSystem.EventLog.DbChange
{

    /// <summary>
    /// Holds no fields; every member is static and is called through the type name, and callers own
    /// the returned object.
    /// </summary>
    public class MasterMaintenanceLogBuilder
    {
        /// <summary>
        /// Records a maintenance type being attached to a master tool. A null eventTime becomes
        /// DateTime.UtcNow at the moment this runs, so callers who want the time of the underlying
        /// change must pass it in. employeeId is stored as given, so -1 is not turned into null
        /// here the way MasterToolLogBuilder.CheckEmployeeId does.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int masterToolId, string maintenanceTypeCustomText)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterMaintenanceAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = maintenanceTypeCustomText
            };
        }

        /// <summary>
        /// Same fields as Added except for the deleted action; Data still carries the maintenance
        /// type text, so the entry names which maintenance type was removed.
        /// </summary>
        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, int masterToolId, string maintenanceTypeCustomText)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterMaintenanceDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = maintenanceTypeCustomText
            };
        }
        /// <summary>
        /// Overdue threshold in days. The values arrive as strings, so the caller decides their
        /// formatting, and null or empty strings are handed to the formatter unchanged.
        /// </summary>
        public static WcfEventLog OverdueDaysChanged(DateTime? eventTime, int employeeId, int masterToolId, string maintenanceTypeCustomText, string daysWas, string daysIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterMaintenanceOverdueDaysChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(maintenanceTypeCustomText, daysWas, daysIs)
            };
        }
        /// <summary>
        /// Data is built exactly as in OverdueDaysChanged, so only Action tells an initial-overdue
        /// change apart from an overdue-days change with the same numbers.
        /// </summary>
        public static WcfEventLog InitialOverdueDaysChanged(DateTime? eventTime, int employeeId, int masterToolId, string maintenanceTypeCustomText, string daysWas, string daysIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterMaintenanceInitialOverdueDaysChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(maintenanceTypeCustomText, daysWas, daysIs)
            };
        }
        /// <summary>
        /// Overdue threshold counted in maintenance cycles. The maintenance type text is the label,
        /// so several maintenance types on one master tool give entries that differ in Data.
        /// </summary>
        public static WcfEventLog OverdueMaintenanceCyclesChanged(DateTime? eventTime, int employeeId, int masterToolId, string maintenanceTypeCustomText, string maintenanceCyclesWas, string maintenanceCyclesIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterMaintenanceOverdueMaintenanceCyclesChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(maintenanceTypeCustomText, maintenanceCyclesWas, maintenanceCyclesIs)
            };
        }
        /// <summary>
        /// Overdue threshold counted in times issued; the method name is spelled differently from
        /// its LogActions member, so callers must use it exactly as written.
        /// </summary>
        public static WcfEventLog OverdueTimesIssuedsChanged(DateTime? eventTime, int employeeId, int masterToolId, string maintenanceTypeCustomText, string timesIssuedWas, string timesIssuedIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterMaintenanceOverdueTimesIssuedChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(maintenanceTypeCustomText, timesIssuedWas, timesIssuedIs)
            };
        }
        /// <summary>
        /// Overdue threshold counted in uses, built the same way as the other overdue changes.
        /// </summary>
        public static WcfEventLog OverdueUsesChanged(DateTime? eventTime, int employeeId, int masterToolId, string maintenanceTypeCustomText, string usesWas, string usesIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterMaintenanceOverdueUsesChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(maintenanceTypeCustomText, usesWas, usesIs)
            };
        }
        /// <summary>
        /// First of the warning-threshold builders, which mirror the overdue builders method for
        /// method and differ only in Action. A warning change and an overdue change with identical
        /// values produce identical Data.
        /// </summary>
        public static WcfEventLog WarningDaysChanged(DateTime? eventTime, int employeeId, int masterToolId, string maintenanceTypeCustomText, string daysWas, string daysIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterMaintenanceWarningDaysChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(maintenanceTypeCustomText, daysWas, daysIs)
            };
        }
        /// <summary>
        /// Warning threshold counted in maintenance cycles; the old and new values are passed
        /// through as strings.
        /// </summary>
        public static WcfEventLog WarningMaintenanceCyclesChanged(DateTime? eventTime, int employeeId, int masterToolId, string maintenanceTypeCustomText, string maintenanceCyclesWas, string maintenanceCyclesIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterMaintenanceWarningMaintenanceCyclesChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(maintenanceTypeCustomText, maintenanceCyclesWas, maintenanceCyclesIs)
            };
        }
        /// <summary>
        /// Warning threshold counted in times issued; the name is spelled the same way as its
        /// overdue counterpart.
        /// </summary>
        public static WcfEventLog WarningTimesIssuedsChanged(DateTime? eventTime, int employeeId, int masterToolId, string maintenanceTypeCustomText, string timesIssuedWas, string timesIssuedIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterMaintenanceWarningTimesIssuedChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(maintenanceTypeCustomText, timesIssuedWas, timesIssuedIs)
            };
        }
        /// <summary>
        /// Warning threshold counted in uses; it is the last of the four warning units: days,
        /// cycles, times issued and uses.
        /// </summary>
        public static WcfEventLog WarningUsesChanged(DateTime? eventTime, int employeeId, int masterToolId, string maintenanceTypeCustomText, string usesWas, string usesIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterMaintenanceWarningUsesChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(maintenanceTypeCustomText, usesWas, usesIs)
            };
        }


    }

}
