/*
 * Builds event-log records for email and text notification settings being added or removed. The
 * four factories take the same arguments and fill the same fields, changing only the action code,
 * so a caller picks a method by channel and by add or delete. The acting employee goes into
 * EmployeeId. The recipient is described by an optional employee with its parent and an optional
 * group. The location source id is required, but its parent may be null. The notification type
 * name is kept as text in Data.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    public class NotificationLogBuilder
    {
        /// <summary>
        /// When employeeDestId, parentEmployeeDestId or groupDestId is null, the matching field
        /// stays null. A null eventTime means now, in UTC.
        /// </summary>
        public static WcfEventLog EmailAdded(DateTime? eventTime, int employeeId,
            int? parentLocationSourceId, int locationSourceId,
            int? parentEmployeeDestId, int? employeeDestId,
            int? groupDestId, int? groupParentId,
            string notificationTypeName) => new WcfEventLog
            {
                Action = LogActions.NotificationEmailAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentAffEmpID = parentEmployeeDestId,
                AffectedEmployeeId = employeeDestId,
                ParentSourceID = parentLocationSourceId,
                LocationSourceID = locationSourceId,
                GroupID = groupDestId,
                Data = notificationTypeName
            };

        /// <summary>
        /// Mirrors EmailAdded field for field, with the removal action code. A null eventTime is
        /// replaced by DateTime.UtcNow.
        /// </summary>
        public static WcfEventLog EmailDeleted(DateTime? eventTime, int employeeId,
            int? parentLocationSourceId, int locationSourceId,
            int? parentEmployeeDestId, int? employeeDestId,
            int? groupDestId, int? groupParentId,
            string notificationTypeName) => new WcfEventLog
            {
                Action = LogActions.NotificationEmailRemoved,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentAffEmpID = parentEmployeeDestId,
                AffectedEmployeeId = employeeDestId,
                ParentSourceID = parentLocationSourceId,
                LocationSourceID = locationSourceId,
                GroupID = groupDestId,
                Data = notificationTypeName
            };

        /// <summary>
        /// Uses the same mapping as the email factories, but the action marks a text notification
        /// as added.
        /// </summary>
        public static WcfEventLog TextAdded(DateTime? eventTime, int employeeId,
            int? parentLocationSourceId, int locationSourceId,
            int? parentEmployeeDestId, int? employeeDestId,
            int? groupDestId, int? groupParentId,
            string notificationTypeName) => new WcfEventLog
            {
                Action = LogActions.NotificationTextAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentAffEmpID = parentEmployeeDestId,
                AffectedEmployeeId = employeeDestId,
                ParentSourceID = parentLocationSourceId,
                LocationSourceID = locationSourceId,
                GroupID = groupDestId,
                Data = notificationTypeName
            };

        /// <summary>
        /// Logs a text notification removal with the same field mapping as TextAdded.
        /// </summary>
        public static WcfEventLog TextDeleted(DateTime? eventTime, int employeeId,
            int? parentLocationSourceId, int locationSourceId,
            int? parentEmployeeDestId, int? employeeDestId,
            int? groupDestId, int? groupParentId,
            string notificationTypeName) => new WcfEventLog
            {
                Action = LogActions.NotificationTextRemoved,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentAffEmpID = parentEmployeeDestId,
                AffectedEmployeeId = employeeDestId,
                ParentSourceID = parentLocationSourceId,
                LocationSourceID = locationSourceId,
                GroupID = groupDestId,
                Data = notificationTypeName
            };
    }
}
