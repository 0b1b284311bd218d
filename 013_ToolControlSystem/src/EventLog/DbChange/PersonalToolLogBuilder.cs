/*
 * Builds WcfEventLog records for changes to personal tools. Each public method picks a LogActions
 * value and an optional data string, then passes them to the private BuildEventLog, which fills in
 * the shared fields. Every record is tagged EventLogDataTypes.PersonalTool and carries the tool id
 * as DataIDIs. It also holds the acting employee, and the owner and the owner's parent as the
 * affected employees.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    /// <summary>
    /// A static class for creating an event log object representing a change to a personal tool.
    /// </summary>
    public static class PersonalToolLogBuilder
    {
        /// <summary>
        /// This is the only place the record is put together. A null eventTime falls back to
        /// DateTime.UtcNow at the moment of the call, and Data stays null when the caller leaves
        /// data out.
        /// </summary>
        private static WcfEventLog BuildEventLog(LogActions action, DateTime? eventTime,
            int employeeId, int ownerId, int parentOwnerId, int id, string data = null)
        {
            return new WcfEventLog()
            {
                Action = action,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = ownerId,
                ParentAffEmpID = parentOwnerId,
                DataType = EventLogDataTypes.PersonalTool,
                DataIDIs = id,
                Data = data
            };
        }

        /// <summary>
        /// Added and Deleted store the bare part number as the data field, not a formatted was/is
        /// pair.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId,
            int ownerId, int parentOwnerId, int id, string partnumber)
        {
            return BuildEventLog(LogActions.PersonalToolAdded, eventTime, employeeId, ownerId, parentOwnerId,
                id, data: partnumber);
        }

        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId,
            int ownerId, int parentOwnerId, int id, string partnumber)
        {
            return BuildEventLog(LogActions.PersonalToolDeleted, eventTime, employeeId, ownerId, parentOwnerId,
                id, data: partnumber);
        }

        /// <summary>
        /// No data is passed, so Data stays null and the owner appears only through ownerId and
        /// parentOwnerId.
        /// </summary>
        public static WcfEventLog OwnerChanged(DateTime? eventTime, int employeeId,
            int ownerId, int parentOwnerId, int id)
        {
            return BuildEventLog(LogActions.PersonalToolOwnerChanged, eventTime, employeeId, ownerId, parentOwnerId,
                id);
        }

        /// <summary>
        /// The values arrive as valueIs then valueWas but go to FormatDataFieldForChange as was
        /// then is; swapping the arguments at a call site would reverse the recorded change.
        /// </summary>
        public static WcfEventLog PartNumberChanged(DateTime? eventTime, int employeeId,
            int ownerId, int parentOwnerId, int id, string valueIs, string valueWas)
        {
            return BuildEventLog(LogActions.PersonalToolPartNumberChanged, eventTime, employeeId, ownerId,
                parentOwnerId, id, data: EventLog.FormatDataFieldForChange(valueWas, valueIs));
        }

        public static WcfEventLog DescriptionChanged(DateTime? eventTime, int employeeId,
            int ownerId, int parentOwnerId, int id, string valueIs, string valueWas)
        {
            return BuildEventLog(LogActions.PersonalToolDescriptionChanged, eventTime, employeeId, ownerId,
                parentOwnerId, id, data: EventLog.FormatDataFieldForChange(valueWas, valueIs));
        }

        public static WcfEventLog NotesChanged(DateTime? eventTime, int employeeId, 
            int ownerId, int parentOwnerId, int id, string valueIs, string valueWas)
        {
            return BuildEventLog(LogActions.PersonalToolNotesChanged, eventTime, employeeId, ownerId,
                parentOwnerId, id, data: EventLog.FormatDataFieldForChange(valueWas, valueIs));
        }
    }
}
