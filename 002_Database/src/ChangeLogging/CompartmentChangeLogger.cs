/*
 * Compares a compartment update with its stored state and logs a deletion, an addition, or, for an
 * existing compartment, its tool and type changes, passing the optional event time to every entry.
 */
using ToolControlSystem;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;
using System;
using System.Collections.Generic;

namespace Database.ChangeLogging
{
    internal static class CompartmentChangeLogger
    {
        public static List<WcfEventLog> LogChanges(this WcfCompartmentUpdate update, WcfCompartment old, EventLogInfo info, DateTime? eventTime = null)
        {
            var logs = new List<WcfEventLog>();
            // A deletion prefers the stored type and tool, falling back to the update's when no
            // stored record exists.
            if (update.IsDeleting)
                logs.Add(CompartmentLogBuilder.Deleted(info, update.CompartmentNumber, old?.Type ?? update.Type, old?.ToolID ?? update.ToolID, eventTime));
            else if (old == null)
                logs.Add(CompartmentLogBuilder.Added(info, update.CompartmentNumber, update.Type, update.ToolID, eventTime));
            else
            {
                // Removal is logged before the type change and the new tool after it; for example,
                // swapping tool 5 for 7 logs ToolRemoved 5 with the old type, then ToolAdded 7
                // with the new type.
                if (old.ToolID != update.ToolID && old.ToolID.HasValue)
                    logs.Add(CompartmentLogBuilder.ToolRemoved(info, update.CompartmentNumber, old.Type, old.ToolID.Value, eventTime));
                if (old.Type != update.Type)
                    logs.Add(CompartmentLogBuilder.TypeChanged(info, update.CompartmentNumber, update.Type, old.Type, eventTime));
                if (old.ToolID != update.ToolID && update.ToolID.HasValue)
                    logs.Add(CompartmentLogBuilder.ToolAdded(info, update.CompartmentNumber, update.Type, update.ToolID.Value, eventTime));
            }
            return logs;
        }
    }
}
