/*
 * Builds WcfEventLog records for tags being added to or removed from tools, locations and master
 * tools. Each method fills a new record from its arguments and shares no state with the others, so
 * they can be called in any order. Only two actions are used, TagAdded and TagDeleted. A reader
 * tells the tagged object apart by which fields are filled, and the tag text itself goes in Data.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    public class TagLogBuilder
    {
        /// <summary>
        /// A null eventTime is replaced by DateTime.UtcNow at the moment of the call, as in every
        /// builder here; a supplied time is stored as given, whatever its Kind. Setting ToolId is
        /// what marks this as a tool tag rather than a location tag.
        /// </summary>
        public static WcfEventLog ToolAdded(DateTime? eventTime, int employeeId, int toolId, int locationHomeId,
            int locationParentId, string tag)
        {
            return new WcfEventLog
            {
                Action = LogActions.TagAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                LocationSourceID = locationHomeId,
                ParentSourceID = locationParentId,
                Data = tag
            };
        }

        public static WcfEventLog ToolDeleted(DateTime? eventTime, int employeeId, int toolId, int locationHomeId,
            int locationParentId, string tag)
        {
            return new WcfEventLog
            {
                Action = LogActions.TagDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                LocationSourceID = locationHomeId,
                ParentSourceID = locationParentId,
                Data = tag
            };
        }

        /// <summary>
        /// Uses the same TagAdded action as ToolAdded but leaves ToolId unset, so the location in
        /// LocationSourceID is the tagged object.
        /// </summary>
        public static WcfEventLog LocationAdded(DateTime? eventTime, int employeeId, int locationId,
            int locationParentId, string tag)
        {
            return new WcfEventLog
            {
                Action = LogActions.TagAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = locationParentId,
                Data = tag
            };
        }

        public static WcfEventLog LocationDeleted(DateTime? eventTime, int employeeId, int locationId,
            int locationParentId, string tag)
        {
            return new WcfEventLog
            {
                Action = LogActions.TagDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = locationParentId,
                Data = tag
            };
        }

        /// <summary>
        /// Master tools carry no location, so ParentSourceID is pinned to
        /// EventLog.ROOT_LOCATION_ID. The master tool is identified through DataType MasterTools
        /// plus DataIDIs instead of ToolId.
        /// </summary>
        public static WcfEventLog MasterToolAdded(DateTime? eventTime, int employeeId, int masterToolId, string tag)
        {
            return new WcfEventLog
            {
                Action = LogActions.TagAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = tag
            };
        }

        /// <summary>
        /// Mirrors MasterToolAdded with the TagDeleted action. The master tool id still goes in
        /// DataIDIs, not DataIDWas, even though this records a removal.
        /// </summary>
        public static WcfEventLog MasterToolDeleted(DateTime? eventTime, int employeeId, int masterToolId, string tag)
        {
            return new WcfEventLog
            {
                Action = LogActions.TagDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.MasterTools,
                DataIDIs = masterToolId,
                Data = tag
            };
        }
    }
}
