/*
 * Builds one home-location-changed event for each tool id in a responsibility update. Each event
 * moves the tool from its old home, found in oldTools, to newToolHomeId. Parent logging locations
 * come from LocationTreeDb: one lookup for each distinct old home and one for the new home.
 */
using System.Collections.Generic;
using System.Linq;
using Database.Update;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace Database.ChangeLogging
{
    public static class ToolResponsibilityChangeLogger
    {
        /// <summary>
        /// Logs the Changes For a Tool Responsibility Change
        /// </summary>
        /// <param name="update"></param>
        /// <param name="oldTools"></param>
        /// <param name="newToolHomeId"></param>
        /// <returns></returns>
        public static List<WcfEventLog> LogChanges(
            this WcfToolResponsibilityUpdate update,
            List<WcfTool> oldTools,
            int newToolHomeId,
            LogInfo info
            )
        {
            var ltd = new LocationTreeDb(info.DbConnection);
            // Distinct keeps ToDictionary from throwing on a repeated home id when several tools
            // share a home. It also avoids repeating the tree lookup.
            var locationParents = 
                oldTools
                .Select(t => t.HomeLocationID)
                .Distinct()
                .ToDictionary(id => id, id => ltd.GetParentLocationLoggingForLocationId(id));
            var newToolHomeParentId = ltd.GetParentLocationLoggingForLocationId(newToolHomeId);

            // First throws InvalidOperationException if an id in ToolIds has no tool in oldTools,
            // so every listed id must be present. Events follow the order of ToolIds, and a
            // repeated id yields a repeated event.
            var events = update.ToolIds.Select(id => oldTools.First(t => t.ID == id)).Select
            (
                t => ToolLogBuilder
                    .HomeLocationChanged(
                    info.LogTime,
                    info.EmployeeId,
                    t.ID,
                    t.HomeLocationID,
                    locationParents[t.HomeLocationID],
                    newToolHomeId,
                    newToolHomeParentId)
            )
             .ToList();
            return events;
        }
    }
}
