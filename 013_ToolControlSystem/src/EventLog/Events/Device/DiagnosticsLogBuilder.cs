/*
 * Builds diagnostics and device-maintenance event-log records. Each method is a one-line call to
 * EventLogInfo.CreateEventLogDevice with a fixed action and the optional event time. Outcomes that
 * need explaining pass a details string as the data text: failures, antenna test results, mode
 * changes, low drive space and display orientation. Successful or ignored outcomes carry no text.
 * Several method names differ from the action they record, so the action constant, not the method
 * name, decides how the record is classified.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.Events.Device
{
    public static class DiagnosticsLogBuilder
    {
        /// <summary>
        /// The antenna test results string is stored unchanged as the record's data.
        /// </summary>
        public static WcfEventLog AntennaDiagnostics(EventLogInfo deviceInfo, string results, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.RfidAntennaTest, eventTime, results);
        }

        /// <summary>
        /// Started records DiagnosticsModeEntered and Ended records DiagnosticsModeExited. Both
        /// keep whatever details the caller supplies.
        /// </summary>
        public static WcfEventLog DiagnosticsModeStarted(EventLogInfo deviceInfo, string details, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.DiagnosticsModeEntered, eventTime, details);
        }

        public static WcfEventLog DiagnosticsModeEnded(EventLogInfo deviceInfo, string details, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.DiagnosticsModeExited, eventTime, details);
        }

        /// <summary>
        /// Hard-drive cache settings have three outcomes: repaired, failed with details, and
        /// ignored with no text.
        /// </summary>
        public static WcfEventLog DeviceHardDriveCacheRepairSucceeded(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.DeviceHardDriveCacheSettingsRepaired, eventTime);
        }

        public static WcfEventLog DeviceHardDriveCacheRepairFailed(EventLogInfo deviceInfo, string details, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.DeviceHardDriveCacheSettingsRepairFailed, eventTime, details);
        }

        public static WcfEventLog DeviceHardDriveCacheIgnored(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.DeviceHardDriveCacheSettingsIgnored, eventTime);
        }

        /// <summary>
        /// Forced hardware reinitialization and restoring a corrupt database from backup are logged
        /// as bare actions with no data text.
        /// </summary>
        public static WcfEventLog HardwareReinitForced(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.HardwareReinitializeForced, eventTime);
        }

        public static WcfEventLog CorruptDbRestoredFromBackup(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.CorruptDbRestoredFromBackup, eventTime);
        }

        /// <summary>
        /// Drive space cleanup follows the same pattern as the cache settings: cleaned, failed with
        /// details, or ignored.
        /// </summary>
        public static WcfEventLog DeviceHardDriveSpaceCleaned(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.DeviceHardDriveSpaceCleaned, eventTime);
        }

        public static WcfEventLog DeviceHardDriveSpaceCleanFailed(EventLogInfo deviceInfo, string details, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.DeviceHardDriveSpaceCleanFailed, eventTime, details);
        }

        public static WcfEventLog DeviceHardDriveSpaceIgnored(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.DeviceHardDriveSpaceIgnored, eventTime);
        }

        /// <summary>
        /// A successful launch of the internal network configuration is recorded without text, and
        /// a failed launch with the caller's details.
        /// </summary>
        public static WcfEventLog DeviceInternalNetworkConfigureLaunched(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.DeviceInternalNetworkConfigureLaunched, eventTime);
        }

        public static WcfEventLog DeviceInternalNetworkConfigureLaunchFailed(EventLogInfo deviceInfo, string details, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.DeviceInternalNetworkConfigureLaunchFailed, eventTime, details);
        }

        /// <summary>
        /// Low drive space and display orientation changes store the caller's details text as
        /// given.
        /// </summary>
        public static WcfEventLog DeviceLowDriveSpaceDetected(EventLogInfo deviceInfo, string details, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.DeviceLowDriveSpaceDetected, eventTime, details);
        }

        public static WcfEventLog DeviceDisplayOrientationChanged(EventLogInfo deviceInfo, string details, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.DeviceDisplayOrientationChanged, eventTime, details);
        }
    }
}
