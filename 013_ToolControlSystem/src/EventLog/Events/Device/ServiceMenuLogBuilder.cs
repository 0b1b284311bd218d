/*
 * Builds service-menu access and lockout records directly, without an EventLogInfo, so only the
 * action, time, source location and employee are set. A null eventTime falls back to the current
 * UTC time.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.Events.Device
{
    public static class ServiceMenuLogBuilder
    {
        public static WcfEventLog Accessed(DateTime? eventTime, int locationSourceId, int? employeeId)
        {
            return new WcfEventLog
            {
                Action = LogActions.ServicePassword,
                EventTime = eventTime ?? DateTime.UtcNow,
                LocationSourceID = locationSourceId,
                EmployeeId = employeeId,
            };
        }

        /// <summary>
        /// A failed service password is logged with the same fields as a successful access and
        /// differs only in its action.
        /// </summary>
        public static WcfEventLog FailedPassword(DateTime? eventTime, int locationSourceId, int? employeeId)
        {
            return new WcfEventLog
            {
                Action = LogActions.ServicePasswordFailed,
                EventTime = eventTime ?? DateTime.UtcNow,
                LocationSourceID = locationSourceId,
                EmployeeId = employeeId,
            };
        }

        /// <summary>
        /// Enabling the lockout records EventDeviceServiceMenuLockoutEnabled and, like the access
        /// methods, accepts a null employee.
        /// </summary>
        public static WcfEventLog LockoutEnabled(DateTime? eventTime, int locationSourceId, int? employeeId)
        {
            return new WcfEventLog
            {
                Action = LogActions.EventDeviceServiceMenuLockoutEnabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                LocationSourceID = locationSourceId,
                EmployeeId = employeeId,
            };
        }

        /// <summary>
        /// Unlike the other methods, employeeId is not nullable here, so disabling the lockout
        /// always names an employee. It records ServiceAccessUnlocked.
        /// </summary>
        public static WcfEventLog LockoutDisabled(DateTime? eventTime, int locationSourceId, int employeeId)
        {
            return new WcfEventLog
            {
                Action = LogActions.ServiceAccessUnlocked,
                EventTime = eventTime ?? DateTime.UtcNow,
                LocationSourceID = locationSourceId,
                EmployeeId = employeeId,
            };
        }
    }
}
