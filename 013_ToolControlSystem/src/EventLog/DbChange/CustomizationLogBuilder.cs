/*
 * Builds WcfEventLog records for customization changes. Each of the four factories sets one
 * LogActions value and uses the given time, or DateTime.UtcNow when none is passed. Each also
 * records the acting employee, anchors the entry at EventLog.ROOT_LOCATION_ID, and tags it with
 * EventLogDataTypes.Customizations and the customization id in DataIDIs. The factories only create
 * the objects; nothing here stores or sends them.
 */
using ToolControlSystem.Wcf;
using System;
using ToolControlSystem.Enums;

namespace ToolControlSystem.EventLog.DbChange
{
    public static class CustomizationLogBuilder
    {
        /// <summary>
        /// Data holds the customization name exactly as passed, with no formatting, so a null name
        /// stays null.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int id, string name)
        {
            return new WcfEventLog()
            {
                Action = LogActions.CustomizationAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Customizations,
                DataIDIs = id,
                Data = name,
            };
        }

        public static WcfEventLog Deleted(DateTime? eventTime, int employeeId, int id, string name)
        {
            return new WcfEventLog()
            {
                Action = LogActions.CustomizationDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Customizations,
                DataIDIs = id,
                Data = name,
            };
        }

        /// <summary>
        /// Data is whatever EventLog.FormatDataFieldForChangeWithLabel builds from the label name
        /// and the old and new names, so the record carries both values rather than one.
        /// </summary>
        public static WcfEventLog NameChanged(DateTime? eventTime, int employeeId, int id, string name, string nameWas, string nameIs)
        {
            return new WcfEventLog()
            {
                Action = LogActions.CustomizationNameChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Customizations,
                DataIDIs = id,
                Data = EventLog.FormatDataFieldForChangeWithLabel(name, nameWas, nameIs),
            };
        }

        /// <summary>
        /// Only the name goes into Data, and the changed values are not part of the record. An
        /// entry shows which customization changed but not how.
        /// </summary>
        public static WcfEventLog DataChanged(DateTime? eventTime, int employeeId, int id, string name)
        {
            return new WcfEventLog()
            {
                Action = LogActions.CustomizationDataChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                DataType = EventLogDataTypes.Customizations,
                DataIDIs = id,
                Data = name,
            };
        }
    }
}
