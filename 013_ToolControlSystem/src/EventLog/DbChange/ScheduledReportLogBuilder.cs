/*
 * Builds WcfEventLog entries for scheduled report changes. Unlike the profile and report builders,
 * every method here takes the location and parent location IDs and files them in LocationSourceID
 * and ParentSourceID. Each method also records the destination employee and group in
 * AffectedEmployeeId and GroupID, either of which may be null. A null eventTime becomes the
 * current UTC time, and employeeId is stored as given. The Data text is either the report
 * description itself or a change string built by EventLog's formatting helpers.
 */
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using System;

namespace ToolControlSystem.EventLog.DbChange
{
    public static class ScheduledReportLogBuilder
    {
        #region Static Public methods

        /// <summary>
        /// This sets DataType and DataIDIs, so scheduledReportId is stored on the
        /// entry, like every other method in this class.
        /// </summary>
        public static WcfEventLog Added(DateTime? eventTime, int locationId, int parentLocId, int employeeId,
            int? destEmployeeId, int? destGroupId, int scheduledReportId, string scheduledReportDescription)
        {
            // destEmployeeId and destGroupId are copied unchanged, so passing both as null logs an
            // entry with no destination.
            return new WcfEventLog
            {
                Action = LogActions.ScheduledReportAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                LocationSourceID = locationId,
                ParentSourceID = parentLocId,
                EmployeeId = employeeId,
                AffectedEmployeeId = destEmployeeId,
                GroupID = destGroupId,
                DataType = EventLogDataTypes.ScheduledReports,
                DataIDIs = scheduledReportId,
                Data = scheduledReportDescription
            };
        }

        /// <summary>
        /// Uses the same fields as Added, so a deleted schedule's entry still carries its location,
        /// destination and description.
        /// </summary>
        public static WcfEventLog Deleted(DateTime? eventTime, int locationId, int parentLocId, int employeeId,
            int? destEmployeeId, int? destGroupId, int scheduledReportId, string scheduledReportDescription)
        {
            return new WcfEventLog
            {
                Action = LogActions.ScheduledReportDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                LocationSourceID = locationId,
                ParentSourceID = parentLocId,
                EmployeeId = employeeId,
                AffectedEmployeeId = destEmployeeId,
                GroupID = destGroupId,
                DataType = EventLogDataTypes.ScheduledReports,
                DataIDIs = scheduledReportId,
                Data = scheduledReportDescription
            };
        }

        /// <summary>
        /// FormatDataFieldForChangeWithLabel receives the description as the label, then the old
        /// and new attachment types. The entry therefore names which scheduled report changed as
        /// well as the values.
        /// </summary>
        public static WcfEventLog AttachmentTypeChanged(DateTime? eventTime, int locationId, int parentLocId, int employeeId,
            int? destEmployeeId, int? destGroupId, int scheduledReportId, string scheduledReportDescription,
            string attachmentTypeWas, string attachmentTypeIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.ScheduledReportAttachmentTypeChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                LocationSourceID = locationId,
                ParentSourceID = parentLocId,
                EmployeeId = employeeId,
                AffectedEmployeeId = destEmployeeId,
                GroupID = destGroupId,
                DataType = EventLogDataTypes.ScheduledReports,
                DataIDIs = scheduledReportId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(
                    scheduledReportDescription, attachmentTypeWas,attachmentTypeIs)
            };
        }

        /// <summary>
        /// Times arrive already as strings. This builder does no formatting of its own and passes
        /// the description, old time and new time to the label-and-change helper.
        /// </summary>
        public static WcfEventLog TimeChanged(DateTime? eventTime, int locationId, int parentLocId, int employeeId,
            int? destEmployeeId, int? destGroupId, int scheduledReportId, string scheduledReportDescription,
            string timeWas, string timeIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.ScheduledReportTimeChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                LocationSourceID = locationId,
                ParentSourceID = parentLocId,
                EmployeeId = employeeId,
                AffectedEmployeeId = destEmployeeId,
                GroupID = destGroupId,
                DataType = EventLogDataTypes.ScheduledReports,
                DataIDIs = scheduledReportId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(scheduledReportDescription, timeWas, timeIs)
            };
        }

        /// <summary>
        /// The old and new descriptions go to FormatDataFieldForNameWithLabel, not to the
        /// change-with-label helper that the other change methods use. descriptionWas takes the
        /// place that PermissionEnabled fills with the permission name, and descriptionIs takes the
        /// place of the profile name.
        /// </summary>
        public static WcfEventLog DescriptionChanged(DateTime? eventTime, int locationId, int parentLocId, int employeeId,
            int? destEmployeeId, int? destGroupId, int scheduledReportId, string descriptionWas, string descriptionIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.ScheduledReportDescriptionChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                LocationSourceID = locationId,
                ParentSourceID = parentLocId,
                EmployeeId = employeeId,
                AffectedEmployeeId = destEmployeeId,
                GroupID = destGroupId,
                DataType = EventLogDataTypes.ScheduledReports,
                DataIDIs = scheduledReportId,
                Data = EventLog.FormatDataFieldForNameWithLabel(descriptionWas, descriptionIs)
            };
        }

        /// <summary>
        /// Follows the same pattern as DescriptionChanged: the old and new location IDs arrive as
        /// strings and go to FormatDataFieldForNameWithLabel. The locationId argument separately
        /// fills LocationSourceID.
        /// </summary>
        public static WcfEventLog LocationIdChanged(DateTime? eventTime, int locationId, int parentLocId, int employeeId,
            int? destEmployeeId, int? destGroupId, int scheduledReportId, string locationIdWas, string locationIdIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.ScheduledReportLocationIdChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                LocationSourceID = locationId,
                ParentSourceID = parentLocId,
                EmployeeId = employeeId,
                AffectedEmployeeId = destEmployeeId,
                GroupID = destGroupId,
                DataType = EventLogDataTypes.ScheduledReports,
                DataIDIs = scheduledReportId,
                Data = EventLog.FormatDataFieldForNameWithLabel(locationIdWas, locationIdIs)
            };
        }

        /// <summary>
        /// The parameter order here is group then employee, the reverse of the other methods.
        /// Arguments given in the other methods' order would put a group ID into
        /// AffectedEmployeeId.
        /// </summary>
        public static WcfEventLog DestAdded(DateTime? eventTime, int locationId, int parentLocId, int employeeId,
            int? destGroupIdIs, int? destEmployeeIdIs, int scheduledReportId, string scheduledReportDescription)
        {
            return new WcfEventLog
            {
                Action = LogActions.ScheduledReportDestAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                LocationSourceID = locationId,
                ParentSourceID = parentLocId,
                EmployeeId = employeeId,
                AffectedEmployeeId = destEmployeeIdIs,
                GroupID = destGroupIdIs,
                DataType = EventLogDataTypes.ScheduledReports,
                DataIDIs = scheduledReportId,
                Data = scheduledReportDescription
            };
        }

        /// <summary>
        /// Records a removed destination through its former group and employee IDs, taken with
        /// group first as in DestAdded.
        /// </summary>
        public static WcfEventLog DestRemoved(DateTime? eventTime, int locationId, int parentLocId, int employeeId,
            int? destGroupIdWas, int? destEmployeeIdWas, int scheduledReportId, string scheduledReportDescription)
        {
            return new WcfEventLog
            {
                Action = LogActions.ScheduledReportDestRemoved,
                EventTime = eventTime ?? DateTime.UtcNow,
                LocationSourceID = locationId,
                ParentSourceID = parentLocId,
                EmployeeId = employeeId,
                AffectedEmployeeId = destEmployeeIdWas,
                GroupID = destGroupIdWas,
                DataType = EventLogDataTypes.ScheduledReports,
                DataIDIs = scheduledReportId,
                Data = scheduledReportDescription
            };
        }

        /// <summary>
        /// Uses the same layout as AttachmentTypeChanged, with the old and new language names after
        /// the description label.
        /// </summary>
        public static WcfEventLog LanguageChanged(DateTime? eventTime, int locationId, int parentLocId, int employeeId,
            int? destEmployeeId, int? destGroupId, int scheduledReportId, string scheduledReportDescription,
            string languageWas, string languageIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.ScheduledReportLanguageChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                LocationSourceID = locationId,
                ParentSourceID = parentLocId,
                EmployeeId = employeeId,
                AffectedEmployeeId = destEmployeeId,
                GroupID = destGroupId,
                DataType = EventLogDataTypes.ScheduledReports,
                DataIDIs = scheduledReportId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(
                    scheduledReportDescription, languageWas, languageIs)
            };
        }

        /// <summary>
        /// reportWas and reportIs are strings, so the entry records which report the schedule
        /// points to only as text.
        /// </summary>
        public static WcfEventLog ReportChanged(DateTime? eventTime, int locationId, int parentLocId, int employeeId,
            int? destEmployeeId, int? destGroupId, int scheduledReportId, string scheduledReportDescription,
            string reportWas, string reportIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.ScheduledReportReportChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                LocationSourceID = locationId,
                ParentSourceID = parentLocId,
                EmployeeId = employeeId,
                AffectedEmployeeId = destEmployeeId,
                GroupID = destGroupId,
                DataType = EventLogDataTypes.ScheduledReports,
                DataIDIs = scheduledReportId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(
                    scheduledReportDescription, reportWas, reportIs)
            };
        }

        /// <summary>
        /// The old and new format strings are passed to the helper as given, after the description
        /// label.
        /// </summary>
        public static WcfEventLog DateTimeFormatChanged(DateTime? eventTime, int locationId, int parentLocId, int employeeId,
            int? destEmployeeId, int? destGroupId, int scheduledReportId, string scheduledReportDescription,
            string formatWas, string formatIs)
        {
            return new WcfEventLog
            {
                Action = LogActions.ScheduledReportDateTimeFormatChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                LocationSourceID = locationId,
                ParentSourceID = parentLocId,
                EmployeeId = employeeId,
                AffectedEmployeeId = destEmployeeId,
                GroupID = destGroupId,
                DataType = EventLogDataTypes.ScheduledReports,
                DataIDIs = scheduledReportId,
                Data = EventLog.FormatDataFieldForChangeWithLabel(
                    scheduledReportDescription, formatWas, formatIs)
            };
        }

        #endregion
    }
}
