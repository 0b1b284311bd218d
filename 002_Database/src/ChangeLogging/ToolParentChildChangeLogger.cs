/*
 * Diffs the parent-child kit links given as the update against the kit tools of the old tool
 * state. An old link with no match in the update yields a removed event, and an update link with
 * no match among the old ones yields an added event. Links matched on both sides are not logged.
 * All removals come before all additions in the result.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace Database.ChangeLogging
{
    public static class ToolParentChildChangeLogger
    {
        /// <summary>
        /// Logs the changes for a multi tool
        /// </summary>
        /// <param name="update"></param>
        /// <param name="old"></param>
        /// <param name="info"></param>
        /// <returns>events to create(if any)</returns>
        public static List<WcfEventLog> LogChanges(
            this WcfToolsParentChild[] update,
            WcfToolUpdate old,
            int toolHomeLocationId, 
            int toolHomeParentId,
            LogInfo info 
            )
        {
            // A null old state or null KitTools is treated as an empty set, so every link in the
            // update is logged as added.
            var oldKitTools = old?.KitTools ?? new WcfToolsParentChild[0];
            var events = new List<WcfEventLog>();
            // Matching goes through IsMatch rather than reference equality, and each side is
            // scanned against the whole other side.
            var removals = oldKitTools.Where(okt => !update.Any(u => u.IsMatch(okt))).ToList();
            var adds = update.Where(u => !oldKitTools.Any(okt => okt.IsMatch(u))).ToList();

            // Every event in the batch gets the same timestamp from info.
            var adjustedTime = info.LogTime;
            foreach (var r in removals)
            {
                // ChildId.Value throws InvalidOperationException when ChildId is null, so every
                // logged link needs a child id.
                events.Add(ToolParentChildLogBuilder
                    .Removed(
                    adjustedTime,
                    info.EmployeeId,
                    r.ParentId,
                    r.ChildId.Value,
                    r.LocationGenericsId,
                    toolHomeLocationId,
                    toolHomeParentId));
            }
            foreach (var a in adds)
            {
                events.Add(ToolParentChildLogBuilder
                    .Added(
                    adjustedTime,
                    info.EmployeeId,
                    a.ParentId,
                    a.ChildId.Value,
                    a.LocationGenericsId,
                    toolHomeLocationId,
                    toolHomeParentId));
            }
            return events;
        }
    }
}
