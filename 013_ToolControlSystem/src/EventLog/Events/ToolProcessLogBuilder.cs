using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.Events
{
    /// <summary>
    /// Tools in process travelling in tracking bags, as met at a device. Each entry names the tool,
    /// the tracking bag (DataIDIs) and its tag (Data).
    /// </summary>
    public static class ToolProcessLogBuilder
    {
        /// <summary>
        /// The user confirmed the bag by hand because its tag was not read.
        /// </summary>
        public static WcfEventLog TrackingBagTagManuallyConfirmedByUser(EventLogInfo deviceInfo, int tool, int trackingID, string bagTag, DateTime? eventTime = null)
        {
            return TrackingBagEvent(LogActions.TrackingTagManuallyConfirmed, deviceInfo, eventTime, tool, trackingID, bagTag);
        }

        public static WcfEventLog TrackingBagPickupCancelled(EventLogInfo deviceInfo, int tool, int trackingID, string bagTag, DateTime? eventTime = null)
        {
            return TrackingBagEvent(LogActions.TrackingBagPickupCancelled, deviceInfo, eventTime, tool, trackingID, bagTag);
        }

        public static WcfEventLog TrackingBagNotInCompartment(EventLogInfo deviceInfo, DateTime? eventTime, int tool, int trackingID, string bagTag)
        {
            return TrackingBagEvent(LogActions.TrackingBagNotInCompartment, deviceInfo, eventTime, tool, trackingID, bagTag);
        }

        /// <summary>
        /// The bag has no tag attached, so it cannot be found by a scan.
        /// </summary>
        public static WcfEventLog TrackingBagTagUnattached(EventLogInfo deviceInfo, int tool, int trackingID, string bagTag, DateTime? eventTime = null)
        {
            return TrackingBagEvent(LogActions.TrackingBagTagNotAttached, deviceInfo, eventTime, tool, trackingID, bagTag);
        }

        private static WcfEventLog TrackingBagEvent(LogActions action, EventLogInfo deviceInfo, DateTime? eventTime, int tool, int trackingID, string bagTag)
        {
            var log = deviceInfo.CreateEventLogDevice(action, eventTime, bagTag);
            log.ToolId = tool;
            log.DataType = EventLogDataTypes.TrackingBag;
            log.DataIDIs = trackingID;
            return log;
        }
    }
}
