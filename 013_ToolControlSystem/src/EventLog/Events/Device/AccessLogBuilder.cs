using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.Events.Device
{
    /// <summary>
    /// Access to a device: sessions, unlocking and locking, doors and drawers opening and closing,
    /// refused access.
    /// </summary>
    public static class AccessLogBuilder
    {
        public static WcfEventLog SessionStarted(EventLogInfo deviceInfo, int employeeId, string data, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.SessionStarted, eventTime, data, employeeId);
        }

        public static WcfEventLog SessionCompleted(EventLogInfo deviceInfo, int employeeId, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.SessionCompleted, eventTime, null, employeeId);
        }

        public static WcfEventLog ToolCribAttendantLogin(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.ToolCribAttendantLogin, eventTime);
        }

        public static WcfEventLog ToolCribAttendantLogout(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.ToolCribAttendantLogout, eventTime);
        }

        /// <summary>
        /// A null employeeId keeps the session's employee.
        /// </summary>
        public static WcfEventLog UnlockedStarted(EventLogInfo deviceInfo, DateTime? eventTime = null, int? employeeId = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.DeviceUnlocked, eventTime, null, employeeId);
        }

        public static WcfEventLog UnlockedCompleted(EventLogInfo deviceInfo, DateTime? eventTime = null, int? employeeId = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.DeviceLocked, eventTime, null, employeeId);
        }

        /// <summary>
        /// The device was unlocked without a session asking for it (for example with a key).
        /// </summary>
        public static WcfEventLog UnlockedStartedSpontaneous(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.SpontaneousUnlock, eventTime);
        }

        public static WcfEventLog UnlockedCompletedSpontaneous(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.SpontaneousLock, eventTime);
        }

        /// <summary>
        /// The attendant employeeId unlocked the device for a user that could not be verified.
        /// </summary>
        public static WcfEventLog UnlockWithAttendantBypass(EventLogInfo deviceInfo, DateTime? eventTime, int employeeId)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.UnlockWithAttendantBypass, eventTime, null, employeeId);
        }

        /// <summary>
        /// A scan by someone who may not open the device. DataIDIs is the scan source and Data the
        /// scanned value when no employee was found for it.
        /// </summary>
        public static WcfEventLog UnlockedFailedUnauthorizedUser(EventLogInfo deviceInfo, int? employeeId, UserScanSourceDisplay scanSource, string scanValue, DateTime? eventTime = null)
        {
            var log = deviceInfo.CreateEventLogDevice(LogActions.UnauthorizedUser, eventTime, scanValue, employeeId);
            log.DataType = EventLogDataTypes.UserScanSources;
            log.DataIDIs = (int)scanSource;
            return log;
        }

        /// <summary>
        /// Access refused to employeeId because of the tools issued to them; description says why.
        /// </summary>
        public static WcfEventLog AccessDeniedIssuedToolLockOut(EventLogInfo deviceInfo, int employeeId, string description, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.AccessDeniedIssuedTools, eventTime, description, employeeId);
        }

        public static WcfEventLog LockFailedLock(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.LockFail, eventTime);
        }

        public static WcfEventLog LockFailedUnlock(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.UnlockFail, eventTime);
        }

        public static WcfEventLog DoorStarted(EventLogInfo deviceInfo, DateTime? eventTime = null, int? employeeId = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.DoorOpened, eventTime, null, employeeId);
        }

        public static WcfEventLog DoorCompleted(EventLogInfo deviceInfo, DateTime? eventTime = null, int? employeeId = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.DoorClosed, eventTime, null, employeeId);
        }

        public static WcfEventLog DrawerOpen(int drawerNumber, EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return DrawerEvent(LogActions.DrawerOpen, drawerNumber, deviceInfo, eventTime);
        }

        public static WcfEventLog DrawerClose(int drawerNumber, EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return DrawerEvent(LogActions.DrawerClosed, drawerNumber, deviceInfo, eventTime);
        }

        /// <summary>
        /// The drawer's scan could not be read.
        /// </summary>
        public static WcfEventLog DrawerFailedBadScan(int drawerNumber, EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return DrawerEvent(LogActions.BadScan, drawerNumber, deviceInfo, eventTime);
        }

        /// <summary>
        /// The drawer was closed before its scan was complete.
        /// </summary>
        public static WcfEventLog DrawerFailedIncompleteScan(DateTime? eventTime, int drawerNumber, EventLogInfo deviceInfo)
        {
            return DrawerEvent(LogActions.IncompleteDrawerScanUnresolved, drawerNumber, deviceInfo, eventTime);
        }

        /// <summary>
        /// A security camera image was saved at eventTime (its file is named by that time); Data
        /// is the shown name of what triggered it.
        /// </summary>
        public static WcfEventLog SecurityImageTaken(EventLogInfo deviceInfo, DateTime eventTime, PortalImageTriggerEvents triggerEvent, string triggerEventText)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.SecurityCameraImage, eventTime, triggerEventText);
        }

        private static WcfEventLog DrawerEvent(LogActions action, int drawerNumber, EventLogInfo deviceInfo, DateTime? eventTime)
        {
            var log = deviceInfo.CreateEventLogDevice(action, eventTime);
            log.Drawer = drawerNumber;
            return log;
        }
    }
}
