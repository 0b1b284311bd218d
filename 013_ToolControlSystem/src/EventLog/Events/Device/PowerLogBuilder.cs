/*
 * Builds startup, shutdown and wake-from-sleep records. Most methods call
 * CreateEventLogDeviceLoggedOut and then set EmployeeId from the caller, so the employee passed
 * here, even null, replaces whatever the factory set. FailedEmergencyBattery uses
 * CreateEventLogDevice instead.
 */
using System;
using System.Collections.Generic;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.Events.Device
{
    /// <summary>
    /// Startup and shutdown eventLogs, FastBootWakeFromSleepError
    /// </summary>
    public static class PowerLogBuilder
    {
        /// <summary>
        /// Startup takes no employee, so EmployeeId keeps the value the factory gives it.
        /// </summary>
        public static WcfEventLog Started(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDeviceLoggedOut(LogActions.Startup, eventTime);
        }

        /// <summary>
        /// The optional data text is passed through, and the shutdown is then attributed to
        /// employeeId.
        /// </summary>
        public static WcfEventLog Completed(EventLogInfo deviceInfo, int? employeeId, string data = null, DateTime? eventTime = null)
        {
            var log = deviceInfo.CreateEventLogDeviceLoggedOut(LogActions.Shutdown, eventTime, data);
            log.EmployeeId = employeeId;
            return log;
        }

        public static WcfEventLog CompletedWindowsSession(EventLogInfo deviceInfo, int? employeeId, DateTime? eventTime = null)
        {
            var log = deviceInfo.CreateEventLogDeviceLoggedOut(LogActions.WindowsShutdown, eventTime);
            log.EmployeeId = employeeId;
            return log;
        }

        /// <summary>
        /// A normal low-battery shutdown logs LowBatteryShutdown, while the emergency case below
        /// logs LowBatteryEmergencyShutdown.
        /// </summary>
        public static WcfEventLog CompletedLowBattery(EventLogInfo deviceInfo, int? employeeId, DateTime? eventTime = null)
        {
            var log = deviceInfo.CreateEventLogDeviceLoggedOut(LogActions.LowBatteryShutdown, eventTime);
            log.EmployeeId = employeeId;
            return log;
        }

        public static WcfEventLog FailedEmergencyBattery(EventLogInfo deviceInfo, int? employeeId, DateTime? eventTime = null)
        {
            var log = deviceInfo.CreateEventLogDevice(LogActions.LowBatteryEmergencyShutdown, eventTime);
            log.EmployeeId = employeeId;
            return log;
        }

        /// <summary>
        /// Records ImproperShutdownDetected, attributed to the given employee, which may be null.
        /// </summary>
        public static WcfEventLog FailedImproper(EventLogInfo deviceInfo, int? employeeId, DateTime? eventTime = null)
        {
            var log = deviceInfo.CreateEventLogDeviceLoggedOut(LogActions.ImproperShutdownDetected, eventTime);
            log.EmployeeId = employeeId;
            return log;
        }

        /// <summary>
        /// Tool Storage could be force closed without admin password (while unlocked)
        /// </summary>
        public static WcfEventLog ShutdownUnlocked(EventLogInfo deviceInfo, int? employeeId, DateTime? eventTime = null)
        {
            var log = deviceInfo.CreateEventLogDeviceLoggedOut(LogActions.ShutdownUnlocked, eventTime);
            log.EmployeeId = employeeId;
            return log;
        }

        /// <summary>
        /// Startup event when the PC wakes from sleep
        /// </summary>
        public static WcfEventLog FastBootWakeFromSleepError(EventLogInfo deviceInfo, List<int> cameraNumbersFailed, DateTime? eventTime = null)
        {
            // Failed camera numbers follow the localized camera label and are joined with commas,
            // so cameras 1 and 3 give "label: 1,3". EmployeeId is not overridden here.
            return deviceInfo.CreateEventLogDeviceLoggedOut(LogActions.FastBootError,
                eventTime, $"{GUIStrings.Camera}: {string.Join(@",", cameraNumbersFailed)}");
        }
    }
}
