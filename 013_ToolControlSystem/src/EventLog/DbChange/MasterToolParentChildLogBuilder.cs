/*
 * Builds WcfEventLog records for master kit membership: a child master tool added to or removed
 * from a parent, and changes to the child's minimum and reload quantities in that parent. Both ids
 * go into one record, the child in DataIDWas and the parent in DataIDIs, alongside an optional
 * LocationGenericID passed through as given. Every method turns employeeId -1 into null inline and
 * uses DateTime.UtcNow when the time is null.
 */
using System;

using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    public static class MasterToolParentChildLogBuilder
    {
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int parentId, int childId, int? locationGenericId)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterKitToolAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId != -1 ? employeeId : (int?)null,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                LocationGenericID = locationGenericId,
                DataType = EventLogDataTypes.MasterTools,
                DataIDWas = childId,
                DataIDIs = parentId
            };
        }
        /// <summary>
        /// Same fields as Added, only the action differs; it keeps the same child-in-DataIDWas,
        /// parent-in-DataIDIs placement.
        /// </summary>
        public static WcfEventLog Removed(DateTime? eventTime, int employeeId, int parentId, int childId, int? locationGenericId)
        {
            return new WcfEventLog
            {
                Action = LogActions.MasterKitToolRemoved,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId != -1 ? employeeId : (int?)null,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                LocationGenericID = locationGenericId,
                DataType = EventLogDataTypes.MasterTools,
                DataIDWas = childId,
                DataIDIs = parentId
            };
        }
        public static WcfEventLog MinQuantityChanged(DateTime? eventTime, int employeeId, int parentId, int childId, int? locationGenericId,
            string minQuantityCustomText, decimal quantityWas, decimal quantityIs)
        {
            // A previous minimum of 0 is written as an empty string, but the new value is always
            // printed under the current culture. So 0 to 3 gives "" and "3", while 3 to 0 gives
            // "3" and "0".
            var oldVal = quantityWas == 0 ? string.Empty : quantityWas.ToString();
            var newVal = quantityIs.ToString();
            return new WcfEventLog
            {
                Action = LogActions.MasterKitToolMinQuantityChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId != -1 ? employeeId : (int?)null,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                LocationGenericID = locationGenericId,
                DataType = EventLogDataTypes.MasterTools,
                DataIDWas = childId,
                DataIDIs = parentId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(minQuantityCustomText, oldVal, newVal)
            };
        }
        public static WcfEventLog ReloadQuantityChanged(DateTime? eventTime, int employeeId, int parentId, int childId, int? locationGenericId,
            string reloadQuantityCustomText, decimal? quantityWas, decimal? quantityIs)
        {
            // Here null, not zero, marks an unset value: null becomes an empty string on either
            // side, while 0 prints as "0".
            var oldVal = quantityWas == null ? string.Empty : quantityWas.ToString();
            var newVal = quantityIs == null ? string.Empty : quantityIs.ToString();
            return new WcfEventLog
            {
                Action = LogActions.MaterKitToolReloadQuantityChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId != -1 ? employeeId : (int?)null,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                LocationGenericID = locationGenericId,
                DataType = EventLogDataTypes.MasterTools,
                DataIDWas = childId,
                DataIDIs = parentId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(reloadQuantityCustomText, oldVal, newVal)
            };
        }
    }
}
