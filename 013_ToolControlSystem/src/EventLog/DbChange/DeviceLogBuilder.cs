/*
 * Builds WcfEventLog entries for device-level changes. The four change factories place the entry
 * at the device's location id and its parent id. They turn the old and new values into Data
 * through EventLog.FormatDataFieldForChange. The two MAC address factories instead hand the work
 * to CreateEventLogDevice on the caller's EventLogInfo object.
 */
using ToolControlSystem.Wcf;
using System;
using ToolControlSystem.Enums;

namespace ToolControlSystem.EventLog.DbChange
{
    public static class DeviceLogBuilder
    {
        /// <summary>
        /// Of the device factories here, only this one sets EmployeeId. The PC, OS and hardware
        /// updates below take no employee id and leave it at its default value.
        /// </summary>
        public static WcfEventLog DefaultToleranceChanged(DateTime? eventTime, int employeeId, int locationId, int locationParentId, string toleranceWas, string toleranceIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.DefaultToleranceChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = locationParentId,
                Data = EventLog.FormatDataFieldForChange(toleranceWas, toleranceIs),
            };
        }

        /// <summary>
        /// Takes no employee id, so the record names no actor. The time falls back to
        /// DateTime.UtcNow when eventTime is null, as in the OS and hardware factories.
        /// </summary>
        public static WcfEventLog PcInfoChanged(DateTime? eventTime, int locationId, int locationParentId, string pcInfoWas, string pcInfoIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.PcInfoUpdated,
                EventTime = eventTime ?? DateTime.UtcNow,
                LocationSourceID = locationId,
                ParentSourceID = locationParentId,
                Data = EventLog.FormatDataFieldForChange(pcInfoWas, pcInfoIs),
            };
        }

        public static WcfEventLog OsVersionChanged(DateTime? eventTime, int locationId, int locationParentId, string osVersionWas, string osVersionIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.OsVersionUpdated,
                EventTime = eventTime ?? DateTime.UtcNow,
                LocationSourceID = locationId,
                ParentSourceID = locationParentId,
                Data = EventLog.FormatDataFieldForChange(osVersionWas, osVersionIs),
            };
        }

        public static WcfEventLog HwInfoChanged(DateTime? eventTime, int locationId, int locationParentId, string hwInfoWas, string hwInfoIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.HwInfoUpdated,
                EventTime = eventTime ?? DateTime.UtcNow,
                LocationSourceID = locationId,
                ParentSourceID = locationParentId,
                Data = EventLog.FormatDataFieldForChange(hwInfoWas, hwInfoIs),
            };
        }

        /// <summary>
        /// eventTime defaults to null and is passed through as is. Any fallback to the current
        /// time, and which location fields are filled, is decided by CreateEventLogDevice on
        /// deviceInfo.
        /// </summary>
        public static WcfEventLog WiredMacAddress(EventLogInfo deviceInfo, string macAddress, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(
                    LogActions.WiredMacAddressConfiguration,
                    eventTime,
                    macAddress);
        }

        /// <summary>
        /// Identical to WiredMacAddress except for the LogActions value, which is what keeps wired
        /// and wireless address entries apart.
        /// </summary>
        public static WcfEventLog WirelessMacAddress(EventLogInfo deviceInfo, string macAddress, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(
                    LogActions.WirelessMacAddressConfiguration,
                    eventTime,
                    macAddress);
        }
    }
}
