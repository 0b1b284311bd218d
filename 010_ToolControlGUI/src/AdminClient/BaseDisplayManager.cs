/*
 * Keeps an admin list of screen objects in step with the database. The constructor builds a
 * filtered, name-sorted view over CollectionItems on the UI thread, subscribes to single-item,
 * batch and location-change events, and loads the first list. Incoming item IDs are queued under a
 * lock. A throttler created with 5000 collapses bursts of IDs into one database read.
 * HandleItemUpdates then swaps old entries for fresh ones and restores the selection. An update to
 * a selected item with unsaved edits is held back until the user decides. Subclasses supply the
 * queries through GetAllVisibleToCurrentEmployee and GetItemFromDb.
 */
namespace ToolControlGUI.AdminClient
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Data;
    using System.ComponentModel;

    using Database;
    using Common;
    using Common.EventAggregator.Events;
    using GuiShared;
    using static GuiShared.Events;
    using GuiShared.ViewModels;
    using ToolControlOperations;
    using ToolControlSystem;
    using ToolControlSystem.DisplayClasses;
    using ToolControlSystem.Enums;
    using ToolControlSystem.Interfaces;
    using ToolControlSystem.LocalizedText;
    using ToolControlSystem.Wcf;

    public abstract class BaseDisplayManager : AbstractAdminDisplayManager
    {
        private readonly CompositePresentationEvent<int> mObjectUpdateEvent;
        private readonly CompositePresentationEvent<List<int>> mObjectBatchUpdateEvent;
        /// <summary>
        /// Held for the whole of HandleItemUpdates, so two collection swaps coming from the
        /// throttler and from a dialog answer cannot interleave.
        /// </summary>
        private readonly object mUpdateLock = new object();
        /// <summary>
        /// IDs waiting for the next throttled read, guarded by mItemUpdatedLock; duplicates are
        /// allowed here and removed when the batch is taken.
        /// </summary>
        private readonly List<int> mPendingItemUpdateIds = new List<int>();
        private readonly object mItemUpdatedLock = new object();
        /// <summary>
        /// Created lazily by the first update and set back to null in Dispose.
        /// </summary>
        private Throttler mItemUpdateThrottler;



        protected BaseDisplayManager(IDisplayManagerInfo info, AdminDisplayManagerConfig config, ConditionLocations saveLocation, ConditionLocations clearLocation, ConditionLocations newLocation, ConditionLocations deleteLocation, ConditionLocations selectedChangedLocation, ConditionLocations restoreLocation, ConditionLocations? importLocation = null, bool allowEdits = true)
        : base(info, config, saveLocation, clearLocation, newLocation, deleteLocation, selectedChangedLocation, restoreLocation, importLocation, allowEdits)
        {
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                CollectionItems = new ObservableCollectionRange<IScreenObject>();
                ScreenObjectCollectionView = CollectionViewSource.GetDefaultView(CollectionItems);
                // The predicate reads ShowDeactivated and mMultiFilter each time it runs, so later
                // changes to them take effect whenever the view refilters.
                ScreenObjectCollectionView.Filter = GetListViewFilter();
                ScreenObjectCollectionView.SortDescriptions.Add(new SortDescription(nameof(IScreenObject.DisplayName), ListSortDirection.Ascending));
            });


            mObjectUpdateEvent = config.ObjectUpdateEvent;
            // Both update events are optional in the config; a null event simply leaves that kind
            // of update unhandled.
            mObjectUpdateEvent?.Subscribe(OnItemUpdated, ThreadOption.BackgroundThread, true);

            mObjectBatchUpdateEvent = config.BatchObjectUpdateEvent;
            mObjectBatchUpdateEvent?.Subscribe(OnItemBatchUpdated, ThreadOption.BackgroundThread, true);

            mInfo.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Subscribe(OnCurrentLocationUpdate, ThreadOption.BackgroundThread, true);
            // Runs synchronously during construction; with no current location the list stays
            // empty until a location update arrives.
            RefreshDisplay();
        }
        public override void Dispose()
        {
            // Unsubscribing before disposing the throttler stops new IDs from reaching
            // HandleUpdate, which would otherwise create a fresh throttler.
            mObjectUpdateEvent?.Unsubscribe(OnItemUpdated);
            mObjectBatchUpdateEvent?.Unsubscribe(OnItemBatchUpdated);
            mInfo.EventManager.GetEvent<CurrentLocationUpdatedEvent>().Unsubscribe(OnCurrentLocationUpdate);

            mItemUpdateThrottler?.Dispose();
            mItemUpdateThrottler = null;

            base.Dispose();
        }

        public ObservableCollectionRange<IScreenObject> CollectionItems { get; private set; }

        public override void ExecuteHotLink(HotLinkNavigationInfo hotLink)
        {
            if (hotLink == null)
            {
                Log.Write(Log.Type.Error, "Received null hotlink request, ignoring");
                return;
            }

            var id = hotLink.Id;

            // Searches the full collection, not the filtered view, so an item hidden by the text
            // filter or by its deactivated state can still be found.
            var itemControl = CollectionItems.FirstOrDefault(item => item.Id == id);

            if (itemControl != null)
            {
                // Switches the list to the item's active or deactivated side so the filter admits
                // it; a deactivated item reached while active items are shown sets ShowDeactivated
                // to true.
                if (SupportsDeactivated)
                {
                    var deactivated = (itemControl as IActiveScreenObject)?.Deactivated ?? false;
                    if (deactivated != ShowDeactivated)
                    {
                        ShowDeactivated = deactivated;
                    }
                }

                // Clear any filter so the item will be selected
                FilterText = string.Empty;
                ScrollNextChange = true;
                SelectedScreenObject = itemControl;
                HotLinkSpecialHandler(hotLink);
            }
            else
            {
                Log.Write($"Could not execute hot link request {hotLink.LogInfo()}");
                SelectedScreenObject = null;
                new MessageOverlayVM(GUIStrings.ItemNotFound, mInfo).Launch();
            }
        }

        protected virtual void HotLinkSpecialHandler(HotLinkNavigationInfo hotLink)
        {
        }

        /// <summary>
        /// Called with an already opened connection that is disposed as soon as this returns, so
        /// the returned list must be fully read by then.
        /// </summary>
        protected abstract List<IScreenObject> GetAllVisibleToCurrentEmployee(System.Data.Common.DbConnection dbConnection);

        private void RefreshDisplay()
        {
            // Without a current location nothing is loaded and the existing contents are kept.
            if (mInfo.CurrentLocation == null)
            {
                return;
            }

            List<IScreenObject> items;
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                items = GetAllVisibleToCurrentEmployee(dbConnection);
            }

            // Replaces the whole contents, dropping any item that the query no longer returns.
            CollectionItems.ClearAndAddRange(items);
        }

        private void OnCurrentLocationUpdate(WcfLocation location)
        {
            RefreshDisplay();
        }

        protected void OnItemBatchUpdated(List<int> itemIdList)
        {
            // A null batch is ignored rather than queued.
            if (itemIdList == null)
            {
                return;
            }

            lock (mItemUpdatedLock)
            {
                mPendingItemUpdateIds.AddRange(itemIdList);
            }

            HandleUpdate();
        }

        protected void OnItemUpdated(int itemId)
        {
            lock (mItemUpdatedLock)
            {
                mPendingItemUpdateIds.Add(itemId);
            }

            HandleUpdate();
        }

        protected void HandleUpdate()
        {
            if (mItemUpdateThrottler == null)
            {
                mItemUpdateThrottler = new Throttler(() =>
                {
                    List<int> idsToUpdate;
                    lock (mItemUpdatedLock)
                    {
                        // Taking the distinct IDs and clearing the queue under one lock means IDs
                        // arriving during the database read go into the next batch. For example, a
                        // queue of [3, 5, 3] is read as [3, 5].
                        idsToUpdate = mPendingItemUpdateIds.Distinct().ToList();
                        mPendingItemUpdateIds.Clear();
                    }

                    List<(int, IScreenObject)> updates;
                    using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        dbConnection.Open();
                        // A null result from GetItemFromDb marks the item as gone, and
                        // HandleItemUpdates removes it without adding a replacement.
                        updates = idsToUpdate.Select(id => (id, GetItemFromDb(dbConnection, id))).ToList();
                    }

                    // The selected item has unsaved edits and is in this batch, so its update is
                    // taken out and only applied if the user chooses to.
                    if (SelectedScreenObject != null && idsToUpdate.Contains(SelectedScreenObject.Id) && IsChanged)
                    {
                        var conflictingUpdate = updates.First(item => item.Item1 == SelectedScreenObject.Id);
                        new DialogOverlayVM(
                                GUIStrings.UpdateWhileEditing,
                                mInfo,
                                ignoreUpdate =>
                                {
                                    // The dialog answer arrives later; if the update is not
                                    // ignored, just that one item is reloaded through the same
                                    // path as a normal batch.
                                    if (!ignoreUpdate)
                                    {
                                        HandleItemUpdates(new List<(int, IScreenObject)> { conflictingUpdate });
                                    }
                                },
                                GUIStrings.UpdateWhileEditingYes,
                                GUIStrings.UpdateWhileEditingNo)
                            .Launch();
                        // Removed here so the rest of the batch is applied at once, without
                        // waiting for the dialog.
                        updates.Remove(conflictingUpdate);
                    }

                    HandleItemUpdates(updates);
                }, 5000);
            }

            mItemUpdateThrottler.RequestAction(false);
        }

        protected abstract IScreenObject GetItemFromDb(System.Data.Common.DbConnection dbConnection, int itemId);

        /// <summary>
        /// Every entry whose Id appears in the batch is swapped for its freshly read object, or
        /// dropped when that object is null. The selection is then re-pointed at the new instance.
        /// kickTheScreenObject records whether the selection was reassigned and is handed back
        /// through the second delegate.
        /// </summary>
        private void HandleItemUpdates(List<(int, IScreenObject)> updates)
        {
            var kickTheScreenObject = false;

            lock (mUpdateLock)
            {
                DeferSelectedScreenObjectSetterHandler(
                    () =>
                    {
                        var currentItems = CollectionItems;
                        var oldItems = currentItems.Where(item => updates.Any(update => update.Item1 == item.Id)).ToList();
                        var savedSelectedItem = SelectedScreenObject;
                        CollectionItems.ModifyCollection(
                            items =>
                            {
                                updates.ForEach(
                                    update =>
                                    {
                                        if (update.Item2 != null)
                                        {
                                            // New objects are added before the old ones are
                                            // removed by reference, so a fresh object with the
                                            // same Id stays. For example, updates [(3, new3), (7,
                                            // null)] on a list holding 3 and 7 leave only new3.
                                            items.Add(update.Item2);
                                        }
                                    });
                                oldItems.ForEach(item => items.Remove(item));
                            }, false, false);

                        // The selected object was replaced or deleted in this batch; because its
                        // Id is in the updates, the lookup below finds it, and a null result means
                        // it was deleted.
                        if (oldItems.Any(item => item.Id == savedSelectedItem?.Id))
                        {
                            savedSelectedItem = updates.FirstOrDefault(update => update.Item1 == savedSelectedItem.Id).Item2;
                            if (savedSelectedItem == null)
                            {
                                new MessageOverlayVM(GUIStrings.ItemRemovedByUpdate, mInfo).Launch();
                            }
                        }
                        else if (ItemIsNew && !IsChanged)
                        {
                            // A new, saved item is taken to be the first update whose Id was not
                            // already listed; it becomes the selection and the new-item state
                            // ends.
                            var newItem = updates.FirstOrDefault(update => !oldItems.Any(oldItem => oldItem.Id == update.Item1)).Item2;
                            if (newItem != null)
                            {
                                savedSelectedItem = newItem;
                                ItemIsNew = false;
                            }
                        }

                        // Reassigns when the selection now refers to a different instance, and
                        // also when it is null, so a deleted selection is always cleared.
                        if (savedSelectedItem != SelectedScreenObject || savedSelectedItem == null)
                        {
                            SelectedScreenObject = savedSelectedItem;
                            kickTheScreenObject = true;
                        }
                    },
                    () => kickTheScreenObject);
            }
        }

        protected virtual Predicate<object> GetListViewFilter()
        {
            if (!SupportsDeactivated)
            {
                return entry => entry is IScreenObject item && IsMatch(item);
            }

            return entry => entry is IActiveScreenObject item && item.Deactivated == ShowDeactivated && IsMatch(item);
        }

        private bool IsMatch(IScreenObject item)
        {
            // With no multi-filter set, every item matches.
            return mMultiFilter?.IsMatch(item.DisplayName) ?? true;
        }
    }
}
