using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
namespace ToolControlSystem.EventLog.DbChange
{
    /// <summary>
    /// A wrapper for IDbChangeDbLogger creation for compartments
    /// </summary>
    public static class CompartmentLogBuilder
    {
        /// <summary>
        /// Created a new Wcf Event Log for a Compartment being Added
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <param name="compartmentNumber"></param>
        /// <param name="type"></param>
        /// <param name="toolId"></param>
        /// <param name="eventTime"></param>
        /// <returns></returns>
        public static Wcf.WcfEventLog Added(EventLogInfo deviceInfo, int compartmentNumber, CompartmentTypes type,
            int? toolId, DateTime? eventTime = null)
        {
            // For add and delete toolId may be null when no tool is assigned, and it is stored as
            // given.
            return CreateLog(LogActions.CompartmentAdded, deviceInfo, compartmentNumber, type, toolId, eventTime: eventTime);
        }

        /// <summary>
        /// Created a new Wcf Event Log for a Compartment being Deleted
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <param name="compartmentNumber"></param>
        /// <param name="type"></param>
        /// <param name="toolId"></param>
        /// <param name="eventTime"></param>
        /// <returns></returns>
        public static Wcf.WcfEventLog Deleted(EventLogInfo deviceInfo, int compartmentNumber, CompartmentTypes type,
            int? toolId, DateTime? eventTime = null)
        {
            return CreateLog(LogActions.CompartmentDeleted, deviceInfo, compartmentNumber, type, toolId, eventTime: eventTime);
        }

        /// <summary>
        /// Created a new Wcf Event Log for a Compartment's Tool being Removed
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <param name="compartmentNumber"></param>
        /// <param name="type"></param>
        /// <param name="toolId"></param>
        /// <param name="eventTime"></param>
        /// <returns></returns>
        public static Wcf.WcfEventLog ToolRemoved(EventLogInfo deviceInfo, int compartmentNumber, CompartmentTypes type,
            int toolId, DateTime? eventTime = null)
        {
            return CreateLog(LogActions.CompartmentToolRemoved, deviceInfo, compartmentNumber, type, toolId, eventTime: eventTime);
        }

        /// <summary>
        /// Created a new Wcf Event Log for a Compartment's Tool being Added
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <param name="compartmentNumber"></param>
        /// <param name="type"></param>
        /// <param name="toolId"></param>
        /// <param name="eventTime"></param>
        /// <returns></returns>
        public static Wcf.WcfEventLog ToolAdded(EventLogInfo deviceInfo, int compartmentNumber, CompartmentTypes type,
            int toolId, DateTime? eventTime = null)
        {
            return CreateLog(LogActions.CompartmentToolAdded, deviceInfo, compartmentNumber, type, toolId, eventTime: eventTime);
        }
        /// <summary>
        /// Created a new Wcf Event Log for a Compartment's Type being changed
        /// </summary>
        /// <param name="deviceInfo"></param>
        /// <param name="compartmentNumber"></param>
        /// <param name="typeIs"></param>
        /// <param name="typeWas"></param>
        /// <param name="eventTime"></param>
        /// <returns></returns>
        public static Wcf.WcfEventLog TypeChanged(EventLogInfo deviceInfo, int compartmentNumber, CompartmentTypes typeIs,
            CompartmentTypes typeWas, DateTime? eventTime = null)
        {
            string data = EventLog.FormatDataFieldForChangeWithLabel("Type", typeWas.ToString(), typeIs.ToString());
            // The new type is passed as type, but it is ignored because the data override replaces
            // the default "Type= ..." text. ToolId is set to null on this entry.
            return CreateLog(LogActions.CompartmentTypeChanged, deviceInfo, compartmentNumber, typeIs, null, data, eventTime: eventTime);
        }

        private static Wcf.WcfEventLog CreateLog(LogActions action, EventLogInfo deviceInfo, int compartmentNumber, CompartmentTypes type,
            int? toolId, string dataOverride = null, DateTime? eventTime = null)
        {
            // The device entry is built by deviceInfo first and then overwritten with the
            // compartment fields. A null deviceInfo would throw here.
            var eventLog = deviceInfo.CreateEventLogDevice(
                action,
                eventTime,
                dataOverride ?? $"Type= {type}");

            // These assignments come after CreateEventLogDevice, so they override any DataType,
            // DataIDIs or ToolId it set. The compartment number, not a database id, goes into
            // DataIDIs.
            eventLog.DataType = EventLogDataTypes.Compartment;
            eventLog.DataIDIs = compartmentNumber;
            eventLog.ToolId = toolId;
            return eventLog;
        }
    }
}
