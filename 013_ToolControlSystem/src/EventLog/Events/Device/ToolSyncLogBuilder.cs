/*
 * Builds stand-alone WcfEventLog records for device synchronization events. These cover info
 * cleared from one tool in a conflict with another tool, and drawer or RFID inventory updates.
 * Each static method fills a new record from its arguments and defaults a null time to the current
 * UTC time.
 */
using ToolControlSystem.Enums;
using System;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.Events.Device
{
    public static class ToolSyncLogBuilder
    {
        /// <summary>
        /// ToolId names the tool whose info was cleared, and DataIDIs, typed as Tools, names the
        /// other tool. Data joins field and value, so "Name" and "X" give "Name: X", and a null
        /// part concatenates as empty.
        /// </summary>
        public static WcfEventLog InfoClearedDueToConflict(DateTime? eventTime, int deviceLocationId, int locationSourceId, bool needsPocketLookup, int clearedInfoToolId, int uniqueOwnerToolId, string fieldName, string info)
        {
            var eventLogItem = new WcfEventLog
            {
                Action = LogActions.InfoClearedDueToConflict,
                EventTime = eventTime ?? DateTime.UtcNow,
                DeviceID = deviceLocationId,
                LocationSourceID = locationSourceId,
                NeedsPocketLookup = needsPocketLookup,
                ToolId = clearedInfoToolId,
                DataType = EventLogDataTypes.Tools,
                DataIDIs = uniqueOwnerToolId,
                Data = fieldName + ": " + info
            };

            return eventLogItem;
        }

        public static WcfEventLog InventoryUpdatedDrawer(DateTime? eventTime, int locationSourceId, int employeeId, int drawer)
        {
            var eventLogItem = new WcfEventLog
            {
                Action = LogActions.DrawerInventoryUpdated,
                EventTime = eventTime ?? DateTime.UtcNow,
                LocationSourceID = locationSourceId,
                EmployeeId = employeeId,
                Drawer = drawer
            };

            return eventLogItem;
        }

        /// <summary>
        /// Same as the drawer variant, but without a drawer number.
        /// </summary>
        public static WcfEventLog InventoryUpdatedRFID(DateTime? eventTime, int locationSourceId, int employeeId)
        {
            var eventLogItem = new WcfEventLog
            {
                Action = LogActions.RfidInventoryUpdated,
                EventTime = eventTime ?? DateTime.UtcNow,
                LocationSourceID = locationSourceId,
                EmployeeId = employeeId
            };

            return eventLogItem;
        }
    }
}
