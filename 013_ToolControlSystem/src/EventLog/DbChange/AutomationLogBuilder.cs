using System;
using ToolControlSystem.Enums;

namespace ToolControlSystem.EventLog.DbChange
{
    /// <summary>
    /// A wrapper for IDbChangeDbLogger creation for automations
    /// </summary>
    public static class AutomationLogBuilder
    {
        /// <summary>
        /// Created a new Wcf Event Log for an Automation being Added
        /// </summary>
        /// <param name="id"></param>
        /// <param name="eventTime"></param>
        /// <param name="employeeId">The EmployeeID the action was executed by</param>
        /// <param name="name">The Name of the Automation</param>
        /// <returns>A new event log</returns>
        public static Wcf.WcfEventLog Added(DateTime? eventTime, int employeeId, int id, string name)
        {
            // All automation entries share CreateEventLog, so they differ only in the action and
            // the data text.
            return CreateEventLog(LogActions.AutomationAdded, eventTime, employeeId, id, name);
        }
        /// <summary>
        /// Created a new Wcf Event Log for an Automation being Deleted
        /// </summary>
        /// <param name="id"></param>
        /// <param name="eventTime"></param>
        /// <param name="employeeId">The EmployeeID the action was executed by</param>
        /// <param name="name">The Name of the Automation</param>
        /// <returns>A new event log</returns>
        public static Wcf.WcfEventLog Deleted(DateTime? eventTime, int employeeId, int id, string name)
        {
            return CreateEventLog(LogActions.AutomationDeleted, eventTime, employeeId, id, name);
        }

        /// <summary>
        /// Created a new Wcf Event Log for an AutomationName Changing
        /// </summary>
        /// <param name="eventTime"></param>
        /// <param name="employeeId">The EmployeeID the action was executed by</param>
        /// <param name="nameWas">The name of the Automation before the change</param>
        /// <param name="nameIs">The name of the Automation after the change</param>
        /// <returns>A new event log</returns>
        public static Wcf.WcfEventLog NameChanged(DateTime? eventTime, int employeeId, int id, string nameWas, string nameIs)
        {
            // Unlike the audit type rename, this uses the unlabelled change format because there
            // is no separate current name to use as a label.
            return CreateEventLog(LogActions.AutomationNameChanged, eventTime, employeeId, id, EventLog.FormatDataFieldForChange(nameWas, nameIs));
        }

        /// <summary>
        /// Create a new Wcf Event Log for an Automation Conditional Changing
        /// </summary>
        /// <param name="eventTime"></param>
        /// <param name="employeeId"></param>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Wcf.WcfEventLog ConditionalChanged(DateTime? eventTime, int employeeId, int id, string name)
        {
            // Only the automation name is recorded. What the conditional changed from or to is not
            // captured in this entry.
            return CreateEventLog(LogActions.AutomationConditionalChanged, eventTime, employeeId, id, name);
        }


        /// <summary>
        /// Create a new Wcf Event Log for an Automation Action Changing
        /// </summary>
        /// <param name="eventTime"></param>
        /// <param name="employeeId"></param>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Wcf.WcfEventLog ActionChanged(DateTime? eventTime, int employeeId, int id, string name)
        {
            // Only the name is logged, so the details of the action change are not kept here.
            return CreateEventLog(LogActions.AutomationActionChanged, eventTime, employeeId, id, name);
        }

        /// <summary>
        /// Every automation entry is anchored at the root location with the Automations data type,
        /// and a null eventTime becomes the current UTC time.
        /// </summary>
        private static Wcf.WcfEventLog CreateEventLog(LogActions logAction,
            DateTime? eventTime, int employeeId, int id,
            string data)
        {
            return new Wcf.WcfEventLog
            {
                Action = logAction,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Automations,
                DataIDIs = id,
                Data = data,
            };
        }
    }
}
