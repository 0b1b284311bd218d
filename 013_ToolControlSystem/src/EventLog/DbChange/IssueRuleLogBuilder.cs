using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    /// <summary>
    /// Builds all IssueRule event logs.
    /// </summary>
    public static class IssueRuleLogBuilder
    {
        #region Build EventLog Methods

        /// <summary>
        /// Inserts a row in EventLog table, for IssueRule being added.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int id, string name)
        {
            // All issue-rule entries share CreateEventLog, so they are always tied to the root
            // location.
            return CreateEventLog(LogActions.IssueRuleAdded, eventTime, employeeId, id, name);
        }

        /// <summary>
        /// Inserts a row in EventLog table, for IssueRule being deleted.
        /// </summary>
        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, int id, string name)
        {
            return CreateEventLog(LogActions.IssueRuleDeleted, eventTime, employeeId, id, name);
        }

        /// <summary>
        /// Inserts a row in EventLog table, for IssueRule name changed.
        /// </summary>
        public static WcfEventLog NameChanged(DateTime? eventTime, int employeeId, int id, string nameWas, string nameIs)
        {
            // Only the name change puts was/is text in Data. The other rule entries store the
            // plain name.
            return CreateEventLog(LogActions.IssueRuleNameChanged, eventTime, employeeId, id, EventLog.FormatDataFieldForChange(nameWas, nameIs));
        }

        /// <summary>
        /// Inserts a row in EventLog table, for IssueRule rule conditon changed.
        /// </summary>
        public static WcfEventLog RuleChanged(DateTime? eventTime, int employeeId, int id, string name)
        {
            return CreateEventLog(LogActions.IssueRuleRuleChanged, eventTime, employeeId, id, name);
        }

        /// <summary>
        /// Inserts a row in EventLog table, for a rule being overridden.
        /// </summary>
        public static WcfEventLog RuleOverride(DateTime? eventTime, int overriderId, EventLogInfo deviceInfo, int ruleId, string details)
        {
            // The device context builds the base entry with the overrider as actor. The fields
            // below are then added on top of it.
            WcfEventLog eventLog = deviceInfo.CreateEventLogDevice(LogActions.IssueRuleOverride, eventTime, details, overriderId);
            // The affected employee is the one currently at the device, who may differ from the
            // overrider.
            eventLog.AffectedEmployeeId = deviceInfo.CurrentEmployeeId;
            eventLog.DataType = EventLogDataTypes.IssueRules;
            eventLog.DataIDIs = ruleId;
            return eventLog;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// eventTime stays nullable here so each public method can pass it straight through. The
        /// UtcNow default is applied once, inside this method.
        /// </summary>
        private static WcfEventLog CreateEventLog(LogActions logAction, DateTime? eventTime, int employeeId, int id, string data)
        {
            return new WcfEventLog
            {
                Action = logAction,
                EventTime = eventTime == null ? DateTime.UtcNow : (DateTime)eventTime,
                EmployeeId = employeeId, // Who made the action.
                ParentSourceID = EventLog.ROOT_LOCATION_ID, // IssueRule is for the root location.
                DataType = EventLogDataTypes.IssueRules, // DataIDIs pertain to the IssueRules table.
                DataIDIs = id,
                Data = data,
            };
        }

        #endregion
    }
}
