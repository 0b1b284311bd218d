/*
 * Builds WcfEventLog records for one tool being added to or removed from another, under the
 * KitToolAdded and KitToolRemoved actions. The parent goes in ToolId and the child in DataIDIs
 * with DataType Tools. The source location fields take the tool's home location.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    public static class ToolParentChildLogBuilder
    {
        /// <summary>
        /// Only exactly -1 becomes a null EmployeeId; other negatives such as -2 are stored as
        /// given. The maintenance builders differ here, since they null out every negative id.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int parentId, int childId,
            int? locationGenericId, int toolHomeLocationId, int toolHomeParentId)
        {
            return new WcfEventLog
            {
                Action = LogActions.KitToolAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId != -1 ? employeeId : (int?) null,
                LocationSourceID = toolHomeLocationId,
                ParentSourceID = toolHomeParentId,
                LocationGenericID = locationGenericId,
                ToolId = parentId,
                DataType = EventLogDataTypes.Tools,
                DataIDIs = childId,
            };
        }

        public static WcfEventLog Removed(DateTime? eventTime, int employeeId, int parentId, int childId,
            int? locationGenericId, int toolHomeLocationId, int toolHomeParentId)
        {
            return new WcfEventLog
            {
                Action = LogActions.KitToolRemoved,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId != -1 ? employeeId : (int?) null,
                LocationSourceID = toolHomeLocationId,
                ParentSourceID = toolHomeParentId,
                LocationGenericID = locationGenericId,
                ToolId = parentId,
                DataType = EventLogDataTypes.Tools,
                DataIDIs = childId,
            };
        }
    }
}
