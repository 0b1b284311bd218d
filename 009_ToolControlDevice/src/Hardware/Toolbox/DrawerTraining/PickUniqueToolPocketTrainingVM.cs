/*
 * Walks the user through groups of drawer pockets one pocket at a time, records which candidate
 * tool they pick for each pocket, and saves the result at the end. Each choice is held in the
 * tool's NewPocketId until the last pocket of the last group is answered. SelectItemCommandExecute
 * then calls Finish, which compares the new pocket IDs against the tools' current pockets. It
 * updates the pockets' master tools, can deactivate tools that ended up without a pocket, writes
 * everything in one transaction, and raises events once that transaction has ended.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using System.Transactions;
using System.Windows.Media;
using Common;
using Database;
using Database.ChangeLogging;
using Database.Getters;
using GuiShared.GuiUpdaters;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox.DrawerTraining
{
    public class PickUniqueToolPocketTrainingVM : AbstractPickToolForPocket<ToolReplacementForPocketVM.ReplacementCandidate>
    {
        /// <summary>
        /// Cursor into mSelectionData: which group, and which pocket within that group, is being
        /// asked about now.
        /// </summary>
        private int mGroupIndex;
        private int mPocketIndex;
        /// <summary>
        /// The caller's list object, which Finish shrinks as it handles tools, so the caller sees
        /// the removals too.
        /// </summary>
        private readonly List<int> mOrphanToolIds;
        private readonly bool mDeleteRemainingOrphans;
        private readonly List<DrawerTrainingUniqueToolPocketIdGroupData> mSelectionData;

        /// <summary>
        /// Needs at least one group, and the first group needs at least one pocket: that group's
        /// candidates fill the list and its first pocket is shown first.
        /// </summary>
        public PickUniqueToolPocketTrainingVM(List<DrawerTrainingUniqueToolPocketIdGroupData> selectionData,
            IDeviceInfo deviceInfo, ImageSource drawerImage, List<int> orphanToolIds, bool deleteRemainingOrphans,
            Action<bool> callback) :
            base(selectionData[0].ToolCandidates.Select(tc => new ToolReplacementForPocketVM.ReplacementCandidate(tc)).ToList(),
                drawerImage, deviceInfo, GUIStrings.SelectToolForDisplayedPocket, GUIStrings.Cancel, initialPocketId : selectionData[0].Pockets[0].ID, callback : callback)
        {
            mSelectionData = selectionData;
            mOrphanToolIds = orphanToolIds;
            mDeleteRemainingOrphans = deleteRemainingOrphans;

            foreach (var group in selectionData)
            {
                foreach (var tc in group.ToolCandidates)
                {
                    // Seeding NewPocketId with the current pocket makes tools that keep their
                    // place compare equal in Finish, so they produce no update.
                    if (tc.PocketInfo?.ID != null)
                    {
                        tc.NewPocketId = tc.PocketInfo.ID;
                    }
                }
            }
        }

        /// <summary>
        /// Cancel is never offered, so the walk can only end by answering every pocket.
        /// </summary>
        public override bool CancelCommandCanExecute => false;

        protected override void Finish(bool successfulFinish)
        {
            // Only tools whose chosen pocket differs from their current one are saved; a tool with
            // no current pocket and no choice compares null to null and is skipped.
            var updates = mSelectionData.SelectMany(sd => sd.ToolCandidates).Where(tc => tc.NewPocketId != tc.PocketInfo?.ID).ToList();
            Log.Write($"Pocket updates count {updates.Count}");
            var pockets = mSelectionData.SelectMany(sd => sd.Pockets).ToList();
            var updateTime = DateTime.UtcNow;

            var pocketUpdates = new List<WcfPocket>();
            var toolUpdates = new List<WcfToolChangeUpdate>();
            ToolChangeLocalUpdater toolChangeLocalUpdater;
            List<int> pocketIds;

            foreach (var update in updates)
            {
                // A real choice here is a pocket ID other than null and -1. First throws if the ID
                // is not among the groups' pockets.
                if (update.NewPocketId is { } newPocketId && newPocketId != -1)
                {
                    var pocket = pockets.First(p => p.ID == update.NewPocketId!.Value);

                    if (pocket.MasterToolID != update.MasterTool.Id)
                    {
                        pocket.MasterToolID = update.MasterTool.Id;
                        pocketUpdates.Add(pocket);
                    }

                    // With this flag set, a tool that was placed is taken off the orphan list so
                    // the later pass does not deactivate it.
                    if (mDeleteRemainingOrphans)
                    {
                        mOrphanToolIds.Remove(update.ToolInfo.ID);
                    }
                }
                else
                {
                    // A missing choice is normalised to -1 before WcfUpdate builds the tool
                    // update.
                    update.NewPocketId = -1;

                    if (mDeleteRemainingOrphans)
                    {
                        update.ToolInfo.Deactivated = true;
                        // This tool is already deactivated through its own update, so removing it
                        // from the list stops it being queued a second time.
                        mOrphanToolIds.Remove(update.ToolInfo.ID);
                    }
                }

                toolUpdates.Add(update.WcfUpdate(updateTime, mInfo.CurrentEmployee));
            }

            pocketIds = [];

            // Pocket and tool changes commit together. If anything throws before Complete, the
            // scope rolls all of them back.
            using (var scope = new TransactionScope())
            using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                var logInfo = new LogInfo(conn, mInfo.CurrentEmployee.Id, updateTime);

                foreach (var update in pocketUpdates)
                {
                    var updater = new PocketGuiUpdater(update);
                    updater.Execute(logInfo);
                    pocketIds.Add(updater.Update.ID);
                }

                if (mDeleteRemainingOrphans)
                {
                    // Looks up every orphan still in the list and deactivates it. IDs with no
                    // matching record are skipped.
                    var toolGetter = new WcfToolGetter(conn);
                    foreach (var toolId in mOrphanToolIds)
                    {
                        var toolInfo = toolGetter.GetByPrimaryKey(toolId);

                        if (toolInfo != null)
                        {
                            toolInfo.Deactivated = true;
                            toolUpdates.Add(new WcfToolChangeUpdate(toolId, toolInfo));
                        }
                    }
                }

                toolChangeLocalUpdater = new ToolChangeLocalUpdater(toolUpdates, mInfo.EventInfo, mInfo.UserDefinedFieldCache);
                toolChangeLocalUpdater.Execute(logInfo);
                scope.Complete();
            }

            // Events are raised only after the scope and connection are disposed, so they follow
            // the completed write.
            toolChangeLocalUpdater.FireEventsPostScope(mInfo.EventManager);
            PocketGuiUpdater.FireEventsIndependent(mInfo.EventManager, pocketIds);
            base.Finish(successfulFinish);
        }

        private WcfPocket GetCurrentPocket()
        {
            return mSelectionData[mGroupIndex].Pockets[mPocketIndex];
        }

        private List<ToolDisplay> GetCurrentGroupCandidates()
        {
            return mSelectionData[mGroupIndex].ToolCandidates;
        }

        protected override void SelectItemCommandExecute(ToolReplacementForPocketVM.ReplacementCandidate? candidate)
        {
            var tool = candidate?.ToolData;
            var pocket = GetCurrentPocket();

            // This swaps places inside the group. Say tool A is at pocket 5 and tool B at pocket
            // 7; picking A for pocket 7 gives B pocket 5 and A pocket 7.
            if (tool.NewPocketId != pocket.ID)
            {
                var holder = GetCurrentGroupCandidates().FirstOrDefault(tc => tc.NewPocketId == pocket.ID);
                if (holder != null)
                {
                    holder.NewPocketId = tool.NewPocketId;
                }
                tool.NewPocketId = pocket.ID;
            }

            candidate.IsSelected = true;
            // Keeps the chosen item marked for a quarter second before it leaves the list.
            Thread.Sleep(250);
            // A picked tool is removed so it can't be offered for a later pocket of the same
            // group.
            Items.Remove(candidate);
            candidate.IsSelected = false;
            mPocketIndex++;

            if (mPocketIndex >= mSelectionData[mGroupIndex].Pockets.Count)
            {
                mGroupIndex++;
                mPocketIndex = 0;

                // After the last group, Finish saves the choices. The return skips
                // UpdateRoiForPocket, whose indexes would now be past the end.
                if (mGroupIndex >= mSelectionData.Count)
                {
                    Finish(true);
                    return;
                }

                Items.ClearAndAddRange(mSelectionData[mGroupIndex].ToolCandidates.Select(
                    tc => new ToolReplacementForPocketVM.ReplacementCandidate(tc)).ToList());
            }

            UpdateRoiForPocket(GetCurrentPocket().ID);
        }

        /// <summary>
        /// One group of pockets together with the tools that may be placed in them. Swaps and
        /// candidate lists stay within a group.
        /// </summary>
        public class DrawerTrainingUniqueToolPocketIdGroupData
        {
            public List<WcfPocket> Pockets;
            public List<ToolDisplay> ToolCandidates;
        }
    }
}
