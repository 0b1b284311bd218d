/*
 * Builds event-log entries for a tracking bag that a user adds or deletes. Both are typed
 * TrackingBag, with the bag id in DataIDIs and its tag in Data.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    public static class TrackingBagLogBuilder
    {
        /// <summary>
        /// No location source is set, and the parent source is EventLog.ROOT_LOCATION_ID. A null
        /// eventTime becomes the current UTC time.
        /// </summary>
        public static WcfEventLog AddedByUser(DateTime? eventTime, int employeeId, int id, string tag)
        {
            return new WcfEventLog
            {
                Action = LogActions.TrackingBagAddedByUser,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.TrackingBag,
                DataIDIs = id,
                Data = tag
            };
        }

        /// <summary>
        /// Same fields as AddedByUser; only the action differs.
        /// </summary>
        public static WcfEventLog DeletedByUser(DateTime? eventTime, int employeeId, int id, string tag)
        {
            return new WcfEventLog
            {
                Action = LogActions.TrackingBagDeletedByUser,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.TrackingBag,
                DataIDIs = id,
                Data = tag
            };
        }
    }
}
