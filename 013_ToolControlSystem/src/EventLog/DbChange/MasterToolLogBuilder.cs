/*
 * Builds WcfEventLog records for changes to a master tool itself: creation, deactivation and
 * reactivation, image updates, edits to description, issue behavior, issue unit, issue and return
 * verification, part number and default tolerance, two boolean flags, and user-defined fields.
 * Each method fills a new object with the action and the time, using DateTime.UtcNow when none is
 * given. It also sets the root location as parent source, data type MasterTools, and the tool id
 * in DataIDIs. Before-and-after pairs go through EventLog.FormatDataFieldForChange, or its
 * WithLabel form for user-defined fields. Some methods pass employeeId through CheckEmployeeId,
 * which turns -1 into null; the rest store it as given.
 */
using System;

using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;


namespace ToolControlSystem.EventLog.DbChange
{
    public static class MasterToolLogBuilder
    {
        /// <summary>
        /// Creation carries no Data. CheckEmployeeId stores -1 as no employee (null), while any
        /// other value, 0 included, is kept.
        /// </summary>
        public static WcfEventLog Added(DateTime ? eventTime, int employeeId, int masterToolId)
        {
            return new WcfEventLog
                {
                    Action = LogActions.MasterToolAdded,
                    EventTime = eventTime ?? DateTime.UtcNow,
                    EmployeeId = CheckEmployeeId(employeeId),
                    ParentSourceID = EventLog.ROOT_LOCATION_ID,
                    DataType = EventLogDataTypes.MasterTools,
                    DataIDIs = masterToolId
                };
        }

        /// <summary>
        /// No Data is set. employeeId is stored unchanged, so -1 stays -1 here, unlike in Added.
        /// </summary>
        public static WcfEventLog Deactivated(DateTime ? eventTime, int employeeId, int masterToolId)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterToolDeactivated,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId
            };
        }

        /// <summary>
        /// Counterpart of Deactivated with the same fields; only the action differs, and employeeId
        /// is again stored unchanged.
        /// </summary>
        public static WcfEventLog Reactivated(DateTime? eventTime, int employeeId, int masterToolId)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterToolReactivated,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId
            };
        }

        /// <summary>
        /// The old and new descriptions go to FormatDataFieldForChange without a label, because the
        /// action already names the field. -1 for employeeId becomes null.
        /// </summary>
        public static WcfEventLog DescriptionChanged(DateTime? eventTime, int employeeId, int masterToolId, string descriptionWas, string descriptionIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterToolDescriptionChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = CheckEmployeeId(employeeId),
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChange(descriptionWas, descriptionIs)
            };
        }

        /// <summary>
        /// Stores only the new behavior name rather than a before-and-after pair, so this entry
        /// cannot show the previous behavior.
        /// </summary>
        public static WcfEventLog IssueBehaviorSet(DateTime? eventTime, int employeeId, int masterToolId, string issueBehaviorName)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterToolIssueBehaviorSet,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = CheckEmployeeId(employeeId),
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = issueBehaviorName
            };
        }

        /// <summary>
        /// Records only that the image changed; no Data is set, so the entry holds nothing about
        /// the image itself.
        /// </summary>
        public static WcfEventLog ImageUpdatedChanged(DateTime? eventTime, int employeeId, int masterToolId)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterToolImageUpdatedChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId
            };
        }

        /// <summary>
        /// The old and new issue unit names are formatted as a change; employeeId goes through
        /// CheckEmployeeId.
        /// </summary>
        public static WcfEventLog IssueUnitChanged(DateTime? eventTime, int employeeId, int masterToolId, string issueUnitNameWas, string issueUnitNameIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterToolIssueUnitChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = CheckEmployeeId(employeeId),
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChange(issueUnitNameWas, issueUnitNameIs)
            };
        }

        /// <summary>
        /// Verification names are formatted as a change, but employeeId is stored as given, with no
        /// -1 mapping.
        /// </summary>
        public static WcfEventLog IssueVerifyChanged(DateTime? eventTime, int employeeId, int masterToolId, string verificationNameWas, string verificationNameIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterToolIssueVerifyChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChange(verificationNameWas, verificationNameIs)
            };
        }
        /// <summary>
        /// Part number change; employeeId goes through CheckEmployeeId, so -1 is stored as null.
        /// </summary>
        public static WcfEventLog PartNumberChanged(DateTime? eventTime, int employeeId, int masterToolId, string partNumberWas, string partNumberIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterToolPartNumberChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = CheckEmployeeId(employeeId),
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChange(partNumberWas, partNumberIs)
            };
        }

        /// <summary>
        /// Same shape as IssueVerifyChanged, tagged with the return-verification action; employeeId
        /// is stored as given.
        /// </summary>
        public static WcfEventLog ReturnVerifyChanged(DateTime? eventTime, int employeeId, int masterToolId, string verificationNameWas, string verificationNameIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterToolReturnVerifyChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChange(verificationNameWas, verificationNameIs)
            };
        }

        /// <summary>
        /// The tolerance values arrive as strings, so their formatting is up to the caller;
        /// employeeId is stored as given.
        /// </summary>
        public static WcfEventLog DefaultToleranceChanged(DateTime? eventTime, int employeeId, int masterToolId, string defaultToleranceWas, string defaultToleranceIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterToolDefaultToleranceChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChange(defaultToleranceWas, defaultToleranceIs)
            };
        }

        /// <summary>
        /// The previous value is not passed in; it is taken to be the opposite of value. With value
        /// true, the old side is "False" and the new side is "True"; with false, the two swap. The
        /// entry is only accurate when the flag really flipped.
        /// </summary>
        public static WcfEventLog RecordChildEventsChanged(DateTime? eventTime, int employeeId, int masterToolId, bool value)
        {
            var log = new WcfEventLog
            {
                Action = LogActions.MasterToolRecordChildEventsChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChange(!value ? bool.TrueString: bool.FalseString, 
                    value ? bool.TrueString : bool.FalseString)
            };
            return log;
        }

        /// <summary>
        /// Uses the same inferred-old-value scheme as RecordChildEventsChanged, here for the
        /// status-on-kit-mismatch flag.
        /// </summary>
        public static WcfEventLog StatusOnKitMismatchChanged(DateTime? eventTime, int employeeId, int masterToolId, bool value)
        {
            var log = new WcfEventLog
            {
                Action = LogActions.MasterToolStatusOnKitMismatchChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChange(!value ? bool.TrueString : bool.FalseString,
                    value ? bool.TrueString : bool.FalseString)
            };
            return log;
        }

        /// <summary>
        /// title labels the change, so entries for different user-defined fields share one action
        /// yet differ in Data. The parameter named old is the prior value and newValue is the
        /// current one.
        /// </summary>
        public static WcfEventLog UserDefinedFieldChanged(DateTime? eventTime, int employeeId, int masterToolId, string title, string old, string newValue)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterToolUserDefinedFieldChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(title, old, newValue)
            };
        }

        #region Private helper methods

        /// <summary>
        /// Maps -1 to null, so -1 gives null and 42 gives 42. Only the five builders that call this
        /// apply the mapping.
        /// </summary>
        static int? CheckEmployeeId(int empId)
        {
            return empId != -1 ? empId : (int?)null;
        }

        #endregion
    }
}
