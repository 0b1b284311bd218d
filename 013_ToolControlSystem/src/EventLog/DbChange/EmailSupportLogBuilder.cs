/*
 * Wraps an error report text in a LogActions.SystemError entry stamped with the current UTC time.
 */
using ToolControlSystem.Wcf;
using System;
using ToolControlSystem.Enums;

namespace ToolControlSystem.EventLog.DbChange
{
    public static class EmailSupportLogBuilder
    {
        /// <summary>
        /// Takes no employee or time argument. Both location fields point at
        /// EventLog.ROOT_LOCATION_ID.
        /// </summary>
        public static WcfEventLog ReportError(string data)
        {
            return new WcfEventLog()
            {
                Action = LogActions.SystemError,
                EventTime = DateTime.UtcNow,
                LocationSourceID = EventLog.ROOT_LOCATION_ID,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = data,
            };
        }
    }
}
