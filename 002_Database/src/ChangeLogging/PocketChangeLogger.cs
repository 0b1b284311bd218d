/*
 * Compares a pocket's old and new state and logs only a tolerance change, tagged with the caller's
 * parent location and current tool.
 */
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace Database.ChangeLogging
{
    public static class PocketChangeLogger
    {
        public static List<WcfEventLog> LogChanges(this WcfPocket update, WcfPocket old, int parentLocationId, int? currentToolId, LogInfo info)
        {
            List<WcfEventLog> ret = new List<WcfEventLog>();

            // A new pocket, with no previous state, produces no entry.
            if (old == null)
                return ret;

            // A missing tolerance on either side is written as the event log's empty symbol.
            if (update.Tolerance != old.Tolerance)
                ret.Add(PocketLogBuilder.ToleranceChanged(info.LogTime, info.EmployeeId, update.ID, update.LocationID,
                    parentLocationId, currentToolId, update.Drawer, 
                    old.Tolerance?.ToString() ?? ToolControlSystem.EventLog.EventLog.EMPTY_SYMBOL, update.Tolerance?.ToString() ?? ToolControlSystem.EventLog.EventLog.EMPTY_SYMBOL));

            return ret;
        }
    }
}
