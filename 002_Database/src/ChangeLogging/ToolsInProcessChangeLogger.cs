/*
 * Turns a batch of tools-in-process records into event-log entries for one state action, such as
 * dropped off, picked up, delivering, received, confirmed or completed. Each public method differs
 * only in which ToolsInProcessLogBuilder action it passes to the shared private LogChanges. That
 * method first loads everything the events need into dictionaries: personal tools, the home
 * locations of originators and personal tool owners, tools, parent logging locations, and tag text
 * by tracking id. It then walks the records in order and builds one event per record from those
 * lookups.
 */
using System.Collections.Generic;
using System.Linq;
using Database.Getters;
using Database.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace Database.ChangeLogging
{
    /// <summary>
    /// Change Logging for Tool In Process Operations
    /// </summary>
    public static class ToolsInProcessChangeLogger
    {
        #region Private

        /// <summary>
        /// Generic Log Changes from Tools In Process
        /// </summary>
        /// <param name="tips"></param>
        /// <param name="action"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        private static List<WcfEventLog> LogChanges(
            this List<WcfToolInProcess> tips,
            LogActions action,
            LogInfo info)
        {
            // Only records with a PersonalToolID are loaded. ToDictionary throws ArgumentException
            // on a repeated key, so each personal tool id may appear only once in the batch.
            var ptGetter = new WcfPersonalToolGetter(info.DbConnection);
            var personalTools = tips.Where(tip => tip.PersonalToolID.HasValue)
                .Select(tip => tip.PersonalToolID.Value)
                .ToDictionary(id => id, id => ptGetter.GetByPrimaryKey(id));

            var empGetter = new WcfEmployeeGetter(info.DbConnection);
            // This step depends on personalTools being built first. Concat plus Distinct fetches
            // each employee once, even when the same person is both an originator and an owner.
            var peopleHomes =
                tips.Select(tip => tip.OriginatorID)
                .Concat(personalTools.Select(pt => pt.Value.OwnerId))
                .Distinct()
                .ToDictionary(id => id, id => empGetter.GetByPrimaryKey(id).HomeLocationId);

            var getter = new WcfToolGetter(info.DbConnection);
            // Like the personal tools, tool ids must be unique within the batch for ToDictionary.
            var tools = tips.Where(tip => tip.ToolID.HasValue)
                .Select(tip => tip.ToolID.Value)
                .ToDictionary(id => id, id => getter.GetByPrimaryKey(id));

            var treeGetter = new LocationTreeDb(info.DbConnection);
            // Every tool's home location is added to the keys here, so the later lookup of a
            // loaded tool's home parent always finds an entry.
            var parentLocations = 
                tips.Select(tip => tip.LocationId)
                .Concat(tools.Select(tl => tl.Value.HomeLocationID))
                .Distinct()
                .ToDictionary(id => id, id => treeGetter.GetParentLocationLoggingForLocationId(id));

            var tagGetter = new TagDb(info.DbConnection);
            // Distinct lets several records share a tracking id. When no tag row exists, ?.Tag
            // stores null for that id.
            var tags = tips.Where(tip => tip.TrackingID.HasValue)
                .Select(tip => tip.TrackingID.Value)
                .Distinct()
                .ToDictionary(id => id, id => tagGetter.GetByTrackingId(id)?.Tag);

            var events = new List<WcfEventLog>();

            // Events are built in record order, exactly one per record.
            foreach (var tip in tips)
            {
                // -1 replaces a missing id so TryGetValue needs no separate HasValue check. When
                // the lookup misses, the out variable stays null.
                personalTools.TryGetValue(tip.PersonalToolID ?? -1, out var ptRestored);
                tools.TryGetValue(tip.ToolID ?? -1, out var tRestored);
                // The parent location is set only when the record refers to a loaded tool.
                // Otherwise it stays null, and the owner fallback below is used.
                int? tipParent = null;
                if (tRestored != null)
                {
                    parentLocations.TryGetValue(tRestored.HomeLocationID, out var pl);
                    tipParent = pl;
                }


                // A missing or unmatched tracking id leaves tag null, and the event is built
                // without a tag.
                tags.TryGetValue(tip.TrackingID ?? -1, out var tag);

                // For a personal tool (no tool loaded), both the home location and its parent fall
                // back to the owner's home location. A record with neither a loaded tool nor a
                // personal tool would dereference a null ptRestored, so each record needs one of
                // them.
                events.Add
                (
                    ToolsInProcessLogBuilder.LogBuilder(
                        action,
                        info.LogTime,
                        tip.OriginatorID,
                        peopleHomes[tip.OriginatorID],
                        tip.ToolID,
                        tip.PersonalToolID,
                        tRestored?.DeviceLocationID,
                        tRestored?.HomeLocationID ?? peopleHomes[ptRestored.OwnerId],
                        tipParent ?? peopleHomes[ptRestored.OwnerId],
                        tip.RespEmpId,
                        tip.LocationId,
                        parentLocations[tip.LocationId],
                        tag)
                );
            }
            // An empty batch gives an empty list, although the getters are still constructed.
            return events;
        }

        #endregion

        #region Public

        /// <summary>
        /// Logs Tools marked States as Dropped Off
        /// </summary>
        /// <param name="tips"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public static List<WcfEventLog> LogChanges_DroppedOff(
            this List<WcfToolInProcess> tips, 
            LogInfo info)
        {
            // Each of the eight public wrappers forwards the batch unchanged and selects its state
            // only through the builder action it passes.
            return LogChanges(
                tips, 
                ToolsInProcessLogBuilder.DroppedOff, 
                info);
        }

        /// <summary>
        /// Logs Tools marked States as Picked Up
        /// </summary>
        /// <param name="tips"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public static List<WcfEventLog> LogChanges_PickedUp(
            this List<WcfToolInProcess> tips, 
            LogInfo info)
        {
            return LogChanges(
                tips, 
                ToolsInProcessLogBuilder.PickedUp, 
                info);
        }

        /// <summary>
        /// Logs Tools marked States as Delevering
        /// </summary>
        /// <param name="tips"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public static List<WcfEventLog> LogChanges_Delivering(
            this List<WcfToolInProcess> tips, 
            LogInfo info)
        {
            return LogChanges(
                tips, 
                ToolsInProcessLogBuilder.Delivering, 
                info);
        }

        /// <summary>
        /// Logs Tools marked States as Waiting to be Received
        /// </summary>
        /// <param name="tips"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public static List<WcfEventLog> LogChanges_WaitingToBeReceived(
            this List<WcfToolInProcess> tips, 
            LogInfo info)
        {
            return LogChanges(
                tips, 
                ToolsInProcessLogBuilder.WaitingToBeReceived, 
                info);
        }

        /// <summary>
        /// Logs Tools marked States as Received
        /// </summary>
        /// <param name="tips"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public static List<WcfEventLog> LogChanges_Received(
            this List<WcfToolInProcess> tips, 
            LogInfo info)
        {
            return LogChanges(
                tips, 
                ToolsInProcessLogBuilder.Received, 
                info);
        }

        /// <summary>
        /// Logs Tools marked States as Confirmed
        /// </summary>
        /// <param name="tips"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public static List<WcfEventLog> LogChanges_Confirmed(
            this List<WcfToolInProcess> tips, 
            LogInfo info)
        {
            return LogChanges(
                tips, 
                ToolsInProcessLogBuilder.Confirmed, 
                info);
        }

        /// <summary>
        /// Logs Tools marked States as Not Confirmed
        /// </summary>
        /// <param name="tips"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public static List<WcfEventLog> LogChanges_NotConfirmed(
            this List<WcfToolInProcess> tips, 
            LogInfo info)
        {
            return LogChanges(
                tips, 
                ToolsInProcessLogBuilder.NotConfirmed, 
                info);
        }

        /// <summary>
        /// Logs Tools marked States as Completed
        /// </summary>
        /// <param name="tips"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        public static List<WcfEventLog> LogChanges_Completed(
            this List<WcfToolInProcess> tips, 
            LogInfo info)
        {
            // Same pattern as the other wrappers, here with the Completed action.
            return LogChanges(
                tips, 
                ToolsInProcessLogBuilder.Completed, 
                info);
        }

        #endregion
    }
}
