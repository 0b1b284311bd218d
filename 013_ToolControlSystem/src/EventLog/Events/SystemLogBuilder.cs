using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.Events
{
    /// <summary>
    /// Faults of the device software itself.
    /// </summary>
    public static class SystemLogBuilder
    {
        /// <summary>
        /// A system error with its message in Data (cut to the size of the Data column).
        /// </summary>
        public static WcfEventLog DeviceError(EventLogInfo deviceInfo, string message, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.SystemError, eventTime, EventLog.TruncateForDataField(message));
        }
    }
}
