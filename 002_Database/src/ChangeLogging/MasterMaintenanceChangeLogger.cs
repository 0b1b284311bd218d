/*
 * Compares a new maintenance setting for a master tool against its previous state and returns one
 * event-log entry per difference, ready for the caller to store. The maintenance type's display
 * text is looked up once and stamped into every entry, so each entry names the type it concerns. A
 * null previous state counts as a creation: an Added entry comes first, and each set value is then
 * also logged as a change from the blank record that replaces it. Nine nullable counters are each
 * compared separately, so the returned list runs from zero up to ten entries, in the order of the
 * checks.
 */
using System.Collections.Generic;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace Database.ChangeLogging
{
    public static class MasterMaintenanceChangeLogger
    {
        /// <summary>
        /// Extension on the updated record; info supplies the log time, the employee and the open
        /// database connection used for the type lookup.
        /// </summary>
        public static List<WcfEventLog> LogChanges(this WcfMasterMaintenance update, WcfMasterMaintenance old, LogInfo info, bool useServiceDb)
        {
            List<WcfEventLog> events = new List<WcfEventLog>();
            // The getter reuses the caller's connection, so the lookup runs inside whatever
            // transaction that connection already carries.
            Database.Getters.WcfMaintenanceTypeGetter maintenanceTypeGetter = new Database.Getters.WcfMaintenanceTypeGetter(info.DbConnection, null, null);
            // Resolved before any comparison so every entry, including Added, carries the same
            // text; the lookup runs even when nothing differs.
            string maintTypeName = maintenanceTypeGetter.GetByPrimaryKey(update.MaintenanceTypeId).CustomText.ToString();
            if (old == null)
            {
                events.Add(MasterMaintenanceLogBuilder.Added(info.LogTime, info.EmployeeId, update.MasterToolId, maintTypeName.ToString()));
                // Swapping in a record that carries only the Id lets the checks below log the
                // initial values of a new setting as changes from that blank.
                old = new WcfMasterMaintenance { Id = update.Id };
            }

            // Lifted nullable comparison: two nulls count as equal, and null against a value
            // counts as different. Null is logged as an empty string, so changing OverdueDays from
            // 30 to null logs "30" to "".
            if (update.OverdueDays != old.OverdueDays)
            {
                events.Add(MasterMaintenanceLogBuilder.OverdueDaysChanged(info.LogTime, info.EmployeeId, update.MasterToolId, maintTypeName, old.OverdueDays == null ? string.Empty : old.OverdueDays.Value.ToString(), update.OverdueDays == null ? string.Empty : update.OverdueDays.Value.ToString()));
            }
            // The remaining checks repeat the same pattern, each for its own counter and with its
            // own event builder.
            if (update.InitialOverdueDays != old.InitialOverdueDays)
            {
                events.Add(MasterMaintenanceLogBuilder.InitialOverdueDaysChanged(info.LogTime, info.EmployeeId, update.MasterToolId, maintTypeName, old.InitialOverdueDays == null ? string.Empty : old.InitialOverdueDays.Value.ToString(), update.InitialOverdueDays == null ? string.Empty : update.InitialOverdueDays.Value.ToString()));
            }
            if (update.WarningDays != old.WarningDays)
            {
                events.Add(MasterMaintenanceLogBuilder.WarningDaysChanged(info.LogTime, info.EmployeeId, update.MasterToolId, maintTypeName, old.WarningDays == null ? string.Empty : old.WarningDays.Value.ToString(), update.WarningDays == null ? string.Empty : update.WarningDays.Value.ToString()));
            }
            if (update.OverdueIssues != old.OverdueIssues)
            {
                events.Add(MasterMaintenanceLogBuilder.OverdueTimesIssuedsChanged(info.LogTime, info.EmployeeId, update.MasterToolId, maintTypeName, old.OverdueIssues == null ? string.Empty : old.OverdueIssues.Value.ToString(), update.OverdueIssues == null ? string.Empty : update.OverdueIssues.Value.ToString()));
            }
            if (update.WarningIssues != old.WarningIssues)
            {
                events.Add(MasterMaintenanceLogBuilder.WarningTimesIssuedsChanged(info.LogTime, info.EmployeeId, update.MasterToolId, maintTypeName, old.WarningIssues == null ? string.Empty : old.WarningIssues.Value.ToString(), update.WarningIssues == null ? string.Empty : update.WarningIssues.Value.ToString()));
            }
            if (update.OverdueUses != old.OverdueUses)
            {
                events.Add(MasterMaintenanceLogBuilder.OverdueUsesChanged(info.LogTime, info.EmployeeId, update.MasterToolId, maintTypeName, old.OverdueUses == null ? string.Empty : old.OverdueUses.Value.ToString(), update.OverdueUses == null ? string.Empty : update.OverdueUses.Value.ToString()));
            }
            if (update.WarningUses != old.WarningUses)
            {
                events.Add(MasterMaintenanceLogBuilder.WarningUsesChanged(info.LogTime, info.EmployeeId, update.MasterToolId, maintTypeName, old.WarningUses == null ? string.Empty : old.WarningUses.Value.ToString(), update.WarningUses == null ? string.Empty : update.WarningUses.Value.ToString()));
            }
            if (update.OverdueMaintCycles != old.OverdueMaintCycles)
            {
                events.Add(MasterMaintenanceLogBuilder.OverdueMaintenanceCyclesChanged(info.LogTime, info.EmployeeId, update.MasterToolId, maintTypeName, old.OverdueMaintCycles == null ? string.Empty : old.OverdueMaintCycles.Value.ToString(), update.OverdueMaintCycles == null ? string.Empty : update.OverdueMaintCycles.Value.ToString()));
            }
            if (update.WarningMaintCycles != old.WarningMaintCycles)
            {
                events.Add(MasterMaintenanceLogBuilder.WarningMaintenanceCyclesChanged(info.LogTime, info.EmployeeId, update.MasterToolId, maintTypeName, old.WarningMaintCycles == null ? string.Empty : old.WarningMaintCycles.Value.ToString(), update.WarningMaintCycles == null ? string.Empty : update.WarningMaintCycles.Value.ToString()));
            }
            // The list is empty when the two records agree on all nine counters and old was not
            // null.
            return events;
        }
    }
}
