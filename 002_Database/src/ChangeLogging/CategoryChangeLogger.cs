/*
 * Logs a category save as either an Added entry for a new category or a NameChanged entry carrying
 * the old and new names; an unchanged name yields an empty list.
 */
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;
using System.Collections.Generic;

namespace Database.ChangeLogging
{
    public static class CategoryChangeLogger
    {
        public static List<WcfEventLog> LogChanges(this WcfCategory update, WcfCategory old, LogInfo info)
        {
            var logs = new List<WcfEventLog>();
            if (old == null)
            {
                logs.Add(CategoryLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, update.Name));
            }
            else if (old.Name != update.Name)
                logs.Add(CategoryLogBuilder.NameChanged(info.LogTime, info.EmployeeId, update.Id, old.Name, update.Name));
            return logs;
        }
    }
}
