using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    /// <summary>
    /// Used for issuing, returning, cancelling. Also has DbChange events that express updates to IssuedTools.
    /// </summary>
    public static class IssuedToolLogBuilder
    {
        #region Methods - Changing

        /// <summary>
        /// Removed the Employee from this IssuedTool..
        /// </summary>
        public static WcfEventLog EmployeeRemoved(
            DateTime? eventTime,
            int employeeId,
            WcfIssuedTool issuedToolIs,
            int locationHomeId,
            int locationSourceParentId,
            int? locationDestParentId,
            int employeeIdWas
        )
        {
            // The affected employee comes from employeeIdWas, not from issuedToolIs, because the
            // tool no longer has that employee. Everything else describes the tool after the
            // change.
            return new WcfEventLog
            {
                Action = LogActions.IssuedToolCustodyRemoved,
                EventTime = eventTime == null ? DateTime.UtcNow : (DateTime)eventTime,
                EmployeeId = employeeId, // Who made the action.
                AffectedEmployeeId = employeeIdWas, // The Employee for the IssuedTool.
                ToolId = issuedToolIs.ToolId, // The tool being issued.
                ParentSourceID = locationSourceParentId, // The source location's parent.
                LocationSourceID = locationHomeId, // The source location.
                ParentDestID = locationDestParentId, // The destination location's parent (maybe null).
                LocationDestID = issuedToolIs.LocationId, // The destination location.
                LocationGenericID = issuedToolIs.GenericId, // The destination location's generic.
                WorkOrder = issuedToolIs.WorkOrder,
            };
        }

        /// <summary>
        /// Added the Employee to this IssuedTool..
        /// </summary>
        public static WcfEventLog EmployeeAdded(
            DateTime? eventTime,
            int employeeId,
            WcfIssuedTool issuedToolIs,
            int locationHomeId,
            int locationSourceParentId,
            int? locationDestParentId
        )
        {
            // The affected employee is read from the tool after the change, so issuedToolIs must
            // already carry the new EmployeeId.
            return new WcfEventLog
            {
                Action = LogActions.IssuedToolCustodyAdded,
                EventTime = eventTime == null ? DateTime.UtcNow : (DateTime)eventTime,
                EmployeeId = employeeId, // Who made the action.
                AffectedEmployeeId = issuedToolIs.EmployeeId, // The Employee for the IssuedTool.
                ToolId = issuedToolIs.ToolId, // The tool being issued.
                ParentSourceID = locationSourceParentId, // The source location's parent.
                LocationSourceID = locationHomeId, // The source location.
                ParentDestID = locationDestParentId, // The destination location's parent (maybe null).
                LocationDestID = issuedToolIs.LocationId, // The destination location.
                LocationGenericID = issuedToolIs.GenericId, // The destination location's generic.
                WorkOrder = issuedToolIs.WorkOrder,
            };
        }

        /// <summary>
        /// Removed the LocationGeneric from this IssuedTool..
        /// </summary>
        public static WcfEventLog GenericRemoved(
            DateTime? eventTime,
            int employeeId,
            WcfIssuedTool issuedToolWas,
            int locationHomeId,
            int locationSourceParentId,
            int? locationDestParentId
        )
        {
            // Built from the tool before the change, so LocationGenericID records the generic that
            // was removed.
            return new WcfEventLog
            {
                Action = LogActions.IssuedToolGenericRemoved,
                EventTime = eventTime == null ? DateTime.UtcNow : (DateTime)eventTime,
                EmployeeId = employeeId, // Who made the action.
                AffectedEmployeeId = issuedToolWas.EmployeeId, // The Employee for the IssuedTool.
                ToolId = issuedToolWas.ToolId, // The tool being issued.
                ParentSourceID = locationSourceParentId, // The source location's parent.
                LocationSourceID = locationHomeId, // The source location.
                ParentDestID = locationDestParentId, // The destination location's parent (maybe null).
                LocationDestID = issuedToolWas.LocationId, // The destination location.
                LocationGenericID = issuedToolWas.GenericId, // The destination location's generic.
                WorkOrder = issuedToolWas.WorkOrder,
            };
        }

        /// <summary>
        /// Added the LocationGeneric to this IssuedTool..
        /// </summary>
        public static WcfEventLog GenericAdded(
            DateTime? eventTime,
            int employeeId,
            WcfIssuedTool issuedToolIs,
            int locationHomeId,
            int locationSourceParentId,
            int? locationDestParentId
        )
        {
            // Built from the tool after the change, so LocationGenericID holds the newly added
            // generic.
            return new WcfEventLog
            {
                Action = LogActions.IssuedToolGenericAdded,
                EventTime = eventTime == null ? DateTime.UtcNow : (DateTime)eventTime,
                EmployeeId = employeeId, // Who made the action.
                AffectedEmployeeId = issuedToolIs.EmployeeId, // The Employee for the IssuedTool.
                ToolId = issuedToolIs.ToolId, // The tool being issued.
                ParentSourceID = locationSourceParentId, // The source location's parent.
                LocationSourceID = locationHomeId, // The source location.
                ParentDestID = locationDestParentId, // The destination location's parent (maybe null).
                LocationDestID = issuedToolIs.LocationId, // The destination location.
                LocationGenericID = issuedToolIs.GenericId, // The destination location's generic.
                WorkOrder = issuedToolIs.WorkOrder,
            };
        }

        /// <summary>
        /// Disabled the InTransit state for this IssuedTool.
        /// </summary>
        public static WcfEventLog InTransitDisabled(
            DateTime? eventTime,
            int employeeId,
            WcfIssuedTool issuedToolIs,
            int locationHomeId,
            int locationSourceParentId,
            int? locationDestParentId
        )
        {
            // Records only that in-transit was turned off. No before or after value is written to
            // Data.
            return new WcfEventLog
            {
                Action = LogActions.IssuedToolInTransitDisabled,
                EventTime = eventTime == null ? DateTime.UtcNow : (DateTime)eventTime,
                EmployeeId = employeeId, // Who made the action.
                AffectedEmployeeId = issuedToolIs.EmployeeId, // The Employee for the IssuedTool.
                ToolId = issuedToolIs.ToolId, // The tool being issued.
                ParentSourceID = locationSourceParentId, // The source location's parent.
                LocationSourceID = locationHomeId, // The source location.
                ParentDestID = locationDestParentId, // The destination location's parent (maybe null).
                LocationDestID = issuedToolIs.LocationId, // The destination location.
                LocationGenericID = issuedToolIs.GenericId, // The destination location's generic.
                WorkOrder = issuedToolIs.WorkOrder,
            };
        }

        /// <summary>
        /// Issued Time.
        /// </summary>
        public static WcfEventLog IssuedTimeChanged(
            DateTime? eventTime,
            int employeeId,
            WcfIssuedTool issuedToolIs,
            int locationHomeId,
            int locationSourceParentId,
            int? locationDestParentId,
            DateTime issuedTimeWas
        )
        {
            // Both times are written with DateTime.ToString(), which uses the current culture's
            // format. The "UTC: " label assumes both values are already UTC; nothing here converts
            // them.
            return new WcfEventLog
            {
                Action = LogActions.IssuedToolIssuedTimeChanged,
                EventTime = eventTime == null ? DateTime.UtcNow : (DateTime)eventTime,
                EmployeeId = employeeId, // Who made the action.
                AffectedEmployeeId = issuedToolIs.EmployeeId, // The Employee for the IssuedTool.
                ToolId = issuedToolIs.ToolId, // The tool being issued.
                ParentSourceID = locationSourceParentId, // The source location's parent.
                LocationSourceID = locationHomeId, // The source location.
                ParentDestID = locationDestParentId, // The destination location's parent (maybe null).
                LocationDestID = issuedToolIs.LocationId, // The destination location.
                LocationGenericID = issuedToolIs.GenericId, // The destination location's generic.
                WorkOrder = issuedToolIs.WorkOrder,
                Data = EventLog.FormatDataFieldForChangeWithLabel("UTC: ", issuedTimeWas.ToString(), issuedToolIs.IssuedTime.ToString()), // Old Time / New Time
            };
        }

        /// <summary>
        /// Removed the Location from this IssuedTool.
        /// </summary>
        public static WcfEventLog LocationRemoved(
            DateTime? eventTime,
            int employeeId,
            WcfIssuedTool issuedToolWas,
            int locationHomeId,
            int locationSourceParentId,
            int? locationDestParentId
        )
        {
            // Built from the tool before the change, so LocationDestID is the location being
            // removed.
            return new WcfEventLog
            {
                Action = LogActions.IssuedToolLocationRemoved,
                EventTime = eventTime == null ? DateTime.UtcNow : (DateTime)eventTime,
                EmployeeId = employeeId, // Who made the action.
                AffectedEmployeeId = issuedToolWas.EmployeeId, // The Employee for the IssuedTool.
                ToolId = issuedToolWas.ToolId, // The tool being issued.
                ParentSourceID = locationSourceParentId, // The source location's parent.
                LocationSourceID = locationHomeId, // The source location.
                ParentDestID = locationDestParentId, // The destination location's parent (maybe null).
                LocationDestID = issuedToolWas.LocationId, // The destination location.
                LocationGenericID = issuedToolWas.GenericId, // The destination location's generic.
                WorkOrder = issuedToolWas.WorkOrder,
            };
        }

        /// <summary>
        /// Added the Location to this IssuedTool.
        /// </summary>
        public static WcfEventLog LocationAdded(
            DateTime? eventTime,
            int employeeId,
            WcfIssuedTool issuedToolIs,
            int locationHomeId,
            int locationSourceParentId,
            int? locationDestParentId
        )
        {
            // Built from the tool after the change, so LocationDestID is the newly added location.
            return new WcfEventLog
            {
                Action = LogActions.IssuedToolLocationAdded,
                EventTime = eventTime == null ? DateTime.UtcNow : (DateTime)eventTime,
                EmployeeId = employeeId, // Who made the action.
                AffectedEmployeeId = issuedToolIs.EmployeeId, // The Employee for the IssuedTool.
                ToolId = issuedToolIs.ToolId, // The tool being issued.
                ParentSourceID = locationSourceParentId, // The source location's parent.
                LocationSourceID = locationHomeId, // The source location.
                ParentDestID = locationDestParentId, // The destination location's parent (maybe null).
                LocationDestID = issuedToolIs.LocationId, // The destination location.
                LocationGenericID = issuedToolIs.GenericId, // The destination location's generic.
                WorkOrder = issuedToolIs.WorkOrder,
            };
        }

        /// <summary>
        /// Quantity Changed.
        /// </summary>
        public static WcfEventLog QuantityChanged(
            DateTime? eventTime,
            int employeeId,
            WcfIssuedTool issuedToolIs,
            int locationHomeId,
            int locationSourceParentId,
            int? locationDestParentId,
            decimal quantityWas
        )
        {
            // Quantity is the signed difference, while Data holds both absolute values. For
            // example, 5 going to 3 gives Quantity -2 and Data built from "5" and "3".
            return new WcfEventLog
            {
                Action = LogActions.IssuedToolQuantityChanged,
                EventTime = eventTime == null ? DateTime.UtcNow : (DateTime)eventTime,
                EmployeeId = employeeId, // Who made the action.
                AffectedEmployeeId = issuedToolIs.EmployeeId, // The Employee for the IssuedTool.
                ToolId = issuedToolIs.ToolId, // The tool being issued.
                ParentSourceID = locationSourceParentId, // The source location's parent.
                LocationSourceID = locationHomeId, // The source location.
                ParentDestID = locationDestParentId, // The destination location's parent (maybe null).
                LocationDestID = issuedToolIs.LocationId, // The destination location.
                LocationGenericID = issuedToolIs.GenericId, // The destination location's generic.
                WorkOrder = issuedToolIs.WorkOrder,
                Quantity = issuedToolIs.Quantity - quantityWas, // Add / Remove Quantity.
                Data = EventLog.FormatDataFieldForChange(quantityWas.ToString(), issuedToolIs.Quantity.ToString()), // Old Quantity / New Quantity
            };
        }

        /// <summary>
        /// WorkOrder Changed.
        /// </summary>
        public static WcfEventLog WorkOrderChanged(
            DateTime? eventTime,
            int employeeId,
            WcfIssuedTool issuedToolIs,
            int locationHomeId,
            int locationSourceParentId,
            int? locationDestParentId,
            string workOrderWas
        )
        {
            // WorkOrder holds the new value, and the old one survives only inside Data.
            return new WcfEventLog
            {
                Action = LogActions.IssuedToolWorkOrderChanged,
                EventTime = eventTime == null ? DateTime.UtcNow : (DateTime)eventTime,
                EmployeeId = employeeId, // Who made the action.
                AffectedEmployeeId = issuedToolIs.EmployeeId, // The Employee for the IssuedTool.
                ToolId = issuedToolIs.ToolId, // The tool being issued.
                ParentSourceID = locationSourceParentId, // The source location's parent.
                LocationSourceID = locationHomeId, // The source location.
                ParentDestID = locationDestParentId, // The destination location's parent (maybe null).
                LocationDestID = issuedToolIs.LocationId, // The destination location.
                LocationGenericID = issuedToolIs.GenericId, // The destination location's generic.
                WorkOrder = issuedToolIs.WorkOrder,
                Data = EventLog.FormatDataFieldForChange(workOrderWas, issuedToolIs.WorkOrder), // Old Work Order / New Work Order
            };
        }

        #endregion

        #region Methods - EventLog

        /// <summary>
        /// Inserts a row in EventLog table, for a tool issued.
        /// </summary>
        public static WcfEventLog Added(
            DateTime? eventTime,
            int employeeId,
            WcfIssuedTool issuedTool,
            int locationSourceId,
            int locationSourceParentId,
            int? locationDestParentId,
            decimal quantityToIssue,
            int? sessionId,
            int deviceId,
            bool isAdminOverride = false
        )
        {
            // The admin-override flag changes only the action, and all other fields are identical.
            // Quantity and Data both hold the amount issued, not the tool's running total.
            return new WcfEventLog
            {
                Action = isAdminOverride ? LogActions.AdminOverrideToolIssue : LogActions.ToolIssued,
                EventTime = eventTime == null ? DateTime.UtcNow : (DateTime)eventTime,
                EmployeeId = employeeId, // Who made the action.
                AffectedEmployeeId = issuedTool.EmployeeId, // The Employee for the IssuedTool.
                ToolId = issuedTool.ToolId, // The tool being issued.
                ParentSourceID = locationSourceParentId, // The source location's parent.
                LocationSourceID = locationSourceId, // The source location.
                ParentDestID = locationDestParentId, // The destination location's parent (maybe null).
                LocationDestID = issuedTool.LocationId, // The destination location.
                LocationGenericID = issuedTool.GenericId, // The destination location's generic.
                WorkOrder = issuedTool.WorkOrder,
                Quantity = quantityToIssue, // Add / Remove Quantity.
                SessionID = sessionId,
                DeviceID = deviceId,
                Data = quantityToIssue.ToString(), // Quantity
            };
        }

        /// <summary>
        /// Inserts a row in EventLog table, for a tool returned.
        /// </summary>
        public static WcfEventLog Returned(
            DateTime? eventTime,
            int employeeId,
            WcfIssuedTool issuedTool,
            int locationSourceId,
            int locationSourceParentId,
            int? locationDestParentId,
            decimal quantityToReturn,
            decimal oldQuantity,
            int? sessionId,
            int deviceId,
            bool isAdminOverride = false
        )
        {
            // Quantity is the amount returned, not a delta against the tool. Data is formatted by
            // hand as "returned / old". For example, returning 2 of 5 gives "2 / 5", which is the
            // opposite order to the was/is fields elsewhere.
            return new WcfEventLog
            {
                Action = isAdminOverride ? LogActions.AdminOverrideToolReturn : LogActions.ToolReturned,
                EventTime = eventTime == null ? DateTime.UtcNow : (DateTime)eventTime,
                EmployeeId = employeeId, // Who made the action.
                AffectedEmployeeId = issuedTool.EmployeeId, // The Employee for the IssuedTool.
                ToolId = issuedTool.ToolId, // The tool being issued.
                ParentSourceID = locationSourceParentId, // The source location's parent.
                LocationSourceID = locationSourceId, // The source location.
                ParentDestID = locationDestParentId, // The destination location's parent (maybe null).
                LocationDestID = issuedTool.LocationId, // The destination location.
                LocationGenericID = issuedTool.GenericId, // The destination location's generic.
                WorkOrder = issuedTool.WorkOrder,
                Quantity = quantityToReturn, // For Tracking, don't change DbChange Quantity.
                SessionID = sessionId,
                DeviceID = deviceId,
                Data = string.Format("{0} / {1}", quantityToReturn, oldQuantity), // Quantity to Return / Old Quantity
            };
        }

        /// <summary>
        /// Inserts a row in EventLog table, for a transfer cancelled.
        /// </summary>
        public static WcfEventLog Cancelled(
            DateTime? eventTime,
            int toolId,
            int toolHomeLocationId,
            int? drawerOrCompartmentNumber,
            EventLogInfo eventLogInfo,
            string data = null
        )
        {
            // Field filling is delegated to EventLogInfo, so employee, device and session details
            // come from that object rather than from parameters here. The time defaults to UtcNow
            // as elsewhere.
            return eventLogInfo.CreateEventLogForToolInDevice(
                LogActions.ToolIssuedCancelled,
                eventTime == null ? DateTime.UtcNow : (DateTime)eventTime,
                toolId,
                toolHomeLocationId,
                drawerOrCompartmentNumber,
                data
            );
        }

        /// <summary>
        /// Inserts a row in EventLog table, for tool issued in bad status.
        /// </summary>
        public static WcfEventLog BadStatus(
            DateTime? eventTime,
            int employeeId,
            WcfIssuedTool issuedTool,
            int locationSourceId,
            int locationSourceParentId,
            int? locationDestParentId,
            int? sessionId,
            int deviceId,
            int statusTypeId
        )
        {
            // The status is stored only as an id into StatusTypes. No quantity or Data text is
            // written.
            return new WcfEventLog
            {
                Action = LogActions.ToolIssuedBadStatus,
                EventTime = eventTime == null ? DateTime.UtcNow : (DateTime)eventTime,
                ParentSourceID = locationSourceParentId, // The source location's parent.
                LocationSourceID = locationSourceId, // The source location.
                EmployeeId = employeeId, // Who made the action.
                AffectedEmployeeId = issuedTool.EmployeeId, // The Employee for the IssuedTool.
                ToolId = issuedTool.ToolId, // The tool being issued.
                ParentDestID = locationDestParentId, // The destination location's parent (maybe null).
                LocationDestID = issuedTool.LocationId, // The destination location.
                LocationGenericID = issuedTool.GenericId, // The destination location's generic.
                WorkOrder = issuedTool.WorkOrder,
                SessionID = sessionId,
                DeviceID = deviceId,
                DataType = EventLogDataTypes.StatusTypes,
                DataIDIs = statusTypeId, // The status type the tool was issued in.
            };
        }

        #endregion
    }
}
