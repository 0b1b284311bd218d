/*
 * Compares an edited tool maintenance record with its previous state and returns one event-log
 * entry for each of five fields that differ: cycles, due date, date of last maintenance, issues
 * and uses. Before comparing, it loads the master maintenance record named by the update and that
 * record's maintenance type, so every event carries the type's id and custom text. Each event also
 * takes the log time and employee from info and the tool's home location and home parent ids from
 * the caller. Nothing is saved here; the caller receives the list.
 */
using System.Collections.Generic;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace Database.ChangeLogging
{
    /// <summary>
    /// Change Logging for Tool Maintenance Edits
    /// </summary>
    public static class ToolMaintenanceChangeLogger
    {
        /// <summary>
        /// Logging Changes
        /// </summary>
        /// <param name="update"></param>
        /// <param name="old"></param>
        /// <param name="toolHomeLocationId"></param>
        /// <param name="toolHomeParentId"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public static List<WcfEventLog> LogChanges(
            this WcfToolMaintenance update,
            WcfToolMaintenance old,
            int toolHomeLocationId,
            int toolHomeParentId,
            LogInfo info
            )
        {
            var events = new List<WcfEventLog>();
            // The maintenance type getter and the master maintenance lookup both use the
            // connection carried by info, so these reads share the caller's database context.
            var getter = new Getters.WcfMaintenanceTypeGetter(info.DbConnection, null);
            // The master record is looked up from the update's MasterMaintenanceId, not the old
            // one's. These two reads run even when no field changed.
            var updateMm = new Update.MasterMaintenanceDb(info.DbConnection, true).GetById(update.MasterMaintenanceId);

            // The type is resolved once and reused, so every event in the returned list names the
            // same maintenance type id and text.
            var type = getter.GetByPrimaryKey(updateMm.MaintenanceTypeId);

            // Counts are sent to the builder as strings: for example, old cycles 10 and new cycles
            // 12 log "10" and "12".
            if (update.Cycles != old.Cycles)
            {
                events.Add(ToolMaintenancesLogBuilder
                    .ToolCyclesChanged
                    (
                        info.LogTime,
                        info.EmployeeId,
                        update.ToolId,
                        toolHomeLocationId,
                        toolHomeParentId,
                        type.Id, type.CustomText.ToString(),
                        old.Cycles.ToString(),
                        update.Cycles.ToString())
                    );
            }
            // Unlike the counters, both dates go to the builder as they are, without string
            // conversion.
            if (update.DueDate != old.DueDate)
            {
                events.Add(ToolMaintenancesLogBuilder
                    .ToolDateDueChanged
                    (
                        info.LogTime,
                        info.EmployeeId,
                        update.ToolId,
                        toolHomeLocationId,
                        toolHomeParentId,
                        type.Id,
                        type.CustomText.ToString(),
                        old.DueDate,
                        update.DueDate)
                    );
            }
            // Compared and logged the same way as the due date.
            if (update.DateLastMaintenance != old.DateLastMaintenance)
            {
                events.Add(ToolMaintenancesLogBuilder
                    .ToolDateLastMaintenanceChanged
                    (
                        info.LogTime,
                        info.EmployeeId,
                        update.ToolId,
                        toolHomeLocationId,
                        toolHomeParentId,
                        type.Id,
                        type.CustomText.ToString(),
                        old.DateLastMaintenance,
                        update.DateLastMaintenance)
                    );
            }
            // The issue count is logged through ToolTimesIssuedsChanged, with both values turned
            // into strings.
            if (update.Issues != old.Issues)
            {
                events.Add(ToolMaintenancesLogBuilder
                    .ToolTimesIssuedsChanged
                    (
                        info.LogTime,
                        info.EmployeeId,
                        update.ToolId,
                        toolHomeLocationId,
                        toolHomeParentId,
                        type.Id, type.CustomText.ToString(),
                        old.Issues.ToString(),
                        update.Issues.ToString())
                    );
            }
            // The use count follows the same string-based pattern as cycles and issues.
            if (update.Uses != old.Uses)
            {
                events.Add
                (
                   ToolMaintenancesLogBuilder
                    .ToolUsesChanged
                    (
                        info.LogTime,
                        info.EmployeeId,
                        update.ToolId,
                        toolHomeLocationId,
                        toolHomeParentId,
                        type.Id,
                        type.CustomText.ToString(),
                        old.Uses.ToString(),
                        update.Uses.ToString()
                    )
                );
            }
            // When no field differs, the list comes back empty, but the two lookups above have
            // still run.
            return events;

        }
    }
}
