using System;
using ToolControlSystem.Enums;
namespace ToolControlSystem.EventLog.DbChange
{
    /// <summary>
    /// A wrapper for IDbChangeDbLogger creation for audit types
    /// </summary>
    public static class AuditTypeLogBuilder
    {
        /// <summary>
        /// Created a new Wcf Event Log for an AuditType being Added
        /// </summary>
        /// <param name="id"></param>
        /// <param name="eventTime"></param>
        /// <param name="employeeId">The EmployeeID the action was executed by</param>
        /// <param name="name">The Name of the AuditType</param>
        /// <returns>A new event log</returns>
        public static Wcf.WcfEventLog Added(DateTime? eventTime, int employeeId, int id, string name)
        {
            // When eventTime is null the entry is stamped with the current UTC time, so callers
            // replaying a past change must pass its time explicitly. ParentSourceID is always the
            // root location because audit types are not tied to one device.
            return new Wcf.WcfEventLog
            {
                Action = LogActions.AuditTypeAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.AuditType,
                DataIDIs = id,
                Data = name
            };
        }
        /// <summary>
        /// Created a new Wcf Event Log for an AuditType being Deleted
        /// </summary>
        /// <param name="id"></param>
        /// <param name="eventTime"></param>
        /// <param name="employeeId">The EmployeeID the action was executed by</param>
        /// <param name="name">The Name of the AuditType</param>
        /// <returns>A new event log</returns>
        public static Wcf.WcfEventLog Deleted(DateTime? eventTime, int employeeId, int id, string name)
        {
            return new Wcf.WcfEventLog
            {
                Action = LogActions.AuditTypeDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.AuditType,
                DataIDIs = id,
                Data = name
            };
        }
        /// <summary>
        /// Created a new Wcf Event Log for an AuditType Custom Text (CTA) Changed
        /// </summary>
        /// <param name="id"></param>
        /// <param name="eventTime"></param>
        /// <param name="employeeId">The EmployeeID the action was executed by</param>
        /// <param name="name">The Name of the AuditType</param>
        /// <param name="language">The Language of the User Interface to change</param>
        /// <param name="messageIs"></param>
        /// <returns>A new event log</returns>
        public static Wcf.WcfEventLog CustomTextChanged(DateTime? eventTime, int employeeId, int id, string name, string language, string messageIs)
        {
            // The label is the name followed by the language in parentheses with no space between
            // them; for example name "Daily" and language "en" give the label "Daily(en)".
            return new Wcf.WcfEventLog
            {
                Action = LogActions.AuditTypeCustomTextChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.AuditType,
                DataIDIs = id,
                Data = EventLog.FormatDataFieldForNameWithLabel(name + "(" + language + ")", messageIs),
            };
        }
        /// <summary>
        /// Created a new Wcf Event Log for an AuditType's Name Changing
        /// </summary>
        /// <param name="eventTime"></param>
        /// <param name="employeeId">The EmployeeID the action was executed by</param>
        /// <param name="name">The name of the AuditType that got Renamed</param>
        /// <param name="nameWas">The Name of the AuditType before the change</param>
        /// <param name="nameIs">The Name of the AuditType after the change</param>
        /// <returns>A new event log</returns>
        public static Wcf.WcfEventLog NameChanged(DateTime? eventTime, int employeeId, int id, string name, string nameWas, string nameIs)
        {
            // Data holds the audit type's name as the label, plus the old and new names, so an
            // entry can still be read after later renames.
            return new Wcf.WcfEventLog
            {
                Action = LogActions.AuditTypeNameChanged,
                EventTime
                 = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.AuditType,
                DataIDIs = id,
                Data = EventLog.FormatDataFieldForChangeWithLabel(name, nameWas, nameIs),
            };
        }

        /// <summary>
        /// toolTypeWas is nullable because an audit type may have had no tool type before. A null
        /// value is passed on as a null "was" string, and how that is shown is left to
        /// FormatDataFieldForChangeWithLabel.
        /// </summary>
        public static Wcf.WcfEventLog ToolTypeChanged(DateTime? eventTime, int employeeId, int id, string name,
            AuditToolTypes? toolTypeWas, AuditToolTypes toolTypeIs)
        {
            return new Wcf.WcfEventLog
            {
                Action = LogActions.AuditTypeToolTypeChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.AuditType,
                DataIDIs = id,
                Data = EventLog.FormatDataFieldForChangeWithLabel(name, toolTypeWas?.ToString(), toolTypeIs.ToString()),
            };
        }

        /// <summary>
        /// As with the tool type, a null previous confirmation type is passed on as a null "was"
        /// value and is not replaced with a default.
        /// </summary>
        public static Wcf.WcfEventLog ConfirmationTypeChanged(DateTime? eventTime, int employeeId, int id,
            string name,
            AuditConfirmationTypes? confirmationTypeWas, AuditConfirmationTypes confirmationTypeIs)
        {
            return new Wcf.WcfEventLog
            {
                Action = LogActions.AuditTypeConfirmationTypeChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.AuditType,
                DataIDIs = id,
                Data = EventLog.FormatDataFieldForChangeWithLabel(name, confirmationTypeWas?.ToString(), confirmationTypeIs.ToString()),
            };
        }

        /// <summary>
        /// Only the new value is passed in, and the old value is taken to be its negation. Callers
        /// must therefore only log this when the flag really flipped; for example true is recorded
        /// as "False" to "True".
        /// </summary>
        public static Wcf.WcfEventLog DualAuditChanged(DateTime? eventTime, int employeeId, int id, string name, bool dualAudit)
        {
            return new Wcf.WcfEventLog
            {
                Action = LogActions.AuditTypeDualAuditChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.AuditType,
                DataIDIs = id,
                Data = EventLog.FormatDataFieldForChangeWithLabel(name, (!dualAudit).ToString(), dualAudit.ToString()),
            };
        }

        /// <summary>
        /// The previous value is derived as !assumeConfirm, so this entry is only accurate when it
        /// is logged for an actual toggle.
        /// </summary>
        public static Wcf.WcfEventLog AssumeConfirmChanged(DateTime? eventTime, int employeeId, int id, string name, bool assumeConfirm)
        {
            return new Wcf.WcfEventLog
            {
                Action = LogActions.AuditTypeAssumeConfirmChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.AuditType,
                DataIDIs = id,
                Data = EventLog.FormatDataFieldForChangeWithLabel(name, (!assumeConfirm).ToString(), assumeConfirm.ToString()),
            };
        }

        /// <summary>
        /// Only the new state is recorded, as the text "Individual" or "Grouped". No previous value
        /// is stored.
        /// </summary>
        public static Wcf.WcfEventLog LockerHubConfirmTypeChanged(DateTime? eventTime, int employeeId, int id, string name, bool isNowIndividualConfirm)
        {
            return new Wcf.WcfEventLog
            {
                Action = LogActions.AuditTypeLockerHubConfirmationTypeChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.AuditType,
                DataIDIs = id,
                Data = EventLog.FormatDataFieldForNameWithLabel(name, isNowIndividualConfirm ? "Individual" : "Grouped"),
            };
        }

        /// <summary>
        /// The direction of the change is carried by the Action (Enabled or Disabled), so Data
        /// holds only the name.
        /// </summary>
        public static Wcf.WcfEventLog LockerHubVerifyPromptChanged(DateTime? eventTime, int employeeId, int id, string name, bool isNowEnabled)
        {
            return new Wcf.WcfEventLog
            {
                Action = isNowEnabled ? LogActions.AuditTypeLockerHubConfirmationVerifyPromptEnabled : LogActions.AuditTypeLockerHubConfirmationVerifyPromptDisabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.AuditType,
                DataIDIs = id,
                Data = name,
            };
        }

        /// <summary>
        /// The on/off state is encoded in the Action rather than in Data, the same as for the
        /// verify prompt.
        /// </summary>
        public static Wcf.WcfEventLog LockerHubTagConfirmWhenOpenedChanged(DateTime? eventTime, int employeeId, int id, string name, bool isNowEnabled)
        {
            return new Wcf.WcfEventLog
            {
                Action = isNowEnabled ? LogActions.AuditTypeLockerHubTagConfirmWhenOpenedEnabled : LogActions.AuditTypeLockerHubTagConfirmWhenOpenedDisabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.AuditType,
                DataIDIs = id,
                Data = name,
            };
        }

        /// <summary>
        /// The enabled/disabled state selects one of two Actions, and Data is just the audit type
        /// name.
        /// </summary>
        public static Wcf.WcfEventLog AuditTypeOnlyIfAccessedOptionChanged(DateTime? eventTime, int employeeId, int id, string name, bool isNowEnabled)
        {
            return new Wcf.WcfEventLog
            {
                Action = isNowEnabled ? LogActions.AuditTypeOnlyIfAccessedOptionEnabled : LogActions.AuditTypeOnlyIfAccessedOptionDisabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.AuditType,
                DataIDIs = id,
                Data = name,
            };
        }
    }
}
