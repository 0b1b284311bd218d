using System.Collections.Generic;
using ToolControlSystem.Wcf;
using static ToolControlSystem.EventLog.DbChange.DeviceLogBuilder;
using static ToolControlSystem.EventLog.DbChange.LocationLogBuilder;
using ToolControlSystem.Enums;

namespace Database.ChangeLogging
{
    /// <summary>
    /// Provides extension methods for the WcfDevice class to generate event log entries with the
    /// changes between the passed WcfDevice object and the old one.
    /// </summary>
    public static class DeviceChangeLogger
    {
        /// <summary>
        /// Returns a List of WcfEventLogs containing change events for each property on the device that changed
        /// compared to the old device.
        /// </summary>
        /// <param name="update">The updated wcf device whose changes that will be logged as events.</param>
        /// <param name="old">The presumed unchanged wcf device whose value will be compared to for changes.</param>
        /// <param name="info">Log info of the user triggering the change.</param>
        /// <param name="parentLocationId">The ID of the location's parent location.</param>
        /// <returns>A list of WcfEventLog entries with change event data.</returns>
        public static List<WcfEventLog> LogChanges(this WcfDevice update, WcfDevice old, LogInfo info,
            int parentLocationId)
        {
            List<WcfEventLog> eventLogs = new List<WcfEventLog>();

            bool newDevice = old == null;
            // For a new device, an empty WcfDevice stands in as the old device, so every field
            // that differs from the defaults is logged after the Added entry.
            if (newDevice)
            {
                eventLogs.Add(DeviceAdded(info.LogTime, info.EmployeeId, update.InventoryLocationId,
                    update.SerialNumber, parentLocationId));
                old = new WcfDevice();
            }

            if (update.SoftwareVersion != old.SoftwareVersion)
            {
                // The software version event carries no employee id, unlike the tolerance event
                // below.
                eventLogs.Add(DeviceSoftwareVersionChanged(info.LogTime, update.InventoryLocationId,
                    old.SoftwareVersion, update.SoftwareVersion, parentLocationId));
            }

            if (update.DetectionTolerance != old.DetectionTolerance)
            {
                eventLogs.Add(DefaultToleranceChanged(info.LogTime, info.EmployeeId, update.InventoryLocationId,
                    parentLocationId, old.DetectionTolerance.ToString(), update.DetectionTolerance.ToString()));
            }

            // A null PcInfo, OsVersion or HwInfo in the update means the value was not reported,
            // so it is never logged as a change to null.
            if (update.PcInfo != null && update.PcInfo != old.PcInfo)
            {
                eventLogs.Add(PcInfoChanged(info.LogTime, update.InventoryLocationId, parentLocationId,
                    old.PcInfo, update.PcInfo));
            }
            if (update.OsVersion != null && update.OsVersion != old.OsVersion)
            {
                eventLogs.Add(OsVersionChanged(info.LogTime, update.InventoryLocationId, parentLocationId,
                    old.OsVersion, update.OsVersion));
            }
            if (update.HwInfo != null && update.HwInfo != old.HwInfo)
            {
                eventLogs.Add(HwInfoChanged(info.LogTime, update.InventoryLocationId, parentLocationId,
                    old.HwInfo, update.HwInfo));
            }
            return eventLogs;
        }
    }
}
