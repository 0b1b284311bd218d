/*
 * Runs tool-change updates either through the local updater or through the remote one, depending
 * on whether the device is at the local location. It also prepares update lists so that
 * deactivated kit children are removed from their parents' kit lists.
 * CheckUpdatesForDeactivatingKitChildren edits the list it is given in place, so it only affects a
 * list that is executed after it has run.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Database;
using Database.Getters;
using ToolControlGUI.Shared;
using GuiShared;
using GuiShared.GuiUpdaters;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Database.ChangeLogging;

namespace ToolControlGUI.Tools
{
    public static class ToolChangeUpdaterFactory
    {
        /// <summary>
        /// A single update is wrapped in a one-item list so that both overloads share GetUpdater;
        /// the updater is built and run at once.
        /// </summary>
        public static LogInfo ExecuteUpdater(IDisplayManagerInfo info, WcfToolChangeUpdate update, int deviceLocationId, int? localLocationId = null)
        {
            return GetUpdater(info, new List<WcfToolChangeUpdate> { update }, deviceLocationId, localLocationId)();
        }

        public static LogInfo ExecuteUpdater(IDisplayManagerInfo info, List<WcfToolChangeUpdate> updates, int deviceLocationId, int? localLocationId = null)
        {
            return GetUpdater(info, updates, deviceLocationId, localLocationId)();
        }

        private static Func<LogInfo> GetUpdater(IDisplayManagerInfo info, List<WcfToolChangeUpdate> updates, int deviceLocationId, int? localLocationId = null)
        {
            // A null localLocationId never equals deviceLocationId, so leaving it out always
            // selects the remote updater.
            if (localLocationId == deviceLocationId) // local device
                return () => new ToolChangeLocalUpdater(updates, info.EventInfo, info.UserDefinedFieldCache).Execute(info.CurrentEmployee.Id, info.EventManager, info.DbConnectionString);
            else // remote device
                return () => new ToolChangeRemoteUpdater(updates, deviceLocationId).Execute(info);
        }

        /// <summary>
        /// ensure parent tool
        /// </summary>
        public static void CheckUpdatesForDeactivatingKitChildren(IDisplayManagerInfo info, List<WcfToolChangeUpdate> updates)
        {
            // One connection, opened here, serves every parent-child lookup and is disposed once
            // the loop ends.
            using (DbConnection conn = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                conn.Open();
                var parentChildGetter = new WcfToolsParentChildGetter(conn);
                //iterate over updates and ensure that the deactivated kit children are added to their parents' kitTool list so they will be deactivated as well
                var addedParentUpdates = new Dictionary<long, WcfToolChangeUpdate>();
                // The loop iterates a snapshot because parent updates are appended to updates
                // inside it. Appended parents are still found by the later FirstOrDefault searches
                // on the live list.
                foreach (var update in updates.ToList())
                {
                    // ReSharper disable once TooWideLocalVariableScope
                    if (update.ToolChange is WcfTool tool)
                        if (tool.Deactivated && tool.ParentToolID != null)
                        {
                            var parentId = tool.ParentToolID.Value;
                            // An existing parent update, whether passed in or added earlier, is
                            // reused, so several children of one parent build up their removals in
                            // a single KitTools array.
                            var parentUpdate = updates.FirstOrDefault(x => x.ToolChange?.ID == parentId);
                            // When no parent update exists, one with no ToolChange is added that
                            // carries only the kit list. A parent that is itself being deactivated
                            // is skipped, and its kit list is left untouched.
                            if (parentUpdate == null && !addedParentUpdates.TryGetValue(parentId, out parentUpdate))
                            {
                                parentUpdate = new WcfToolChangeUpdate(parentId, null);
                                updates.Add(parentUpdate);
                                addedParentUpdates[parentId] = parentUpdate;
                            }
                            else if (parentUpdate.ToolChange != null && parentUpdate.ToolChange.Deactivated) // parent is being deactivated
                                continue;  // kitTools don't matter - i don't know why they would be here, but the parent is being deactivated, so the children will to.
                            // Starts from the parent's current KitTools, or loads them from the
                            // database when none are set, and then drops this child. Example: kit
                            // 5 has children 7 and 8, and 7 is deactivated, so the update for 5
                            // keeps only child 8. If 8 is also deactivated, the already reduced
                            // array is filtered again and ends up empty.
                            parentUpdate.KitTools = (parentUpdate.KitTools?.ToList() ?? parentChildGetter.FilterByParentId(parentId))
                                                    .Where(x => x.ChildId != tool.ID).ToArray();
                        }
                }
            }
        }
    }
}
