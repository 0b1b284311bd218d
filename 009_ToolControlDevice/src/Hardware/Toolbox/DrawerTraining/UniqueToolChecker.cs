/*
 * Groups a drawer's pockets into connected sets, where pockets are linked by a shared foam file
 * part number or master tool ID. For each set it collects the matching non-kit tools at the device
 * location and keeps the sets that still need the user to pick unique tools.
 * GetDrawerTrainingUniqueToolPocketIdGroupData runs this grouping first and then filters its
 * output. ToolChangeMatchWithUniques separately pairs new foam items with old ones by S number to
 * carry existing tool IDs forward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Wcf;
using ToolControlSystem.Interfaces;
using System.Data.Common;
using static ToolControlDevice.Hardware.Toolbox.DrawerTraining.PickUniqueToolPocketTrainingVM;
using ToolControlGUI.OpticalToolBox.FoamFiles;
using static ToolControlDevice.Hardware.Toolbox.DrawerTraining.FoamComparer;

namespace ToolControlDevice.Hardware.Toolbox.DrawerTraining
{
    public class UniqueToolChecker
    {

        /// <summary>
        /// Example: A(F1, tool 10), B(F2, 10), C(F2, 20), D(F3, 30) gives [[A,B,C],[D]]. A pulls in
        /// B by tool 10, B's foam F2 pulls in C, and D shares nothing with them.
        /// </summary>
        public static List<List<WcfPocket>> GetPocketTrainingDataGroups(List<WcfPocket> currentPocketsForDrawer)
        {
            // A copy is used as the pool of unassigned pockets, so removals don't touch the
            // caller's list.
            List<WcfPocket> workingCurrentPocketsForDrawer = currentPocketsForDrawer.ToList();
            List<List<WcfPocket>> masterList = new List<List<WcfPocket>>();
            var currentPocket = workingCurrentPocketsForDrawer.FirstOrDefault();
            // Each pass seeds a new set from the first pocket still in the pool. The loop ends
            // once every pocket has been placed in exactly one set.
            while (currentPocket != null)
            {
                List<WcfPocket> currentSet = new List<WcfPocket>();
                currentSet.Add(currentPocket);
                workingCurrentPocketsForDrawer.Remove(currentPocket);
                addFoamFilePartNumber(currentPocket.FoamFilePartNumber);

                masterList.Add(currentSet);

                currentPocket = workingCurrentPocketsForDrawer.FirstOrDefault();

                // Alternately adds pockets with the same foam part number and pockets whose master
                // tool matches any pocket in the set. Recursion only follows newly found pockets,
                // and the pool shrinks on each match, so it terminates.
                void addFoamFilePartNumber(string foamFilePartNumber)
                {
                    List<WcfPocket> matchingFoamFilePocketsList = getAndRemoveMatchingFoamFilePocketsFromMaster(foamFilePartNumber);
                    currentSet.AddRange(matchingFoamFilePocketsList);

                    List<WcfPocket> matchingPocketsList = getAndRemoveMatchingMasterToolIdPockets(currentSet);

                    if (matchingPocketsList.Count > 0) 
                    {
                        currentSet.AddRange(matchingPocketsList);
                        // Each distinct foam part number brought in by tool matches is expanded in
                        // turn. Part numbers already drained from the pool simply return nothing.
                        foreach(var fn in matchingPocketsList.Select(m=>m.FoamFilePartNumber).Distinct().ToList())
                        {
                            addFoamFilePartNumber(fn);
                        }
                    }
                }

                List<WcfPocket> getAndRemoveMatchingFoamFilePocketsFromMaster(string foamFilePartNumber)
                {
                    // Part numbers are compared case-insensitively under the current culture.
                    var result = workingCurrentPocketsForDrawer.Where(cp => foamFilePartNumber.Equals(cp.FoamFilePartNumber, StringComparison.CurrentCultureIgnoreCase) ).ToList();
                    result.ForEach(m => workingCurrentPocketsForDrawer.Remove(m));
                    return result;
                }

                List<WcfPocket> getAndRemoveMatchingMasterToolIdPockets(List<WcfPocket> pocketListToMatch)
                {
                    // The IDs are taken from the whole set so far, not just the latest additions.
                    var masterToolIds = pocketListToMatch.Select(p=>p.MasterToolID).Distinct().ToList();
                    var result = workingCurrentPocketsForDrawer.Where(p=>masterToolIds.Contains(p.MasterToolID)).ToList();
                    result.ForEach(m => workingCurrentPocketsForDrawer.Remove(m));
                    return result;
                }
            } // while (currentPocket...

            return masterList;
        }


        /// <summary>
        /// Each check flag defaults to true.
        /// </summary>
        public class UniqueToolCheckerOptions
        {
            public bool CustomerId { get; }
            public bool SerialNumber { get; }
            public bool UserDefined01 { get; }
            public bool UserDefined02 { get; }

            public UniqueToolCheckerOptions(bool checkCustomerId = true, bool checkSerialNumber = true, bool checkUserDefined01 = true, bool checkUserDefined02 = true)
            {
                CustomerId = checkCustomerId;
                SerialNumber = checkSerialNumber;
                UserDefined01 = checkUserDefined01;
                UserDefined02 = checkUserDefined02;
            }
        }


        /// <summary>
        /// Match the new foam items of each group with the old ones by S number, then pair any
        /// remaining new items with leftover old items, and collect the old items that were removed.
        /// </summary>
        /// <param name="oldToolDisplays"></param>
        /// <param name="foamChangesGrouped"></param>
        /// <returns></returns>
        public static (List<(FoamFileItem item, int ToolId)> mMatchedItems, List<FoamFileItem> mUnmatchedItems) ToolChangeMatchWithUniques(
            List<ToolDisplay> oldToolDisplays, FoamCompareResultsGrouped foamChangesGrouped)
        {
            // Each pair holds a new foam item and the existing tool ID it takes over, or -1 when
            // there is none.
            List<(FoamFileItem item, int ToolId)> changeSetToUniquesAdded = new List<(FoamFileItem item, int ToolId)>();
            List<FoamFileItem> removedItems = new List<FoamFileItem>();

            foreach (var group in foamChangesGrouped.GroupedToolItems)
            {
                // Groups with no old items only add new items, and groups with no new items only
                // contribute removals.
                if (group.OldFoamItems.Count > 0)
                {
                    if (group.NewFoamItems.Count == 0)
                    {
                        // Then just transfer over the old foam mapping value to removed items
                        // since the value needs to be saved after all.
                        removedItems.AddRange(group.OldFoamItems);
                    }
                    else
                    {
                        // Lets try to match up these Unique tool instances.
                        foreach (var matchedSNumberedFoamFile in group.OldFoamItems.ToList())
                        {
                            // Example: old S1,S2 and new S2,S3. S2 matches here and gets the tool
                            // ID of the display whose pocket has foam S number S2.
                            var matchingFoamFile = group.NewFoamItems.FirstOrDefault(nfi => nfi.SNumber == matchedSNumberedFoamFile.SNumber);
                            if (matchingFoamFile != null)
                            {
                                group.NewFoamItems.Remove(matchingFoamFile);
                                group.OldFoamItems.Remove(matchedSNumberedFoamFile);
                                var existingFoamMap = oldToolDisplays.FirstOrDefault(t => t.PocketInfo?.FoamFileSNumber == matchedSNumberedFoamFile.SNumber);
                                changeSetToUniquesAdded.Add((matchingFoamFile, existingFoamMap?.Id ?? -1));
                            }
                        }
                        // Otherwise add all remaining new foam map files.
                        foreach(var foamFileItem in group.NewFoamItems)
                        {
                            // Leftover new items take over the leftover old items in order. In the
                            // example, S3 inherits S1's tool ID and S1 is listed as removed.
                            var existingMatch = group.OldFoamItems.FirstOrDefault();
                            if (existingMatch != null)
                            {
                                group.OldFoamItems.Remove(existingMatch);
                                removedItems.Add(existingMatch);

                                var existingFoamMap = oldToolDisplays.FirstOrDefault(t => t.PocketInfo?.FoamFileSNumber == existingMatch.SNumber);
                                changeSetToUniquesAdded.Add((foamFileItem, existingFoamMap?.Id ?? -1));
                            } 
                            else
                            {
                                changeSetToUniquesAdded.Add((foamFileItem, -1));
                            }
                        }
                        // Then just transfer over the old foam mapping value to removed items
                        // since the value needs to be saved after all.
                        removedItems.AddRange(group.OldFoamItems);
                    }
                }
                else
                {
                    // Then we do not need to do anything because there
                    // were no existing items. We are simply adding the new ones.
                    foreach (var foamFileItem in group.NewFoamItems)
                    {
                        changeSetToUniquesAdded.Add((foamFileItem, -1));
                    }
                }
            }

            // When the grouped result has no RemovedItems list, the second value returned is null,
            // even if groups added removals above.
            if (foamChangesGrouped.RemovedItems != null)
            {
                removedItems.AddRange(foamChangesGrouped.RemovedItems);
            } else
            {
                removedItems = null;
            }

            return (changeSetToUniquesAdded, removedItems);
        }

        public static List<DrawerTrainingUniqueToolPocketIdGroupData> GetDrawerTrainingUniqueToolPocketIdGroupData(DbConnection dbConnection, int drawerNumber, int deviceLocationId,
            IUserDefinedFieldCacheProvider udfCache, UniqueToolCheckerOptions options)
        {
            List<DrawerTrainingUniqueToolPocketIdGroupData> result = new List<DrawerTrainingUniqueToolPocketIdGroupData>();
            // Only pockets of this drawer and device location are grouped.
            var pockets = new Database.Getters.WcfPocketGetter(dbConnection).FilterByDrawerAndDeviceLocation(drawerNumber, deviceLocationId);
            var toolDisplaysInDrawerNonKit = new ToolDisplayGetter(dbConnection, udfCache);

            var pocketSets = GetPocketTrainingDataGroups(pockets);
            foreach (var pg in pocketSets)
            {
                var masterToolIds = pg.Select(p => p.MasterToolID).Distinct().ToList();
                List<ToolDisplay> matchingTools = new List<ToolDisplay>();
                foreach (var toolId in masterToolIds)
                {
                    // Refilter to specific DeviceLocation here
                    matchingTools.AddRange(toolDisplaysInDrawerNonKit.FilterByMasterToolIdAndLocationId(toolId, deviceLocationId)
                        .Where(td => (td.PocketInfo == null || td.PocketInfo.Drawer == drawerNumber) && td.KitParent == null));
                }

                // Lets check to see if we have any default cases:
                // If we have the same number of tools as pockets then this has probably now been handled individually
                if (matchingTools.Count == pg.Count)
                {
                    // Match one to one just in case. If n:n, then we have already handled the scenario.
                    if (matchingTools.Count == 1)
                    {
                        continue;
                    }

                    // If the tools have unique color tags and it is a 1:1 tool set, we can skip as well
                    if (matchingTools.All(tc => tc.ToolInfo.ColorTag.HasValue) && masterToolIds.Count == 1)
                    {
                        continue;
                    }
                }

                // A set spanning several master tools always needs resolution. Otherwise
                // ToolDisplay.SetNeedsUniqueResolution decides.
                if (masterToolIds.Count > 1 || ToolDisplay.SetNeedsUniqueResolution(matchingTools))
                {
                    // Pockets are ordered by ID, and tools by pocket ID, with unpocketed tools
                    // last via Int32.MaxValue.
                    result.Add(new DrawerTrainingUniqueToolPocketIdGroupData()
                    {
                        Pockets = pg.OrderBy(p => p.ID).ToList(),
                        ToolCandidates = matchingTools.OrderBy(tc => tc.PocketInfo?.ID ?? Int32.MaxValue).ToList()
                    });
                }
            }
            return result;

        }
    }
}
