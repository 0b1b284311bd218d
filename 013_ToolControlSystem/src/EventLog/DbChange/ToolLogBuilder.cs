/*
 * Builds WcfEventLog records for events on a single tool: lifecycle events, field edits, home
 * location moves, master tool and pocket swaps, and color tags. Every method puts the tool in
 * ToolId. Except for HomeLocationChanged, every method also puts the tool's home location and that
 * location's parent in LocationSourceID and ParentSourceID. Old and new values travel either as
 * text in Data, built by EventLog's formatting helpers, or as ids in DataIDWas and DataIDIs under
 * a DataType. Methods share no state and can be called in any order.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    public class ToolLogBuilder
    {
        /// <summary>
        /// Added, Deactivated and Reactivated carry no Data, so the action alone records what
        /// happened. A null eventTime becomes DateTime.UtcNow at the moment of the call.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int employeeId, int toolId, int locationHomeId,
            int parentSourceId)
        {
            return new WcfEventLog
            {
                Action = LogActions.ToolAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                ParentSourceID = parentSourceId,
                LocationSourceID = locationHomeId
            };
        }

        public static WcfEventLog Deactivated(DateTime? eventTime, int employeeId, int toolId, int locationHomeId,
            int parentSourceId)
        {
            return new WcfEventLog
            {
                Action = LogActions.ToolDeactivated,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                ParentSourceID = parentSourceId,
                LocationSourceID = locationHomeId
            };
        }

        public static WcfEventLog Reactivated(DateTime? eventTime, int employeeId, int toolId, int locationHomeId,
            int parentSourceId)
        {
            return new WcfEventLog
            {
                Action = LogActions.ToolReactivated,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                ParentSourceID = parentSourceId,
                LocationSourceID = locationHomeId
            };
        }

        /// <summary>
        /// EventLog.FormatDataFieldForChange merges the old and new custom ids into the single Data
        /// string, so the record holds no separate before and after columns for them.
        /// </summary>
        public static WcfEventLog CustomIdChanged(DateTime? eventTime, int employeeId, int toolId, int locationHomeId,
            string customIdWas, string customIdIs, int parentSourceId)
        {
            return new WcfEventLog
            {
                Action = LogActions.ToolCustomIdChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                ParentSourceID = parentSourceId,
                LocationSourceID = locationHomeId,
                Data = EventLog.FormatDataFieldForChange(customIdWas, customIdIs)
            };
        }

        /// <summary>
        /// This is the only tool builder that fills destination fields. The previous home and its
        /// parent go in LocationSourceID and ParentSourceID, and the new ones go in LocationDestID
        /// and ParentDestID. Both old values are nullable, so a tool that had no home before yields
        /// a record with empty source fields.
        /// </summary>
        public static WcfEventLog HomeLocationChanged(DateTime? eventTime, int employeeId, int toolId,
            int? locationIdWas, int? parentIdWas, int locationIdIs, int parentIdIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.ToolHomeLocationChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                LocationSourceID = locationIdWas,
                ParentSourceID = parentIdWas,
                LocationDestID = locationIdIs,
                ParentDestID = parentIdIs
            };
        }

        /// <summary>
        /// The master tool change is stored as ids rather than text, with DataType MasterTools
        /// saying what DataIDWas and DataIDIs refer to. A null masterToolIdWas records a tool that
        /// had no master tool before.
        /// </summary>
        public static WcfEventLog MasterToolChanged(DateTime? eventTime, int employeeId, int toolId, int locationHomeId,
            int? masterToolIdWas, int masterToolIdIs, int parentSourceId)
        {
            return new WcfEventLog
            {
                Action = LogActions.ToolMasterToolChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                ParentSourceID = parentSourceId,
                LocationSourceID = locationHomeId,
                DataType = EventLogDataTypes.MasterTools,
                DataIDWas = masterToolIdWas,
                DataIDIs = masterToolIdIs
            };
        }

        /// <summary>
        /// Unlike the other tool builders, this one also records DeviceID and an optional
        /// SessionID. Both pocket ids are nullable, so moving from or into no pocket shows up as a
        /// null DataIDWas or DataIDIs under DataType Pockets.
        /// </summary>
        public static WcfEventLog PocketIdChanged(DateTime? eventTime, int employeeId, int toolId, int? pocketIdWas,
            int? pocketIdIs, int locationHomeId, int parentSourceId, int? sessionId, int deviceId)
        {
            return new WcfEventLog
            {
                Action = LogActions.ToolPocketSwap,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                DataType = EventLogDataTypes.Pockets,
                DataIDWas = pocketIdWas,
                DataIDIs = pocketIdIs,
                ParentSourceID = parentSourceId,
                LocationSourceID = locationHomeId,
                ToolId = toolId,
                DeviceID = deviceId,
                SessionID = sessionId
            };
        }

        /// <summary>
        /// Quantities arrive already as strings and are only combined by
        /// EventLog.FormatDataFieldForChange. No parsing or range check happens here.
        /// </summary>
        public static WcfEventLog QuantityChanged(DateTime? eventTime, int employeeId, int toolId, int locationHomeId,
            string quantityWas, string quantityIs, int parentSourceId)
        {
            return new WcfEventLog
            {
                Action = LogActions.ToolQuantityChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                ParentSourceID = parentSourceId,
                LocationSourceID = locationHomeId,
                Data = EventLog.FormatDataFieldForChange(quantityWas, quantityIs)
            };
        }

        /// <summary>
        /// The field title goes to FormatDataFieldForChangeWithLabel together with the old and new
        /// values, so the Data text carries the label alongside the change.
        /// UserDefinedField02Change differs from this method only in its action.
        /// </summary>
        public static WcfEventLog UserDefinedField01Change(DateTime? eventTime, int employeeId, int toolId,
            int locationHomeId,
            string userDefinedField01Title, string userDefinedField01Was, string userDefinedField01Is,
            int parentSourceId)
        {
            return new WcfEventLog
            {
                Action = LogActions.ToolUserDefinedField01Change,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                ParentSourceID = parentSourceId,
                LocationSourceID = locationHomeId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(userDefinedField01Title, userDefinedField01Was,
                    userDefinedField01Is)
            };
        }

        public static WcfEventLog UserDefinedField02Change(DateTime? eventTime, int employeeId, int toolId,
            int locationHomeId,
            string userDefinedField02Title, string userDefinedField02Was,
            string userDefinedField02Is, int parentSourceId)
        {
            return new WcfEventLog
            {
                Action = LogActions.ToolUserDefinedField02Change,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                ParentSourceID = parentSourceId,
                LocationSourceID = locationHomeId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(userDefinedField02Title, userDefinedField02Was,
                    userDefinedField02Is)
            };
        }

        /// <summary>
        /// Same shape as CustomIdChanged, with the old and new serial numbers formatted into Data.
        /// </summary>
        public static WcfEventLog SerialNumberChanged(DateTime? eventTime, int employeeId, int toolId,
            int locationHomeId, string serialNumberWas,
            string serialNumberIs, int parentSourceId)
        {
            return new WcfEventLog
            {
                Action = LogActions.ToolSerialNumberChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                ParentSourceID = parentSourceId,
                LocationSourceID = locationHomeId,
                Data = EventLog.FormatDataFieldForChange(serialNumberWas, serialNumberIs)
            };
        }

        /// <summary>
        /// The color tag int is written as uppercase hexadecimal with no prefix: for example, 255
        /// becomes "FF" and 16711680 becomes "FF0000". A negative value prints as its 32-bit two's
        /// complement, so -1 becomes "FFFFFFFF".
        /// </summary>
        public static WcfEventLog ColorTagAdded(DateTime? eventTime, int employeeId, int toolId, int locationHomeId,
            int colorTag, int parentSourceId)
        {
            return new WcfEventLog
            {
                Action = LogActions.AddedColorTag,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                ParentSourceID = parentSourceId,
                LocationSourceID = locationHomeId,
                Data = colorTag.ToString("X")
            };
        }

        /// <summary>
        /// Stores only the removed value, in the same hexadecimal form as ColorTagAdded, so Data
        /// alone cannot tell an addition from a deletion without the action.
        /// </summary>
        public static WcfEventLog ColorTagDeleted(DateTime? eventTime, int employeeId, int toolId, int locationHomeId,
            int colorTagWas, int parentSourceId)
        {
            return new WcfEventLog
            {
                Action = LogActions.DeletedColorTag,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                ParentSourceID = parentSourceId,
                LocationSourceID = locationHomeId,
                Data = colorTagWas.ToString("X")
            };
        }

        /// <summary>
        /// Takes the field title as an argument instead of being tied to one numbered field, and
        /// records the ToolUserDefinedFieldChanged action. Data is built the same way as in
        /// UserDefinedField01Change.
        /// </summary>
        public static WcfEventLog UserDefinedFieldChanged(DateTime? eventTime, int employeeId, int toolId,
            int locationHomeId, int parentSourceId, string title, string old,
            string newValue)
        {
            return new WcfEventLog
            {
                Action = LogActions.ToolUserDefinedFieldChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ToolId = toolId,
                ParentSourceID = parentSourceId,
                LocationSourceID = locationHomeId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(title, old, newValue),
            };
        }
    }
}
