/*
 * Builds battery event-log records for a device. Most methods route through CreateBatteryLog,
 * which puts a serial number or error text plus a slot label into the record's data text.
 * BatteryPowerFaultError lists several slots in one record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.Events.Device
{
    public static class BatteryLogBuilder
    {
        public static WcfEventLog Ejected(DateTime? eventTime, string batterySerialNumber, int slot, bool isUps, EventLogInfo deviceInfo)
        {
            return CreateBatteryLog(LogActions.BatteryEjected, eventTime, batterySerialNumber, slot, isUps, deviceInfo);
        }

        public static WcfEventLog Inserted(DateTime? eventTime, string batterySerialNumber, int slot, bool isUps, EventLogInfo deviceInfo)
        {
            return CreateBatteryLog(LogActions.BatteryInserted, eventTime, batterySerialNumber, slot, isUps, deviceInfo);
        }

        /// <summary>
        /// The error message takes the place of the serial number in the shared format.
        /// </summary>
        public static WcfEventLog DataInvalid(DateTime? eventTime, string error, int slot, bool isUps, EventLogInfo deviceInfo)
        {
            return CreateBatteryLog(LogActions.BatteryDataInvalid, eventTime, error, slot, isUps, deviceInfo);
        }

        public static WcfEventLog BatteryChargeError(DateTime? eventTime, string serialNumber, int slot, bool isUps, EventLogInfo deviceInfo)
        {
            return CreateBatteryLog(LogActions.BatteryChargeError, eventTime, serialNumber, slot, isUps, deviceInfo);
        }

        public static WcfEventLog BatteryFailedError(DateTime? eventTime, string serialNumber, int slot, bool isUps, EventLogInfo deviceInfo)
        {
            return CreateBatteryLog(LogActions.BatteryFailedError, eventTime, serialNumber, slot, isUps, deviceInfo);
        }

        /// <summary>
        /// Each slot becomes an optional UPS prefix followed by the slot number, joined with
        /// commas: [(true, 1), (false, 3)] gives "UPS1,3". An empty list gives empty data text.
        /// </summary>
        public static WcfEventLog BatteryPowerFaultError(DateTime? eventTime, List<(bool isUps, int slot)> slots, EventLogInfo deviceInfo)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.BatteryPowerFaultError, eventTime, string.Join(",", slots.Select(s => string.Format(@"{0}{1}", s.isUps ? "UPS" : string.Empty, s.slot))));
        }

        private static WcfEventLog CreateBatteryLog(LogActions action, DateTime? eventTime, string serialNumber, int slot, bool isUps, EventLogInfo deviceInfo)
        {
            // Data reads "serial (UPS2)" for UPS slot 2 and "serial (2)" otherwise. A null
            // serialNumber is formatted as empty, leaving only the space and the parenthesised
            // slot.
            return deviceInfo.CreateEventLogDevice(action, eventTime, string.Format(@"{0} ({1}{2})", serialNumber, isUps ? "UPS" : string.Empty, slot));
        }
    }
}
