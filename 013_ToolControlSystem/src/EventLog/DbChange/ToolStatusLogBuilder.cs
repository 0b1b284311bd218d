/*
 * Builds event-log entries for a tool status being set, modified or cleared, or for a request to
 * set or clear one. Every public method routes through the private Changed. Changed fills a
 * WcfEventLog typed StatusTypes, with the status type id as DataIDIs and the tool's home location
 * and its parent as the source. The destination, work order, session and device come from an
 * EventLogInfo. Added, Modified and Deleted take an EventLogInfo built by the caller, while
 * ChangeRequested builds one holding only the device location.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    public class ToolStatusLogBuilder
    {
        private static WcfEventLog Changed(LogActions action, int? employeeId, int? statusEmployeeId, int toolId,
            int locationHomeId, int? locationHomeParentId, int statusTypeId, EventLogInfo eventLogInfo,
            DateTime? eventTime, string data = null)
        {
            // A negative acting employee id is logged as no employee (null), while zero and
            // positive ids are kept. A null id stays null, because comparing a null int? with <
            // yields false.
            if (employeeId < 0) employeeId = null;
            // eventLogInfo is dereferenced, so it must not be null. Its LocationGeneric and
            // WorkLocation may be null, and then they give null ids.
            return new WcfEventLog
            {
                Action = action,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = statusEmployeeId,
                ToolId = toolId,
                LocationSourceID = locationHomeId,
                ParentSourceID = locationHomeParentId,
                WorkOrder = eventLogInfo.WorkOrder,
                LocationGenericID = eventLogInfo.LocationGeneric?.Id,
                LocationDestID = eventLogInfo.WorkLocation?.Id,
                ParentDestID = eventLogInfo.WorkLocationParentId,
                SessionID = eventLogInfo.SessionID,
                DeviceID = eventLogInfo.DeviceLocationId,
                DataType = EventLogDataTypes.StatusTypes,
                DataIDIs = statusTypeId,
                Data = data
            };
        }

        /// <summary>
        /// Logs StatusSet. statusEmployeeId is recorded as the affected employee, separate from the
        /// acting employeeId.
        /// </summary>
        public static WcfEventLog Added(int? employeeId, int? statusEmployeeId, int toolId, int locationHomeId,
            int? locationHomeParentId, int statusTypeId, EventLogInfo eventLogInfo, DateTime? eventTime = null,
            string data = null)
        {
            return Changed(LogActions.StatusSet, employeeId, statusEmployeeId, toolId, locationHomeId,
                locationHomeParentId, statusTypeId, eventLogInfo, eventTime, data);
        }

        public static WcfEventLog Modified(int? employeeId, int? statusEmployeeId, int toolId, int locationHomeId,
            int? locationHomeParentId, int statusTypeId, EventLogInfo eventLogInfo, DateTime? eventTime = null,
            string data = null)
        {
            return Changed(LogActions.StatusModified, employeeId, statusEmployeeId, toolId, locationHomeId,
                locationHomeParentId, statusTypeId, eventLogInfo, eventTime, data);
        }

        /// <summary>
        /// Clearing a status is logged as StatusCleared.
        /// </summary>
        public static WcfEventLog Deleted(int? employeeId, int? statusEmployeeId, int toolId, int locationHomeId,
            int? locationHomeParentId, int statusTypeId, EventLogInfo eventLogInfo, DateTime? eventTime = null,
            string data = null)
        {
            return Changed(LogActions.StatusCleared, employeeId, statusEmployeeId, toolId, locationHomeId,
                locationHomeParentId, statusTypeId, eventLogInfo, eventTime, data);
        }

        /// <summary>
        /// isClearRequest picks StatusClearRequest over StatusSetRequest. The EventLogInfo created
        /// here sets only DeviceLocationId, so the work order, locations, parent destination and
        /// session are taken from an otherwise default EventLogInfo.
        /// </summary>
        public static WcfEventLog ChangeRequested(bool isClearRequest, int? employeeId, int? statusEmployeeId, int toolId, int locationHomeId,
            int? locationHomeParentId, int statusTypeId, int deviceLocationId, DateTime? eventTime = null,
            string data = null)
        {
            return Changed(isClearRequest ? LogActions.StatusClearRequest : LogActions.StatusSetRequest,
                employeeId, statusEmployeeId, toolId, locationHomeId, locationHomeParentId, statusTypeId,
                new EventLogInfo() {DeviceLocationId = deviceLocationId}, eventTime, data);
        }
    }
}
