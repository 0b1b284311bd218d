/*
 * Builds log entries for employee tokens being added, updated or deleted. The public factories
 * pick a LogActions value and go through BuildLog. BuildLog anchors every entry at
 * EventLog.ROOT_LOCATION_ID and sets no ParentAffEmpID.
 */
using ToolControlSystem.Wcf;
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlSystem.EventLog.DbChange
{
    public static class EmployeeTokenLogBuilder
    {
        /// <summary>
        /// Composes Data from localized labels and the two strings. For example, validFrom "A" and
        /// validTo "B" give the ValidFrom label + ": A (UTC) - " + the ValidTo label + ": B (UTC)".
        /// The strings are not parsed, so the UTC suffix is added whatever they contain.
        /// </summary>
        private static WcfEventLog BuildLog(LogActions action, DateTime? eventTime, int employeeId, int affectedEmployeeId,
            string validFrom, string validTo)
        {
            return BuildLog(action, eventTime, employeeId, affectedEmployeeId,
                            GUIStrings.ValidFrom + ": " + validFrom + " (UTC) - " + GUIStrings.ValidTo + ": " + validTo + " (UTC)");
        }

        private static WcfEventLog BuildLog(LogActions action, DateTime? eventTime, int employeeId, int affectedEmployeeId,
                                                    string data)
        {
            return new WcfEventLog()
            {
                Action = action,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                AffectedEmployeeId = affectedEmployeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = data,
            };
        }

        public static WcfEventLog Add(DateTime? eventTime, int employeeId, int affectedEmployeeId, string validFrom, string validTo)
        {
            return BuildLog(LogActions.EmployeeTokenAdded, eventTime, employeeId, affectedEmployeeId, validFrom, validTo);
        }

        public static WcfEventLog Update(DateTime? eventTime, int employeeId, int affectedEmployeeId, string validFrom, string validTo)
        {
            return BuildLog(LogActions.EmployeeTokenUpdated, eventTime, employeeId, affectedEmployeeId, validFrom, validTo);
        }

        /// <summary>
        /// With five arguments only the data overload of BuildLog fits, so a deleted token is
        /// logged with Data null and no validity text.
        /// </summary>
        public static WcfEventLog Delete(DateTime? eventTime, int employeeId, int affectedEmployeeId)
        {
            return BuildLog(LogActions.EmployeeTokenDeleted, eventTime, employeeId, affectedEmployeeId, null);
        }
    }
}
