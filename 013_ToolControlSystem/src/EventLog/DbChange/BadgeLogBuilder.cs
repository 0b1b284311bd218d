using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    /// <summary>
    /// A wrapper for IDbChangeDbLogger creation for badges
    /// </summary>
    public class BadgeLogBuilder
    {
        
        /// <summary>
        /// Created a new Wcf Event Log for a Badge Added
        /// </summary>
        /// <param name="eventTime"></param>
        /// <param name="employeeId">The EmployeeID the action was executed by</param>
        /// <param name="badge">The badge value</param>
        /// <returns>A new event log</returns>
        public static Wcf.WcfEventLog Added(DateTime? eventTime, int employeeId, int affectedEmployeeId,
            int affectedEmployeeHomeID, string badge)
        {
            // Badge entries identify the affected employee and that employee's home ID instead of
            // a source location or data type. The raw badge value is stored in Data.
            return new Wcf.WcfEventLog
            {
                Action = LogActions.BadgeAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeID,
                Data = badge
            };
        }


        /// <summary>
        /// Create a new Wcf Event Log for a Badge Deleted
        /// </summary>
        /// <param name="eventTime"></param>
        /// <param name="employeeId">The EmployeeID the action was executed by</param>
        /// <param name="badge">The badge value</param>
        /// <returns>A new event log</returns>
        public static Wcf.WcfEventLog Deleted(DateTime? eventTime, int employeeId, int affectedEmployeeId,
            int affectedEmployeeHomeID, string badge)
        {
            return new Wcf.WcfEventLog
            {
                Action = LogActions.BadgeDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeID,
                Data = badge
            };
        }

        /// <summary>
        /// Created a new Wcf Event Log for a Badge Temporary Added
        /// </summary>
        /// <param name="eventTime"></param>
        /// <param name="employeeId">The EmployeeID the action was executed by</param>
        /// <param name="badge">The badge value</param>
        /// <param name="expirationTime"></param>
        /// <returns>A new event log</returns>
        public static Wcf.WcfEventLog TemporaryAdded(DateTime? eventTime, int employeeId, int affectedEmployeeId,
            int affectedEmployeeHomeID, string badge, DateTime expirationTime)
        {
            // The expiry is appended with the "g" general short format of the current culture and
            // labelled UTC. The value is not converted here, so the caller must pass a UTC time.
            // For example the result is "1234 (<short date and time> (UTC))".
            return new Wcf.WcfEventLog
            {
                Action = LogActions.BadgeTemporaryAdded,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeID,
                Data = $"{badge} ({expirationTime.ToString("g")} (UTC))",
            };
        }

        /// <summary>
        /// Create a new Wcf Event Log for a Badge Temporary Deleted
        /// </summary>
        /// <param name="eventTime"></param>
        /// <param name="employeeId">The EmployeeID the action was executed by</param>
        /// <param name="badge">The badge value</param>
        /// <returns>A new event log</returns>
        public static Wcf.WcfEventLog TemporaryDeleted(DateTime? eventTime, int employeeId, int affectedEmployeeId,
            int affectedEmployeeHomeID, string badge)
        {
            // The temporary badge's expiry is not recorded on deletion; only the badge value is
            // stored.
            return new Wcf.WcfEventLog
            {
                Action = LogActions.BadgeTemporaryDeleted,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeID,
                Data = badge
            };
        }

        /// <summary>
        /// Create a new Wcf Event Log for a Temporary Access Time Changed
        /// </summary>
        /// <param name="eventTime"></param>
        /// <param name="employeeId">The EmployeeID the action was executed by</param>
        /// <param name="endWas">The end period before the change</param>
        /// <param name="endIs">The end period after the change</param>
        /// <returns>A new event log</returns>
        public static Wcf.WcfEventLog TemporaryAccessTimeChanged(DateTime? eventTime, int employeeId,
            int affectedEmployeeId,
            int affectedEmployeeHomeID, DateTime endWas, DateTime endIs)
        {
            // Both ends are formatted with "g", which drops the seconds, so two times within the
            // same minute will look equal in the entry.
            return new Wcf.WcfEventLog
            {
                Action = LogActions.BadgeTemporaryAccessTimeChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentAffEmpID = affectedEmployeeHomeID,
                Data = EventLog.FormatDataFieldForChange(endWas.ToString("g"), endIs.ToString("g")),
            };
        }
    }
}
