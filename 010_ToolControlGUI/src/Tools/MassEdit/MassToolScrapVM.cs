/*
 * Builds and sends bulk tool deactivations, and when a deactivated tool has child tools that are
 * not in the request, asks the user what to do with them.
 * PerformAdditionalProcessingToListOfUpdates walks the parent-child links from each top-most
 * requested parent and adds chosen children through ConstructMassEditItem, recursing into
 * grandchildren. PreprocessUpdatesToService then orders the updates so each parent comes before
 * its own children. SendUpdateToDevice either defers to the base class or, for device -1, updates
 * the GUI directly with the tool ids.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using Database;
using Database.Getters;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.MassEdit;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.MassEdit
{
    public class MassToolScrapVM : AbstractMassToolChangeUpdateVM<HotLinkEditInfo>
    {
        protected override string UpdateTypeLabel { get; } = GUIStrings.Deactivate;
        protected override ConditionLocations SendUpdateConditionLocation { get; } = ConditionLocations.ScrapScreen;

        public MassToolScrapVM(HotLinkEditInfo editRequest, IDisplayManagerInfo info, int localDeviceId = -1)
            : base(editRequest, info, localDeviceId)
        {
        }

        /// <summary>
        /// Returns false only when the user cancels a prompt, and true otherwise; on true the list
        /// may have grown with child items appended to massEditItems.
        /// </summary>
        protected override bool PerformAdditionalProcessingToListOfUpdates(List<IMassEditItem> massEditItems)
        {
            var scrapItems = massEditItems.Cast<MassEditItem<WcfToolChangeUpdate>>().ToList();
            List<WcfToolsParentChild> prntChlds;
            using (DbConnection cnn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                cnn.Open();
                prntChlds = new WcfToolsParentChildGetter(cnn)?.GetAll().ToList();
            }
            // Only supported items count as requested parents, so prohibited tools never start a
            // child search.
            var editRequestIds = scrapItems.Where(x => x.IsUnsupportedRequest == false).Select(x => x.Update.Id).ToList();

            //Find all tools being scrapped that have a child that is not being scrapped
            var groupedByParentId = prntChlds.ToLookup(pc => pc.ParentId);
            // These locals are shared by the nested functions below: userCanceled stops all
            // processing, kitDeactivationMode null means ask per child, true means add every
            // further child, false means add none, and the getter is built once and then given
            // each new connection.
            var userCanceled = false;
            bool? kitDeactivationMode = null;
            ToolDisplayGetter toolDisplayGetter = null;

            // Collects a parent's children that are not already in the original request and,
            // unless a blanket choice was made, prompts once per child.
            void ProcessParent(MassEditItem<WcfToolChangeUpdate> parent)
            {
                // The exclusion uses the snapshot scrapItems, not massEditItems, so children added
                // during this call are not excluded here.
                var childrenIds = groupedByParentId[parent.Update.Id].Select(x => x.Id)
                    .Except(scrapItems.Where(x => x.Update != null).Select(x => x.Update.Id)).ToList();
                if (childrenIds.Count() == 0)
                {
                    return;
                }

                // The kit label is only loaded while the user is still being asked per child;
                // after a blanket choice it stays empty and unused.
                var currentToolName = string.Empty;
                if (kitDeactivationMode == null)
                {
                    using (DbConnection cnn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        cnn.Open();
                        if (toolDisplayGetter == null)
                        {
                            toolDisplayGetter = new ToolDisplayGetter(cnn, mInfo.UserDefinedFieldCache);
                        }
                        else
                        {
                            toolDisplayGetter.RefreshDbConnection(cnn);
                        }
                        var parentTool = toolDisplayGetter.GetByPrimaryKey(parent.Update.Id);
                        currentToolName = GUIStrings.Kit + ": " + parentTool.MasterTool.PartNumber
                            + " / " + parentTool.MasterTool.Description;
                    }
                }

                foreach (var child in childrenIds)
                {
                    if (kitDeactivationMode == null)
                    {
                        var childListName = string.Empty;
                        using (DbConnection cnn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                        {
                            cnn.Open();
                            if (toolDisplayGetter == null)
                            {
                                toolDisplayGetter = new ToolDisplayGetter(cnn, mInfo.UserDefinedFieldCache);
                            }
                            else
                            {
                                toolDisplayGetter.RefreshDbConnection(cnn);
                            }
                            var childTool = toolDisplayGetter.GetByPrimaryKey(child);
                            childListName = childTool.MasterTool.PartNumber + " / " + childTool.MasterTool.Description;
                        }

                        using (var resetEvent = new ManualResetEvent(false))
                        {
                            var screenObjs = new List<ScreenObjectSelectorDisplay>
                            {
                                new ScreenObjectSelectorDisplay(new NameId(1, GUIStrings.DeactivateChild),
                                    x => AddDeactivateChild(null), mInfo),
                                new ScreenObjectSelectorDisplay(new NameId(2, GUIStrings.DeactivateAllChildren),
                                    x => AddDeactivateChild(true), mInfo),
                                new ScreenObjectSelectorDisplay(new NameId(3, GUIStrings.DontDeactivatechild),
                                    x => AddDontDeactivateChild(null), mInfo),
                                new ScreenObjectSelectorDisplay(new NameId(4, GUIStrings.DontDeactivateAnyChildren),
                                    x => AddDontDeactivateChild(false), mInfo),
                                new ScreenObjectSelectorDisplay(new NameId(5, GUIStrings.Cancel),
                                    x => CancelEvent(), mInfo)
                            };

                            new DialogMultiButtonVM(mInfo,
                                $"{currentToolName}\n{GUIStrings.DeleteChildrenToo}:\n{childListName}", screenObjs, true, CancelEvent)
                                .Launch();
                            // Blocks this thread until one of the dialog buttons sets the event; the
                            // dialog's own cancel counts as the Cancel choice.
                            resetEvent.WaitOne();
                            // A cancel ends this parent at once; the outer loop then sees
                            // userCanceled and stops too.
                            if (userCanceled)
                            {
                                return;
                            }

                            // Choice 1 passes null, so the next child is asked about again; choice
                            // 2 passes true, so later children anywhere in the run are added
                            // without a prompt.
                            void AddDeactivateChild(bool? mode)
                            {
                                kitDeactivationMode = mode;
                                // Runs before the event is set, so any prompts for this child's
                                // own children happen before the outer wait is released.
                                AddChild();
                                resetEvent.Set();
                            }

                            // Choice 3 skips this child and keeps asking; choice 4 stores false,
                            // which skips this and all later children.
                            void AddDontDeactivateChild(bool? mode)
                            {
                                kitDeactivationMode = mode;
                                resetEvent.Set();
                            }

                            void CancelEvent()
                            {
                                userCanceled = true;
                                resetEvent.Set();
                            }
                        }
                    }
                    else
                    {
                        // A blanket "deactivate all" adds the child silently; a null mode cannot
                        // reach here.
                        if (kitDeactivationMode == true)
                        {
                            AddChild();
                        }
                    }

                    // Once "don't deactivate any" is chosen, every later parent also breaks on its
                    // first child, so no more children are added in this run.
                    if (kitDeactivationMode == false)
                    {
                        break;
                    }

                    // A child that turns out to be prohibited is still added to the list, so its
                    // reason is shown, but its own children are not searched.
                    void AddChild()
                    {
                        IMassEditItem item;
                        using (DbConnection cnn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                        {
                            cnn.Open();
                            item = ConstructMassEditItem(
                                new BaseObjectTarget(child, parent.HomeLocationId), parent.HomeLocationId,
                                parent.DeviceLocationId, cnn);
                            massEditItems.Add(item);
                        }
                        //If the child is also a parent, fetch its children.
                        if (item.IsUnsupportedRequest == false
                            && groupedByParentId.Any(tpc => tpc.Key == child))
                        {
                            ProcessParent((MassEditItem<WcfToolChangeUpdate>)item);
                        }
                    }
                }
            }

            // Selects the top-most requested parents: the tool must be in the request, and its
            // first parent link must either be missing or point to a tool that is not requested.
            // Example: requesting A and its child B starts only from A, and B is reached through
            // recursion.
            foreach (var g in groupedByParentId.Where(g =>
            {
                if (editRequestIds.Contains(g.Key) == false)
                {
                    return false;
                }
                var parentLink = prntChlds.FirstOrDefault(pc => g.Key == pc.ChildId);
                return parentLink == null || editRequestIds.Contains(parentLink.ParentId) == false;
            }).ToList())
            {
                // The First lookup always finds a match, because every key passing the filter came
                // from scrapItems.
                ProcessParent(scrapItems.First(x => x.Update?.Id == g.Key));
                if (userCanceled)
                {
                    break;
                }
            }
            return !userCanceled;
        }

        /// <summary>
        /// Only an existing tool that is not in a pocket and not yet deactivated becomes an update;
        /// a kit master tool is still refused.
        /// </summary>
        protected override IMassEditItem ConstructMassEditItem(BaseObjectTarget target, int homeLocationId,
            int deviceLocationId, DbConnection dbConnection)
        {
            WcfTool dbTool = new WcfToolGetter(dbConnection).GetByPrimaryKey(target.Id);
            if (dbTool != null && dbTool.PocketID == null && dbTool.Deactivated == false)
            {
                var master = new WcfMasterToolGetter(dbConnection, mInfo.UserDefinedFieldCache).GetByPrimaryKey(dbTool.MasterToolID);
                if (master.IssueBehavior == IssueBehavior.Kit)
                {
                    return new MassEditItem<WcfToolChangeUpdate>(ChangeProhibitedReasons.KitsNotSupported);
                }
                // The fetched tool is changed in memory and sent as the new state; nothing is
                // written to the database here.
                dbTool.Deactivated = true;
                return new MassEditItem<WcfToolChangeUpdate>(homeLocationId, deviceLocationId, new WcfToolChangeUpdate(
                    target.Id, dbTool, null, null, null, null), false);
            }
            // The checks run in this order, so a tool that is both deactivated and in a pocket
            // reports ToolAlreadyDeactivated, and a null tool falls through to ToolNotFound.
            if (dbTool?.Deactivated == true)
            {
                return new MassEditItem<WcfToolChangeUpdate>(ChangeProhibitedReasons.ToolAlreadyDeactivated);
            }
            if (dbTool?.PocketID != null)
            {
                return new MassEditItem<WcfToolChangeUpdate>(ChangeProhibitedReasons.ToolStillInMachine);
            }
            return new MassEditItem<WcfToolChangeUpdate>(ChangeProhibitedReasons.ToolNotFound);
        }

        /// <summary>
        /// Every item is cast to MassEditItem&lt;WcfToolChangeUpdate&gt;, so only items built by
        /// this class may be passed in.
        /// </summary>
        protected override List<IMassEditItem> PreprocessUpdatesToService(int deviceLocationId, List<IMassEditItem> updates)
        {
            var changeList = updates.Select(u => ((MassEditItem<WcfToolChangeUpdate>)u).Update).ToList();
            if (deviceLocationId > 0)
            {
                ToolChangeUpdaterFactory.CheckUpdatesForDeactivatingKitChildren(mInfo, changeList);
            }
            var sortedList = new List<WcfToolChangeUpdate>();
            // The key is null both for tools without a parent and for updates whose ToolChange is
            // null, so both kinds become roots.
            var groupedList = changeList.ToLookup(pt => pt.ToolChange?.ParentToolID);
            // Depth-first walk: each child is emitted and then its own descendants before the next
            // sibling, so parents always come before their children.
            void AddSortedChildren(List<WcfToolChangeUpdate> children)
            {
                if (children == null || children.Count == 0) { return; }
                foreach (var child in children)
                {
                    sortedList.Add(child);
                    AddSortedChildren(groupedList[child.Id].ToList());
                }
            }

            AddSortedChildren(groupedList[null].ToList());
            // Adds updates whose parent is not in this list and that were not reached from a root,
            // keeping their original order. Example: A with no parent, B under A, and C under a
            // tool outside the list gives A, B, C.
            sortedList.AddRange(changeList.Except(sortedList));
            // Each update is rewrapped with deviceLocationId as both home and device location and
            // with the flag set to true.
            return sortedList.Select(x => (IMassEditItem)new MassEditItem<WcfToolChangeUpdate>(deviceLocationId, deviceLocationId, x, true))
                .ToList();
        }

        protected override void SendUpdateToDevice(int deviceLocationId, List<IMassEditItem> updates)
        {
            // -1 means there is no device, so the base send is skipped and only the GUI is told
            // which tool ids were scrapped.
            if (deviceLocationId != -1)
            {
                base.SendUpdateToDevice(deviceLocationId, updates);
                return;
            }
            var guiUpdater = new ToolScrapGuiUpdater(updates.Select(u => ((MassEditItem<WcfToolChangeUpdate>)u).Update.Id).ToList());
            guiUpdater.Execute(mInfo);
        }
    }
}
