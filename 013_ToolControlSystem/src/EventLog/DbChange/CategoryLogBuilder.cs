using System;
using ToolControlSystem.Enums;

namespace ToolControlSystem.EventLog.DbChange
{
    /// <summary>
    /// A wrapper for IDbChangeDbLogger creation for categories
    /// </summary>
    public static class CategoryLogBuilder
    {
        /// <summary>
        /// Created a new Wcf Event Log for a Category being Added
        /// </summary>
        /// <param name="id"></param>
        /// <param name="eventTime"></param>
        /// <param name="employeeId">The EmployeeID the action was executed by</param>
        /// <param name="name">The Name of the Category</param>
        /// <returns>A new event log</returns>
        public static Wcf.WcfEventLog Added(DateTime? eventTime, int employeeId, int id, string name)
        {
            // Category entries go through CreateEventLog, so each one is at the root location with
            // the Category data type.
            return CreateEventLog(LogActions.CategoryAdded, eventTime, employeeId, id, name);
        }
        /// <summary>
        /// Created a new Wcf Event Log for a Category being Deleted
        /// </summary>
        /// <param name="id"></param>
        /// <param name="eventTime"></param>
        /// <param name="employeeId">The EmployeeID the action was executed by</param>
        /// <param name="name">The Name of the Category</param>
        /// <returns>A new event log</returns>
        public static Wcf.WcfEventLog Deleted(DateTime? eventTime, int employeeId, int id, string name)
        {
            return CreateEventLog(LogActions.CategoryDeleted, eventTime, employeeId, id, name);
        }

        /// <summary>
        /// Created a new Wcf Event Log for a Category's Name Changing
        /// </summary>
        /// <param name="eventTime"></param>
        /// <param name="employeeId">The EmployeeID the action was executed by</param>
        /// <param name="nameWas">The Name of the Category before the change</param>
        /// <param name="nameIs">The Name of the Category after the change</param>
        /// <returns>A new event log</returns>
        public static Wcf.WcfEventLog NameChanged(DateTime? eventTime, int employeeId, int id, string nameWas, string nameIs)
        {
            // The rename stores only the old and new names, with no label.
            return CreateEventLog(LogActions.CategoryNameChanged, eventTime, employeeId, id,
                EventLog.FormatDataFieldForChange(nameWas, nameIs));
        }

        /// <summary>
        /// A null eventTime falls back to the current UTC time. The id is stored as DataIDIs so an
        /// entry can be traced to its category after a rename.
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
                DataType = EventLogDataTypes.Category,
                DataIDIs = id,
                Data = data,
            };
        }
    }
}
