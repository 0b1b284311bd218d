/*
 * Builds the event-log records written during full and compartment audits, each method returning a
 * new WcfEventLog tagged with an audit action. The session-level events (start, completion,
 * completion with exceptions, failure, second user) and DrawerAudited go through
 * EventLogInfo.CreateEventLogDevice with an optional event time, then set extra fields on the
 * result. ToolAudited and CompartmentAudited fill every field themselves and stamp the current UTC
 * time. The three per-item methods share one Data format: the localized audit-type label, a colon
 * and the audit's display name, with the audit's Id in DataIDIs.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.Events.Device
{
    /// <summary>
    /// This is used for Full Audits and Compartments Audits
    /// </summary>
    public static class AuditLogBuilder
    {
        public static WcfEventLog Started(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.BoxAuditStart, eventTime);
        }

        public static WcfEventLog Completed(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.BoxAuditComplete, eventTime);
        }

        public static WcfEventLog CompleteWithException(EventLogInfo deviceInfo, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.AuditCompleteWithException, eventTime);
        }

        /// <summary>
        /// problemText is passed as the record's data text, so the failure reason travels with the
        /// BoxAuditFailed action.
        /// </summary>
        public static WcfEventLog Failed(EventLogInfo deviceInfo, string problemText, DateTime? eventTime = null)
        {
            return deviceInfo.CreateEventLogDevice(LogActions.BoxAuditFailed, eventTime, problemText);
        }

        /// <summary>
        /// Second User Logged In
        /// </summary>
        public static WcfEventLog SecondUser(EventLogInfo deviceInfo, int secondUserId, DateTime? eventTime = null)
        {
            var log = deviceInfo.CreateEventLogDevice(LogActions.BoxAuditUserTwo, eventTime);
            // The second user is recorded as the affected employee, while the employee field is
            // left as CreateEventLogDevice returned it.
            log.AffectedEmployeeId = secondUserId;
            return log;
        }

        /// <summary>
        /// wasConfirmed picks BoxAuditToolConfirmed or BoxAuditToolNotConfirmed. Source location
        /// and parent come from the caller, not from info. audit must not be null because audit.Id
        /// and audit.DisplayName are read while building the record.
        /// </summary>
        public static WcfEventLog ToolAudited(bool wasConfirmed, EventLogInfo info, int toolId, int locationSourceId, int parentSourceId, int? issuedToEmployeeId, int? locationDestId, int? parentDestId, int? locationGenericId, string workOrder, int? drawer, WcfAuditType audit)
        {
            // EventTime is always the moment of the call, because this method has no eventTime
            // parameter to override it.
            var log = new WcfEventLog
            {
                Action = wasConfirmed ? LogActions.BoxAuditToolConfirmed : LogActions.BoxAuditToolNotConfirmed,
                EventTime = DateTime.UtcNow,
                SessionID = info.SessionID,
                ToolId = toolId,
                DeviceID = info.DeviceLocationId,
                EmployeeId = info.CurrentEmployeeId,
                LocationSourceID = locationSourceId,
                ParentSourceID = parentSourceId,
                AffectedEmployeeId = issuedToEmployeeId,
                LocationDestID = locationDestId,
                ParentDestID = parentDestId,
                LocationGenericID = locationGenericId,
                WorkOrder = workOrder,
                Drawer = drawer,
                DataIDIs = audit.Id,
                DataType = EventLogDataTypes.AuditType,
                Data = $@"{LocalizedText.GUIStrings.AuditType}: {audit.DisplayName}"
            };

            return log;
        }

        public static WcfEventLog DrawerAudited(bool wasConfirmed, EventLogInfo deviceInfo, int? drawer, WcfAuditType audit, DateTime? eventTime = null)
        {
            // Confirmed drawers log BoxAuditDrawerConfirmed and others log
            // BoxAuditDrawerNotConfirmed. The drawer may be null and is stored as given.
            var log = deviceInfo.CreateEventLogDevice(wasConfirmed ? LogActions.BoxAuditDrawerConfirmed : LogActions.BoxAuditDrawerNotConfirmed, eventTime);
            log.Drawer = drawer;
            log.DataIDIs = audit.Id;
            log.DataType = EventLogDataTypes.AuditType;
            log.Data = $@"{LocalizedText.GUIStrings.AuditType}: {audit.DisplayName}";
            return log;
        }


        // audit eventLog builder methods
        public static WcfEventLog CompartmentAudited(bool wasConfirmed, EventLogInfo info, int compartmentAddressNumber, int? toolId, int? issuedToEmployeeId, int? locationDestId, int? parentDestId, int? locationGenericId, string workOrder, WcfAuditType audit)
        {
            // A compartment audit stores compartmentAddressNumber in the Drawer field and takes
            // its source location and parent from the device itself. It sets NeedsPocketLookup to
            // false. An unconfirmed compartment records CompartmentAuditException rather than a
            // not-confirmed action.
            var log = new WcfEventLog
            {
                Action = wasConfirmed ? LogActions.CompartmentAuditConfirmed : LogActions.CompartmentAuditException,
                EventTime = DateTime.UtcNow,
                SessionID = info.SessionID,
                ToolId = toolId,
                DeviceID = info.DeviceLocationId,
                EmployeeId = info.CurrentEmployeeId,
                LocationSourceID = info.DeviceLocationId,
                ParentSourceID = info.DeviceParentLocationId,
                AffectedEmployeeId = issuedToEmployeeId,
                LocationDestID = locationDestId,
                ParentDestID = parentDestId,
                LocationGenericID = locationGenericId,
                WorkOrder = workOrder,
                Drawer = compartmentAddressNumber,
                DataIDIs = audit.Id,
                DataType = EventLogDataTypes.AuditType,
                Data = $@"{LocalizedText.GUIStrings.AuditType}: {audit.DisplayName}",
                NeedsPocketLookup = false
            };

            return log;
        }
    }
}
