/*
 * Compares an updated tool quantity monitor with its old state and returns one event for each of
 * minimum, maximum, reorder point and reorder quantity that differs. Each event is tagged with the
 * monitor's master tool id and location id and with the parent id the caller passes. The old state
 * may be null.
 */
using System.Collections.Generic;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace Database.ChangeLogging
{
    /// <summary>
    /// Change logging for a tool Quantity Monitor changing
    /// </summary>
    public static class ToolQuantityMonitorLogger
    {
        /// <summary>
        /// Logs the changes and creates event for them
        /// </summary>
        /// <param name="update"></param>
        /// <param name="old"></param>
        /// <param name="parentSourceId">parent of source to location</param>
        /// <param name="info"></param>
        /// <returns></returns>
        public static List<WcfEventLog> LogChanges(
            this WcfToolQuantityMonitor update,
            WcfToolQuantityMonitor old,
            int parentSourceId,
            LogInfo info)
            {
                // Events are added in a fixed field order: minimum, maximum, reorder point,
                // reorder quantity.
                var events = new List<WcfEventLog>();

                // With a null old state, old?.Minimum is null, so any non-null new value counts as
                // a change. For example, a new minimum of 5 logs a change from null to 5.
                if (update.Minimum != old?.Minimum)
                {
                    events.Add(ToolQuantityMonitorLogBuilder.MinimumChanged(
                        info.LogTime,
                        info.EmployeeId,
                        update.MasterToolID,
                        update.LocationID,
                        parentSourceId,
                        old?.Minimum,
                        update.Minimum));
                }
                // The maximum uses the same null-aware comparison, with the old value passed as
                // null when there is no old state.
                if (update.Maximum != old?.Maximum)
                {
                    events.Add(ToolQuantityMonitorLogBuilder.MaximumChanged(
                        info.LogTime,
                        info.EmployeeId,
                        update.MasterToolID,
                        update.LocationID,
                        parentSourceId,
                        old?.Maximum,
                        update.Maximum));
                }
                // The reorder point follows the same rule.
                if (update.ReorderPoint != old?.ReorderPoint)
                {
                    events.Add(ToolQuantityMonitorLogBuilder.ReorderPointChanged(
                        info.LogTime,
                        info.EmployeeId,
                        update.MasterToolID,
                        update.LocationID,
                        parentSourceId,
                        old?.ReorderPoint,
                        update.ReorderPoint));
                }
                // The reorder quantity follows the same rule.
                if (update.ReorderQuantity != old?.ReorderQuantity)
                {
                    events.Add(ToolQuantityMonitorLogBuilder.ReorderQuantityChanged(
                        info.LogTime,
                        info.EmployeeId,
                        update.MasterToolID,
                        update.LocationID,
                        parentSourceId,
                        old?.ReorderQuantity,
                        update.ReorderQuantity));
                }

                // The list is empty when every compared value is equal, including the case where
                // old is null and all four new values are null.
                return events;
        }
    }
}
