/*
 * Runs the admin screen for a tree of locations. It loads the locations under the current location
 * from the database, builds them into a tree of nodes, and keeps the selection, search and
 * permission-gated commands in step with that tree. Host notifications and direct requests all go
 * through RefreshDisplay, which records a pending selection id and asks a Throttler to rebuild the
 * tree. The rebuild reselects the previous item, or the pending id for an accepted new item.
 * Search walks the tree breadth-first with a saved enumerator, so each run resumes after the last
 * match, and any tree, filter-text or filter-choice change discards that enumerator. Deactivating
 * a device or a tool-crib sub-location adds confirmation or blocking dialogs before the base
 * delete runs.
 */
using Database.Getters;
using Database.Update;
using GuiShared;
using static GuiShared.Events;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows.Input;
using System.Windows.Data;
using Common.EventAggregator.Events;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlOperations;

namespace ToolControlGUI.Locations
{
    public class LocationsManager : AbstractAdminDisplayManager
    {
        /// <summary>
        /// Offers three filter choices (name, customer id, tag) and uses the location editor as the
        /// details control. The remaining arguments are the condition locations the base manager
        /// reports against.
        /// </summary>
        public LocationsManager(IDisplayManagerInfo info)
            : base(
            info,
            new AdminDisplayManagerConfig
            {
                FilterChoices = new List<string> {GUIStrings.Name, GUIStrings.CustomerId, GUIStrings.Tag},
                DetailsControl = new LocationMainEditorVM(info),
            }, 
            ConditionLocations.LocationFilterActive,
            ConditionLocations.LocationChangedWhileEditing,
            ConditionLocations.LocationCreatedWhileEditing,
            ConditionLocations.LocationDeletedWhileEditing,
            ConditionLocations.LocationRestoredWhileEditing,
            ConditionLocations.LocationStillEditingButReadOnly)
        {
            // Adding stays disabled until OnSelectedScreenObjectChanged finds at least one
            // location type the employee may create under the selection.
            mCanAddItem = false;
            // The throttler must exist before the RefreshDisplay call at the end of the
            // constructor, because RefreshDisplay uses a null-conditional call and would otherwise
            // silently skip the first load.
            mRefreshThrottler = RefreshThrottlerGetter();
            // The view's sort applies only to the top-level collection, so root nodes appear by
            // DisplayName ascending; children keep the order of their own collections.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                TreeView = new ObservableCollectionRange<LocationTreeNode>();
                ScreenObjectCollectionView = CollectionViewSource.GetDefaultView(TreeView);
                ScreenObjectCollectionView.SortDescriptions.Add(
                    new System.ComponentModel.SortDescription(@"DisplayName",
                                                              System.ComponentModel.ListSortDirection.Ascending));
            });
            // All three subscriptions deliver on the UI thread. Location and device updates share
            // OnLocationUpdated, which receives the changed item's id.
            mInfo.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Subscribe(OnCurrentLocationUpdate,
                                                                                 ThreadOption.UIThread);
            mInfo.EventManager.GetEvent<LocationUpdateEvent>().Subscribe(OnLocationUpdated, ThreadOption.UIThread);
            mInfo.EventManager.GetEvent<DeviceUpdateEvent>().Subscribe(OnLocationUpdated, ThreadOption.UIThread);

            // The command is enabled only while a multi-filter exists and is active; a null filter
            // counts as inactive.
            SearchExecuteCommand = new AdvancedCommand(
                mInfo.ErrorHandlerFactory,
                ConditionLocations.ExecutingSearchCommand,
                HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = (x) => mMultiFilter?.IsActive ?? false,
                ExecuteDelegate = (x) =>
                {
                    ExecuteSearch();
                }
            };
            // Initial load with immediate=true and no pending selection.
            RefreshDisplay();
        }

        #region Commands and Command Methods
        public ICommand SearchExecuteCommand { get; }

        #endregion

        #region Screen Object Goodness

        /// <summary>
        /// Kept between search runs so each run continues after the previous match. Every tree
        /// rebuild, filter-text change, filter-choice change and Dispose sets it to null, so the
        /// next search starts again at the first root.
        /// </summary>
        private IEnumerator<LocationTreeNode> mSearchEnumerator;
        /// <summary>
        /// Chooses between the end-of-list and no-match messages once a pass runs out of nodes.
        /// </summary>
        private bool mSearchFoundAMatch;

        private void OnCurrentLocationUpdate(WcfLocation location)
        {
            RefreshDisplay();
        }

        public ObservableCollectionRange<LocationTreeNode> TreeView { get; private set; }

        /// <summary>
        /// Lazily yields all roots in TreeView collection order (not sorted view order), then their
        /// children level by level. Example: roots A and B, with children A1 under A and B1 under
        /// B, yield A, B, A1, B1.
        /// </summary>
        private IEnumerable<LocationTreeNode> TraverseBreadthFirst()
        {
            var queue = new Queue<LocationTreeNode>();
            foreach (var node in TreeView)
            {
                queue.Enqueue(node);
            }
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                yield return current;
                foreach (var child in current.Children)
                {
                    queue.Enqueue(child);
                }
            }
        }
        
        /// <summary>
        /// Lets only one update-while-editing dialog exist at a time. Updates that arrive while it
        /// is shown are dropped rather than queued.
        /// </summary>
        private bool mUpdateWhileEditingDialogActive;
        private readonly object mUpdateWhileEditingDialogLock = new object();
        private void OnLocationUpdated(int itemId)
        {
            // The check and set happen together under the lock. The flag becomes true only when
            // there are unsaved edits, and only the call that set it goes on to launch the dialog.
            lock (mUpdateWhileEditingDialogLock)
            {
                if (mUpdateWhileEditingDialogActive)
                {
                    return;
                }
                mUpdateWhileEditingDialogActive = IsChanged;
            }
            if (mUpdateWhileEditingDialogActive)
            {
                // The boolean answer goes to UpdateWhileEditingCallback, which treats true as a
                // request to ignore the update.
                new DialogOverlayVM(GUIStrings.UpdateWhileEditing, mInfo, UpdateWhileEditingCallback, GUIStrings.UpdateWhileEditingYes, GUIStrings.UpdateWhileEditingNo, 0, false, false).Launch();
            }
            else
            {
                // A non-immediate request lets the throttler merge bursts of host updates. itemId
                // becomes the pending selection unless another id is already pending.
                RefreshDisplay(newlySelectedId: itemId, immediate: false);
            }
        }


        /// <summary>
        /// Clears the flag first so a later update can raise a new dialog. Declining to ignore the
        /// update triggers an immediate refresh with no pending id.
        /// </summary>
        private void UpdateWhileEditingCallback(bool ignoreUpdate)
        {
            lock (mUpdateWhileEditingDialogLock)
            {
                mUpdateWhileEditingDialogActive = false;
            }
            if (ignoreUpdate)
            {
                return;
            }
            RefreshDisplay();
        }

        /// <summary>
        /// Asks the database whether the id exists under the current location's subtree, passing -1
        /// when there is no current location. If it does, the method shows deactivated items when
        /// needed and then looks the node up in the loaded tree.
        /// </summary>
        public override void ExecuteHotLink(HotLinkNavigationInfo hotLink)
        {
            if (hotLink != null)
            {
                int itemId = hotLink.Id;
                WcfLocation item;
                using (DbConnection dbConnection = Database.DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    dbConnection.Open();
                    item = new WcfLocationGetter(dbConnection).GetByIdAndLocationAncestor(itemId,
                                                                                          mInfo.CurrentLocation?.Id ??-1);
                }
                if (item == null)
                {
                    new MessageOverlayVM(GUIStrings.LocationFilterExcludesItem, mInfo, null, 0, false, false).Launch();
                    return;
                }
                // Deactivated locations are in the tree only when ShowDeactivated is on, because
                // the rebuild passes that flag to the tree query.
                if (item.Deactivated && !ShowDeactivated)
                {
                    ShowDeactivated = true;
                }
                SelectedScreenObject = null;
                LocationTreeNode candidate = TraverseBreadthFirst().FirstOrDefault(n => n.Id == itemId);
                if (candidate != null)
                {
                    // Asks the view to scroll to the node that is about to be selected.
                    ScrollNextChange = true;
                    FilterText = string.Empty;
                    SelectItemInTree(candidate.Id);
                }
                else
                {
                    Log.Write("Could not execute hot link request " + hotLink.LogInfo());
                    SelectedScreenObject = null;
                    new MessageOverlayVM(GUIStrings.ItemNotFound, mInfo, null, 0, false, false).Launch();
                }
            }
            else
            {
                Log.Write(Log.Type.Error, "Received null hotlink request, ignoring");
            }
        }
        #endregion

        #region For saving changes to an iScreenObject
        /// <summary>
        /// Adding is not tied to one permission here; CanUserAddNew is overridden instead, so any
        /// call to this method throws.
        /// </summary>
        protected override Permissions GetAddPermission()
        {
            throw new Exception("Unexpected call, manager overrides this behavior");
        }
        /// <summary>
        /// True if the employee holds either EditLocationChildren or EditLocationSiblings, checked
        /// in that order over one open connection.
        /// </summary>
        protected override bool CanUserAddNew()
        {
            using (DbConnection connection = Database.DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                var treeDb = new LocationTreeDb(connection);
                if (treeDb.PermissionCheck(mInfo.CurrentEmployee.Id, Permissions.EditLocationChildren))
                {
                    return true;
                }
                if (treeDb.PermissionCheck(mInfo.CurrentEmployee.Id, Permissions.EditLocationSiblings))
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// On a successful create, clears the highlighted tree node and disables adding before the
        /// base handles the result.
        /// </summary>
        protected override void OnCreateNewResult(bool result)
        {
            if (result)
            {
                ManuallyClearSelectedTreeNode();
            }
            base.OnCreateNewResult(result);
        }
        /// <summary>
        /// Deselects the first selected node found breadth-first and disables adding.
        /// </summary>
        private void ManuallyClearSelectedTreeNode()
        {
            LocationTreeNode node = TraverseBreadthFirst().FirstOrDefault(n => n.IsSelected);
            if (node != null)
            {
                node.IsSelected = false;
            }
            mCanAddItem = false;
        }

        /// <summary>
        /// After the base records the new selection, adding is allowed only if the editor reports
        /// at least one creatable type under the selected location. A null list fails the check,
        /// since null?.Count &gt; 0 is false.
        /// </summary>
        protected override void OnSelectedScreenObjectChanged(IScreenObject value)
        {
            base.OnSelectedScreenObjectChanged(value);
            if (SelectedScreenObject != null)
            {
                using (DbConnection connection = Database.DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    connection.Open();
                    mCanAddItem = LocationMainEditorVM.TypesUserCanCreateUnderLocation(
                        SelectedScreenObject.Id, mInfo.CurrentEmployee.Id, connection)?.Count > 0;
                }
            }
            else
            {
                ManuallyClearSelectedTreeNode();
            }
        }
        
        #endregion

        #region Changes to Search Terms
        /// <summary>
        /// Text edits only mark the list as unfiltered; the tree is never narrowed, and search
        /// steps through matches instead.
        /// </summary>
        protected override void FilterChanged()
        {
            IsFiltered = false;
        }

        /// <summary>
        /// Choosing Tag opens a scan prompt that reports to OnTagScanReceived. The text is cleared
        /// because a tag search matches on the scanned location id, not on text.
        /// </summary>
        protected override void FilterChoiceIndexChanged(int newIndex)
        {
            mSearchEnumerator?.Dispose();
            mSearchEnumerator = null;
            int tagIndex = FilterDropDownChoices.IndexOf(GUIStrings.Tag);
            if (newIndex == tagIndex)
            {
                new UserScanRequestVM(GUIStrings.TagScanPrompt, OnTagScanReceived, mInfo, 10*1000, false).Launch();
                FilterText = string.Empty;
            }
        }
        protected override void FilterTextChanged(string newText)
        {
            mSearchEnumerator?.Dispose();
            mSearchEnumerator = null;
        }
        /// <summary>
        /// Unsubscribes exactly the handlers added in the constructor. Setting the throttler to
        /// null turns any later RefreshDisplay call into a no-op.
        /// </summary>
        public override void Dispose()
        {
            mInfo.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Unsubscribe(OnCurrentLocationUpdate);
            mInfo.EventManager.GetEvent<LocationUpdateEvent>().Unsubscribe(OnLocationUpdated);
            mInfo.EventManager.GetEvent<DeviceUpdateEvent>().Unsubscribe(OnLocationUpdated);
            mSearchEnumerator?.Dispose();
            mSearchEnumerator = null;
            mRefreshThrottler?.Dispose();
            mRefreshThrottler = null;
            base.Dispose();
        }

        /// <summary>
        /// Reload, because the set of locations the query returns depends on ShowDeactivated.
        /// </summary>
        protected override void OnShowDeactivatedChanged()
        {
            Log.Write(@"Refreshing");
            RefreshDisplay();
        }
        /// <summary>
        /// Resumes the saved enumerator or starts a fresh pass, and stops at the first match. When
        /// the pass is exhausted it reports and discards the enumerator. Example: with matches at
        /// the 2nd and 5th nodes, runs select node 2, then node 5, then show end of list, then
        /// select node 2 again.
        /// </summary>
        private void ExecuteSearch()
        {
            Log.Write($"User input: filterIndex {mSelectedFilterChoiceIndex} filterText {FilterText} searchIdTarget {mSearchIdTarget}");
            if (mSearchEnumerator == null)
            {
                mSearchEnumerator = TraverseBreadthFirst().GetEnumerator();
                mSearchFoundAMatch = false;
            }
            while (mSearchEnumerator.MoveNext())
            {
                if (mSearchEnumerator.Current != null)
                {
                    LocationTreeNode current = mSearchEnumerator.Current;
                    if (LocationMatchesFilter(current))
                    {
                        // Only the direct parent is expanded; higher ancestors are left as they
                        // are.
                        if (current.Parent != null)
                        {
                            current.Parent.IsExpanded = true;
                        }
                        ScrollNextChange = true;
                        mSearchFoundAMatch = true;
                        current.IsSelected = true;
                        return;
                    }
                }
            }
            new MessageOverlayVM(mSearchFoundAMatch ? GUIStrings.SearchEndOfList : GUIStrings.SearchNoMatch, mInfo, null, 0, false, false).Launch();
            mSearchEnumerator?.Dispose();
            mSearchEnumerator = null;
        }

        /// <summary>
        /// Location id a tag search looks for; -1 when no tag resolved to a location.
        /// </summary>
        int mSearchIdTarget = -1;

        /// <summary>
        /// A null tag skips the lookup. Otherwise the tag is resolved through TagDb to a location
        /// id and the search runs while Tag is still the selected choice, so LocationMatchesFilter
        /// compares ids.
        /// </summary>
        private void OnTagScanReceived(string tag)
        {
            if (tag != null)
            {
                int? locId;
                using (DbConnection connection = Database.DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    connection.Open();
                    locId = new TagDb(connection).GetByTag(tag)?.LocationId;
                }
                if (locId.HasValue)
                {
                    mSearchIdTarget = locId.Value;
                    ExecuteSearch();
                }
                else
                {
                    mSearchIdTarget = -1;
                    new MessageOverlayVM(GUIStrings.SearchNoMatch, mInfo, null, 0, false, false).Launch();
                }
            }
            // The choice goes back to Name only after the search, so the Tag branch stays in
            // effect during it.
            SelectedFilterChoiceIndex = FilterDropDownChoices.IndexOf(GUIStrings.Name);
        }

        /// <summary>
        /// With Tag chosen, a node matches by id. With an active filter, Name matches the display
        /// name, CustomerId needs a non-null id that matches, and any other choice matches nothing.
        /// With no active filter, every node matches.
        /// </summary>
        private bool LocationMatchesFilter(LocationTreeNode node)
        {
            LocationTreeDisplay item = node?.Location;
            if (mSelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(GUIStrings.Tag))
            {
                return item?.Id == mSearchIdTarget;
            }
            if (mMultiFilter?.IsActive ?? false)
            {
                if (mSelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(GUIStrings.Name))
                {
                    return mMultiFilter?.IsMatch(item.DisplayName) ?? true;
                }
                if (mSelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(GUIStrings.CustomerId))
                {
                    return item?.CustomerId != null && mMultiFilter.IsMatch(item.CustomerId);
                }
                return false;
            }
            return true;
        }
        #endregion

        #region Refresh when changes happen at host
        /// <summary>
        /// The first requested id wins until the throttled action consumes it. Example: updates for
        /// 7 and then 9 before the refresh runs leave 7 pending.
        /// </summary>
        private int? mPendingNewlySelectedId;
        private readonly object mPendingNewlySelectedIdLock = new object();
        private Throttler mRefreshThrottler;
        /// <summary>
        /// Direct refreshes pass immediate=true; host updates pass false.
        /// </summary>
        private void RefreshDisplay(int? newlySelectedId = null, bool immediate = true)
        {
            if (newlySelectedId != null)
            {
                lock (mPendingNewlySelectedIdLock)
                {
                    mPendingNewlySelectedId = mPendingNewlySelectedId ?? newlySelectedId;
                }
            }
            mRefreshThrottler?.RequestAction(immediate);
        }

        /// <summary>
        /// Takes and clears the pending id (-1 if none) and loads the tree for the current
        /// location, including deactivated items when ShowDeactivated is on. Inside the deferred
        /// selection handler it replaces TreeView, drops the search enumerator, refreshes the view
        /// and reselects. The 5000 argument goes to the Throttler as given.
        /// </summary>
        private Throttler RefreshThrottlerGetter()
        {
            return new Throttler(() =>
                {
                    int newlySelectedId = -1;
                    lock (mPendingNewlySelectedIdLock)
                    {
                        newlySelectedId = mPendingNewlySelectedId.GetValueOrDefault(-1);
                        mPendingNewlySelectedId = null;
                    }
                    // With no current location nothing is loaded, and the pending id has already
                    // been consumed.
                    if (mInfo.CurrentLocation != null)
                    {
                        IScreenObject oldItem = SelectedScreenObject;
                        List<LocationTreeDisplay> locations;
                        using (DbConnection connection = Database.DalFactory.GetDbConnection(mInfo.DbConnectionString))
                        {
                            connection.Open();
                            locations = new LocationTreeDb(connection).GetLocationTreeDisplay(mInfo.CurrentLocation.Id,
                                                                                            ShowDeactivated);
                        }
                        // The previous selection's id is handed to the builder along with the flat
                        // location list.
                        List<LocationTreeNode> tree = TreeBuilder.BuildTree(locations, ((I_IdObject)SelectedScreenObject)?.Id);
                        DeferSelectedScreenObjectSetterHandler(() =>
                        {
                            // Set the tree view
                            TreeView.ClearAndAddRange(tree);
                            mSearchEnumerator?.Dispose();
                            mSearchEnumerator = null;
                            
                            // Refresh selected one if it was selected before.
                            ThreadHelper.RefreshOnUIThread(ScreenObjectCollectionView);
                            // The previous item is reselected by id; if it no longer appears in
                            // the tree, SelectItemInTree only logs.
                            if (oldItem != null)
                            {
                                SelectItemInTree(oldItem.Id);

                            }
                            else if (ItemIsNew && !IsChanged)
                            {
                                // Accept remote update of newly created item
                                ItemIsNew = false;
                                // Only when a new item exists and has no unsaved edits. A pending
                                // id of -1 here just produces the not-found log.
                                SelectItemInTree(newlySelectedId);
                                return;
                            }
                        });
                    }
                }, 5000);
        }

        /// <summary>
        /// Selects the first breadth-first node with the id, marking it selected and making it the
        /// selected screen object.
        /// </summary>
        private void SelectItemInTree(int itemId)
        {
            LocationTreeNode item = TraverseBreadthFirst().FirstOrDefault(n => n.Id == itemId);
            if (item != null)
            {
                item.IsSelected = true;
                SelectedScreenObject = item;
            }
            else
            {
                Log.Write($"Id {itemId} not found in tree");
            }
        }

        #endregion

        #region Get a single item from the database

        /// <summary>
        /// Returns a location only when both employee and current location are known and the
        /// employee has ViewLocations on the item; the getter also requires the item to lie under
        /// the current location. Otherwise returns null.
        /// </summary>
        protected IScreenObject GetItemFromDb(DbConnection dbConnection, int itemId)
        {
            var treeDb = new LocationTreeDb(dbConnection);
            if (mInfo.CurrentEmployee != null && 
                mInfo.CurrentLocation != null &&
                treeDb.PermissionCheck(mInfo.CurrentEmployee.Id, itemId, Permissions.ViewLocations))
            {
                return new WcfLocationGetter(dbConnection).GetByIdAndLocationAncestor(itemId, mInfo.CurrentLocation.Id);
            }
            return null;
        }
        #endregion

        #region Deactivate and Delete with Tools of deactivating device dialog

        /// <summary>
        /// A negative answer goes straight to the base. A positive answer throws if the updater is
        /// missing or of another type. Otherwise devices get a further dialog about their tools,
        /// tool-crib sub-locations are blocked while any tools have it as their home location, and
        /// all other types go to the base.
        /// </summary>
        protected override void DeleteIfTrue(bool answer, IGuiUpdaterManager update)
        {
            WcfLocation location = (update as LocationGuiUpdater)?.Update?.Location;
            if (!answer)
            {
                base.DeleteIfTrue(answer, update);
            }
            else if (location == null)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.GeneralError,
                                                                ConditionLocations.DatabaseUpdateUnexpected,
                                                                "Update unexpectedly null or of wrong type"));
            }
            else if (location.LocationType.IsDevice())
            {
                new DialogOverlayVM(GUIStrings.Deactivate + ": " + GUIStrings.Tools, mInfo,
                                    mInfo.ErrorHandlerFactory.Get<bool>((x) => DeactivateToolsIfTrue(x, (LocationGuiUpdater)update),
                                                                        ConditionLocations.DatabaseUpdateUnexpected,
                                                                        HandlerType.DisplayOverlay),
                                    0, false).Launch();
            }
            else if (location.LocationType == LocationTypes.ToolCribSub)
            {
                var tools = new List<WcfTool>();
                using (DbConnection connection = Database.DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    connection.Open();
                    tools = new WcfToolGetter(connection).FilterByHomeLocationId(location.Id, true);
                }
                if (tools.Count > 0)
                {
                    // Adds a note when any of the blocking tools is deactivated, since those may
                    // not be visible in lists.
                    string msg = tools.Any(t => t.Deactivated)
                                    ? GUIStrings.CannotDeactivateSubLocationWithTools + " " +
                                      GUIStrings.IncludesDeactivatedToolsAtSubLocation
                                    : GUIStrings.CannotDeactivateSubLocationWithTools;
                    new MessageOverlayVM(msg, mInfo, null, 0, false, false).Launch();
                }
                else
                {
                    base.DeleteIfTrue(answer, update);
                }
            }
            else
            {
                base.DeleteIfTrue(answer, update);
            }
        }

        /// <summary>
        /// Stores the answer on the update. Yes deletes at once; no opens a second warning that the
        /// tools stay active, and the base delete runs only if that is confirmed.
        /// </summary>
        private void DeactivateToolsIfTrue(bool answer, LocationGuiUpdater updater)
        {
            Log.Write($@"User response: {answer}");
            updater.Update.DeactivateToolsOfDeactivatedDevice = answer;
            if (!updater.Update.DeactivateToolsOfDeactivatedDevice)
            {
                new DialogOverlayVM(GUIStrings.DeactivatingDeviceLeaveActiveWarning + Environment.NewLine + GUIStrings.DeactivatingDeviceLeaveActiveQuestion,
                                    mInfo,
                                    r => { if (r) { base.DeleteIfTrue(true, updater); } },
                                    GUIStrings.Yes, GUIStrings.No, 0, false, false).Launch();
            }
            else
            {
                base.DeleteIfTrue(true, updater);
            }
        }

        #endregion

        #region Restore

        /// <summary>
        /// Restore needs deactivated items shown, a selected deactivated non-device node whose
        /// parent exists and is active, and remove rights. A root fails this, because null == false
        /// is false.
        /// </summary>
        protected override bool CanExecuteRestore()
        {
            return ShowDeactivated && SelectedScreenObject != null && ((LocationTreeNode)SelectedScreenObject).Deactivated &&
                   !((LocationTreeNode)SelectedScreenObject).Location.LocationType.IsDevice() && 
                   ((LocationTreeNode)SelectedScreenObject).Parent?.Deactivated == false &&
                   mCanRemoveItem;
        }
        #endregion

        /// <summary>
        /// Delete needs an editor with no unsaved changes, a selected node that is not deactivated,
        /// and remove rights.
        /// </summary>
        protected override bool CanExecuteDelete()
        {
            return DetailsControl != null &&
                   !DetailsControl.IsChanged &&
                   SelectedScreenObject != null &&
                   !((LocationTreeNode)SelectedScreenObject).Deactivated &&
                   mCanRemoveItem;
        }
        /// <summary>
        /// Same checks as delete, but gated on mCanAddItem, which the selection handler sets from
        /// the creatable-type check.
        /// </summary>
        protected override bool CanExecuteNew()
        {
            return DetailsControl != null &&
                   !DetailsControl.IsChanged &&
                   SelectedScreenObject != null &&
                   !((LocationTreeNode)SelectedScreenObject).Deactivated &&
                   mCanAddItem;
        }

    }
}
