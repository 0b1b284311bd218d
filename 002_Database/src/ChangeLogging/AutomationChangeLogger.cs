/*
 * Turns an automation save into event-log entries: Added for a new one, Deleted for a removal, or
 * name, conditional and action change entries for an edit.
 */
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;
using System.Collections.Generic;

namespace Database.ChangeLogging
{
    public static class AutomationChangeLogger
    {
        public static List<WcfEventLog> LogChanges(this WcfAutomation update, WcfAutomation old, LogInfo info)
        {
            var logs = new List<WcfEventLog>();
            if (old == null && !update.Delete)
            {
                logs.Add(AutomationLogBuilder.Added(info.LogTime, info.EmployeeId, update.Id, update.Name));
            }
            // A delete request for an automation with no stored record logs nothing, and a delete
            // never reports field changes.
            if (update.Delete)
            {
                if (old != null)
                    logs.Add(AutomationLogBuilder.Deleted(info.LogTime, info.EmployeeId, update.Id, update.Name));
            }
            else if (old != null)
            {
                if (old.Name != update.Name)
                    logs.Add(AutomationLogBuilder.NameChanged(info.LogTime, info.EmployeeId, update.Id, old.Name, update.Name));
                // Conditions and actions are compared as serialized strings, so the entry only
                // says they changed, without the old or new contents.
                if (old.ConditionalSerialized != update.ConditionalSerialized)
                    logs.Add(AutomationLogBuilder.ConditionalChanged(info.LogTime, info.EmployeeId, update.Id, update.Name));
                if (old.ActionSerialized != update.ActionSerialized)
                    logs.Add(AutomationLogBuilder.ActionChanged(info.LogTime, info.EmployeeId, update.Id, update.Name));
            }
            return logs;
        }
    }
}
