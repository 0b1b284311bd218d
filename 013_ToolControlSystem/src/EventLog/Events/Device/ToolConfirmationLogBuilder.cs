/*
 * Builds WcfEventLog records for tool confirmation and verification outcomes at a device, mostly
 * as extension methods on EventLogInfo. Returns that carry a destination, generic location, work
 * order and parent destination go through CreateEventLogForPreviouslyIssuedToolInDevice. Issue
 * verifications and image events use the shorter CreateEventLogForToolInDevice, which takes only
 * the home location and drawer. Each method then overwrites a few fields on the returned record,
 * and verification events tag it with DataType Verifications and the verification id in DataIDIs.
 * The two status-clearing methods take no EventLogInfo and fill the record directly.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.Events.Device
{
    public static class ToolConfirmationLogBuilder
    {
        #region Confirmation Col Button Presses

        /// <summary>
        /// A null eventTime is resolved to the current UTC time before the helper sees it.
        /// AffectedEmployeeId is set after creation, so the value given here replaces whatever the
        /// helper put there.
        /// </summary>
        public static WcfEventLog ReturnOthersToolConfirmed(this EventLogInfo eventInfo, DateTime? eventTime, int affectedEmployeeId, int toolId, int toolHomeLocationId, int? drawer, int? locationDestId, int? locationGenericId, string workOrder, int? parentDestId)
        {
            // Arguments are positional, so parentDestId sits ahead of locationGenericId to follow
            // the helper's parameter list, not this method's. Because both are int?, reordering
            // either list would swap the two ids without any compile error.
            var eventLogItem = eventInfo.CreateEventLogForPreviouslyIssuedToolInDevice(
                LogActions.OtherUserToolReturnAccepted,
                eventTime ?? DateTime.UtcNow,
                toolId,
                toolHomeLocationId,
                drawer,
                locationDestId,
                parentDestId,
                locationGenericId,
                workOrder);

            eventLogItem.AffectedEmployeeId = affectedEmployeeId;
            return eventLogItem;
        }

        /// <summary>
        /// Same build as ReturnOthersToolConfirmed, with the declined action and the same
        /// AffectedEmployeeId override.
        /// </summary>
        public static WcfEventLog ReturnOthersToolDeclined(this EventLogInfo eventInfo, DateTime? eventTime, int affectedEmployeeId, int toolId, int toolHomeLocationId, int? drawer, int? locationDestId, int? locationGenericId, string workOrder, int? parentDestId)
        {
            var eventLogItem = eventInfo.CreateEventLogForPreviouslyIssuedToolInDevice(
                LogActions.OtherUserToolReturnDeclined,
                eventTime ?? DateTime.UtcNow,
                toolId,
                toolHomeLocationId,
                drawer,
                locationDestId,
                parentDestId,
                locationGenericId,
                workOrder);

            eventLogItem.AffectedEmployeeId = affectedEmployeeId;
            return eventLogItem;
        }

        #endregion
        #region Confirmation Verification

        /// <summary>
        /// secondEmployeeId goes into AffectedEmployeeId. The verification id is written together
        /// with DataType Verifications, so DataIDIs is read as a verification id rather than
        /// another kind of id.
        /// </summary>
        public static WcfEventLog ToolReturnVerificationConfirmed(this EventLogInfo eventInfo, DateTime? eventTime, int toolId, int toolHomeLocationId, int? drawer, int? locationDestId, int? locationGenericId, string workOrder, int? secondEmployeeId, int? parentDestId, int? verificationId)
        {
            var eventLogItem = eventInfo.CreateEventLogForPreviouslyIssuedToolInDevice(
                LogActions.ToolReturnVerified,
                eventTime ?? DateTime.UtcNow,
                toolId,
                toolHomeLocationId,
                drawer,
                locationDestId,
                parentDestId,
                locationGenericId,
                workOrder);

            eventLogItem.AffectedEmployeeId = secondEmployeeId;
            eventLogItem.DataType = EventLogDataTypes.Verifications;
            eventLogItem.DataIDIs = verificationId;
            return eventLogItem;
        }

        /// <summary>
        /// Unlike the confirmed variant, this takes no second employee and leaves
        /// AffectedEmployeeId as the helper set it; only the verification type and id are added.
        /// </summary>
        public static WcfEventLog ToolReturnVerificationDeclined(this EventLogInfo eventInfo, DateTime? eventTime, int toolId, int toolHomeLocationId, int? drawer, int? locationDestId, int? locationGenericId, string workOrder, int? parentDestId, int? verificationId)
        {
            var eventLogItem = eventInfo.CreateEventLogForPreviouslyIssuedToolInDevice(
                LogActions.ToolReturnNotVerified,
                eventTime ?? DateTime.UtcNow,
                toolId,
                toolHomeLocationId,
                drawer,
                locationDestId,
                parentDestId,
                locationGenericId,
                workOrder);

            eventLogItem.DataType = EventLogDataTypes.Verifications;
            eventLogItem.DataIDIs = verificationId;
            return eventLogItem;
        }
        #endregion
        #region Confirmation Info

        /// <summary>
        /// Unlike the other confirm methods, this takes a nullable affectedEmployeeId, so a null
        /// here clears any AffectedEmployeeId the helper may have set.
        /// </summary>
        public static WcfEventLog ToolInfoConfirmAccepted(this EventLogInfo eventInfo, DateTime? eventTime, int? affectedEmployeeId, int toolId, int toolHomeLocationId, int? drawer, int? locationDestId, int? locationGenericId, string workOrder, int? parentDestId)
        {
            var eventLogItem = eventInfo.CreateEventLogForPreviouslyIssuedToolInDevice(
                LogActions.ConfirmToolInfoAccepted,
                eventTime ?? DateTime.UtcNow,
                toolId,
                toolHomeLocationId,
                drawer,
                locationDestId,
                parentDestId,
                locationGenericId,
                workOrder);

            eventLogItem.AffectedEmployeeId = affectedEmployeeId;
            return eventLogItem;
        }

        /// <summary>
        /// Declined counterpart of ToolInfoConfirmAccepted; its non-nullable parameter means an
        /// affected employee id is always written.
        /// </summary>
        public static WcfEventLog ToolInfoConfirmDeclined(this EventLogInfo eventInfo, DateTime? eventTime, int affectedEmployeeId, int toolId, int toolHomeLocationId, int? drawer, int? locationDestId, int? locationGenericId, string workOrder, int? parentDestId)
        {
            var eventLogItem = eventInfo.CreateEventLogForPreviouslyIssuedToolInDevice(
                LogActions.ConfirmToolInfoDeclined,
                eventTime ?? DateTime.UtcNow,
                toolId,
                toolHomeLocationId,
                drawer,
                locationDestId,
                parentDestId,
                locationGenericId,
                workOrder);

            eventLogItem.AffectedEmployeeId = affectedEmployeeId;
            return eventLogItem;
        }
        #endregion
        #region Confirmation Scan

        /// <summary>
        /// Scan confirmations have only this declined builder in this class, and it follows the
        /// same create-then-set-AffectedEmployeeId pattern.
        /// </summary>
        public static WcfEventLog ToolScanConfirmDeclined(this EventLogInfo eventInfo, DateTime? eventTime, int affectedEmployeeId, int toolId, int toolHomeLocationId, int? drawer, int? locationDestId, int? locationGenericId, string workOrder, int? parentDestId)
        {
            var eventLogItem = eventInfo.CreateEventLogForPreviouslyIssuedToolInDevice(
                LogActions.ConfirmToolScanDeclined,
                eventTime ?? DateTime.UtcNow,
                toolId,
                toolHomeLocationId,
                drawer,
                locationDestId,
                parentDestId,
                locationGenericId,
                workOrder);

            eventLogItem.AffectedEmployeeId = affectedEmployeeId;
            return eventLogItem;
        }
        #endregion

        /// <summary>
        /// Issue verification concerns a tool in the device, so it uses
        /// CreateEventLogForToolInDevice without destination, work order or parent. The second
        /// employee and the verification id are then added, as in the return case.
        /// </summary>
        public static WcfEventLog ToolIssueVerificationConfirmed(this EventLogInfo eventInfo, DateTime? eventTime, int toolId, int toolHomeLocationId, int? drawer, int? secondEmployeeId, int? verificationId)
        {
            var eventLogItem = eventInfo.CreateEventLogForToolInDevice(
                LogActions.ToolIssueVerified,
                eventTime ?? DateTime.UtcNow,
                toolId,
                toolHomeLocationId,
                drawer);

            eventLogItem.AffectedEmployeeId = secondEmployeeId;
            eventLogItem.DataType = EventLogDataTypes.Verifications;
            eventLogItem.DataIDIs = verificationId;
            return eventLogItem;
        }

        /// <summary>
        /// Records a declined issue verification with only the verification link;
        /// AffectedEmployeeId is not touched here.
        /// </summary>
        public static WcfEventLog ToolIssueVerificationDeclined(this EventLogInfo eventInfo, DateTime? eventTime, int toolId, int toolHomeLocationId, int? drawer, int? verificationId)
        {
            var eventLogItem = eventInfo.CreateEventLogForToolInDevice(
                LogActions.ToolIssueNotVerified,
                eventTime ?? DateTime.UtcNow,
                toolId,
                toolHomeLocationId,
                drawer);

            eventLogItem.DataType = EventLogDataTypes.Verifications;
            eventLogItem.DataIDIs = verificationId;
            return eventLogItem;
        }

        /// <summary>
        /// The issue and return image-capture builders have the same shape and differ only in the
        /// action. Each ties the record to the verification id through DataIDIs.
        /// </summary>
        public static WcfEventLog ToolIssueVerificationImageCaptured(this EventLogInfo eventInfo, DateTime? eventTime, int toolId, int toolHomeLocationId, int? drawer, int? verificationId)
        {
            var eventLogItem = eventInfo.CreateEventLogForToolInDevice(
                LogActions.IssueVerifiedImage,
                eventTime ?? DateTime.UtcNow,
                toolId,
                toolHomeLocationId,
                drawer);

            eventLogItem.DataType = EventLogDataTypes.Verifications;
            eventLogItem.DataIDIs = verificationId;
            return eventLogItem;
        }

        public static WcfEventLog ToolReturnVerificationImageCaptured(this EventLogInfo eventInfo, DateTime? eventTime, int toolId, int toolHomeLocationId, int? drawer, int? verificationId)
        {
            var eventLogItem = eventInfo.CreateEventLogForToolInDevice(
                LogActions.ReturnVerifiedImage,
                eventTime ?? DateTime.UtcNow,
                toolId,
                toolHomeLocationId,
                drawer);

            eventLogItem.DataType = EventLogDataTypes.Verifications;
            eventLogItem.DataIDIs = verificationId;
            return eventLogItem;
        }

        /// <summary>
        /// Passes the caller's data string as the helper's extra argument, which the image-captured
        /// builders omit, so the error text travels with the verification link.
        /// </summary>
        public static WcfEventLog ToolIssueVerificationImageError(this EventLogInfo eventInfo, DateTime? eventTime, int toolId, int toolHomeLocationId, int? drawer, int? verificationId, string data)
        {
            var eventLogItem = eventInfo.CreateEventLogForToolInDevice(
                LogActions.IssueVerifiedImageError,
                eventTime ?? DateTime.UtcNow,
                toolId,
                toolHomeLocationId,
                drawer,
                data);

            eventLogItem.DataType = EventLogDataTypes.Verifications;
            eventLogItem.DataIDIs = verificationId;
            return eventLogItem;
        }

        /// <summary>
        /// Return-side twin of ToolIssueVerificationImageError, with the same argument order.
        /// </summary>
        public static WcfEventLog ToolReturnVerificationImageError(this EventLogInfo eventInfo, DateTime? eventTime, int toolId, int toolHomeLocationId, int? drawer, int? verificationId, string data)
        {
            var eventLogItem = eventInfo.CreateEventLogForToolInDevice(
                LogActions.ReturnVerifiedImageError,
                eventTime ?? DateTime.UtcNow,
                toolId,
                toolHomeLocationId,
                drawer,
                data);

            eventLogItem.DataType = EventLogDataTypes.Verifications;
            eventLogItem.DataIDIs = verificationId;
            return eventLogItem;
        }

        #region index changes

        /// <summary>
        /// Not an extension method: it builds the record from raw ids with no EventLogInfo, so any
        /// field not set here keeps WcfEventLog's default.
        /// </summary>
        public static WcfEventLog RemoteClearNeedsVerificationStatus(DateTime? eventTime, int locationSourceId, int parentSourceId, int employeeId, int toolId)
        {
            // DataIDIs holds a fixed status-type id, 29, rather than a caller value, and DataType
            // StatusTypes tags it. Changing the constant changes what every such record points at.
            var eventLogItem = new WcfEventLog
            {
                Action = LogActions.RemoteClearNeedsVerifyStatus,
                EventTime = eventTime ?? DateTime.UtcNow,
                LocationSourceID = locationSourceId,
                ParentSourceID = parentSourceId,
                EmployeeId = employeeId,
                ToolId = toolId,
                DataType = EventLogDataTypes.StatusTypes,
                DataIDIs = 29
            };
            return eventLogItem;
        }

        /// <summary>
        /// Same shape as RemoteClearNeedsVerificationStatus, with its own action and the fixed
        /// status-type id 16.
        /// </summary>
        public static WcfEventLog RemoteClearNeedsConfirmStatus(DateTime? eventTime, int locationSourceId, int parentSourceId, int employeeId, int toolId)
        {
            var eventLogItem = new WcfEventLog
            {
                Action = LogActions.RemoteClearNotConfirmedStatus,
                EventTime = eventTime ?? DateTime.UtcNow,
                LocationSourceID = locationSourceId,
                ParentSourceID = parentSourceId,
                EmployeeId = employeeId,
                ToolId = toolId,
                DataType = EventLogDataTypes.StatusTypes,
                DataIDIs = 16
            };
            return eventLogItem;
        }
        #endregion
    }
}
