/*
 * Keeps two views over screen objects, both sorted by DisplayName: the available Items, filtered
 * by text and hiding anything already chosen, and the SelectedItems the user has picked.
 * AddItemCommand and RemoveSelectedItemCommand move items between the two and mark the control as
 * changed, which calls the changed action. A one-shot timer started by each FilterText assignment
 * refreshes the available view when it expires. When an update event is supplied, each published
 * id causes that item to be replaced by a fresh copy from GetUpdatedItem, and Dispose
 * unsubscribes. Derived classes supply items through GetAllItems and GetUpdatedItem.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Common;
using Common.EventAggregator.Events;
using Common.Timers;
using GuiShared;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Shared.SelectorLists
{
    /// <summary>
    /// Class for a combo box and associated multi-selection list box that allows filtering of the items. 
    /// </summary>
    public abstract class AbstractComboBoxFilterVM : NotifyPropertyChangedBase, IDisposable
    {
        #region Fields
        private Common.Timers.OneShotTimer mFilterDelayTimer;
        /// <summary>
        /// Guards creation and disposal of mFilterDelayTimer, which is shared by the FilterText
        /// setter and the timer callback.
        /// </summary>
        private readonly object mLockObject = new object();
        /// <summary>
        /// Invoked only when IsChanged turns from false to true, not on every later edit.
        /// </summary>
        private readonly Action mChanged;
        private bool mIsChanged;        

        private string mFilterText;

        private bool mShowPopUp;        
        protected readonly IDisplayManagerInfo mInfo;

        protected readonly bool mIncludeDeactivated;

        private readonly CompositePresentationEvent<int> mObjectUpdateEvent;
        #endregion

        #region Constructors
        /// <summary>
        /// Create a new instance of the combo box/multiselect list box view model.
        /// </summary>
        /// <param name="info">Display manager.</param>
        /// <param name="items">Optional list to display prior to loading the view.</param>
        /// <param name="changed">Optional action to call when the underlying data has changed.</param>
        /// <param name="includeDeactivated">To include deactivated items (<c>true</c>) or to exclude (<c>false</c>).</param>
        protected AbstractComboBoxFilterVM(IDisplayManagerInfo info,
                                           Action changed,
                                           CompositePresentationEvent<int> objectUpdateEvent,
                                           IEnumerable<IScreenObject> items = null,
                                           bool includeDeactivated = false)
        {
            mInfo = info;
            mIncludeDeactivated = includeDeactivated;
            mChanged = changed;
            mObjectUpdateEvent = objectUpdateEvent;

            // GetAllItems runs from this base constructor, so a derived override executes before
            // the derived constructor body and cannot rely on fields set there. The list is
            // materialised here, before the UI-thread work.
            var itemList = (items ?? GetAllItems()).ToList();
            // Both collections and their default views are built inside this UI-thread call, and
            // everything below that touches Items or SelectedItems relies on it having run.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                SelectedItems = new ObservableCollectionRange<IScreenObject>();
                ListSelectedItems = CollectionViewSource.GetDefaultView(SelectedItems);
                ListSelectedItems.SortDescriptions.Add(new SortDescription(nameof(IScreenObject.DisplayName), ListSortDirection.Ascending));

                Items = new ObservableCollectionRange<IScreenObject>(itemList);
                ListItems = CollectionViewSource.GetDefaultView(Items);
                // ListBoxFilter decides which available items are shown. Because it reads
                // SelectedItems and FilterText, this view is refreshed whenever either of them
                // changes.
                ListItems.Filter = ListBoxFilter;
                ListItems.SortDescriptions.Add(new SortDescription(nameof(IScreenObject.DisplayName), ListSortDirection.Ascending));
            });

            AddItemCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AbstractComboBoxFilterVM_AddItemCommand)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = AddItemExecute
            };

            RemoveSelectedItemCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AbstractComboBoxFilterVM_RemoveSelectedItemCommand)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = RemoveSelectedItemExecute
            };

            if (mObjectUpdateEvent != null)
            {
                mObjectUpdateEvent.Subscribe(OnObjectUpdated);
            }
        }
        #endregion

        /// <summary>
        /// Replaces an item by id. The old entry is removed if present, and the updated one is
        /// added if GetUpdatedItem returns it, so a null result drops the item and an unknown id
        /// adds a new one. SelectedItems is not touched.
        /// </summary>
        private void OnObjectUpdated(int objectId)
        {
            var updatedItem = GetUpdatedItem(objectId);

            var oldItem = Items.FirstOrDefault(i => i.Id == objectId);
            if (oldItem != null)
            {
                Items.Remove(oldItem);
            }

            if (updatedItem != null)
            {
                Items.Add(updatedItem);
            }

            BaseThreadHelper.RefreshOnUIThread(ListItems, true);
        }

        /// <summary>
        /// Only the event subscription is released here.
        /// </summary>
        public void Dispose()
        {
            if (mObjectUpdateEvent != null)
            {
                mObjectUpdateEvent.Unsubscribe(OnObjectUpdated);
            }
        }

       
        #region Event Handlers
        /// <summary>
        /// Parameters that are not IScreenObject are ignored. A duplicate is not added again, but
        /// IsChanged is still set and the popup is closed.
        /// </summary>
        private void AddItemExecute(object o)
        {
            if (o is IScreenObject item)
            {
                if (!SelectedItems.Contains(item))
                {
                    SelectedItems.Add(item);
                    BaseThreadHelper.RefreshOnUIThread(ListSelectedItems, true);
                }

                IsChanged = true;
                // The field is cleared directly rather than through the setter, so no delay timer
                // starts; the refresh below applies the empty filter at once.
                mFilterText = string.Empty;
                OnPropertyChanged(nameof(FilterText));
                BaseThreadHelper.RefreshOnUIThread(ListItems, true);
                ShowPopUp = false;
            }
        }

        private void RemoveSelectedItemExecute(object o)
        {
            if (o is IScreenObject item)
            {
                if (SelectedItems.Contains(item))
                {
                    SelectedItems.Remove(item);
                    BaseThreadHelper.RefreshOnUIThread(ListSelectedItems, true);
                }

                // IsChanged is set even when the item was not in the selection.
                IsChanged = true;
                ShowPopUp = false;
                // The removed item no longer fails the selected check in ListBoxFilter, so the
                // available view is refreshed to show it again.
                BaseThreadHelper.RefreshOnUIThread(ListItems, true);
            }
        }
        #endregion
        
        #region Commands
        public ICommand AddItemCommand { get; }
        public ICommand RemoveSelectedItemCommand { get; }
        #endregion
        
        #region Private Functions

        /// <summary>
        /// Checks run in order: an already selected item is hidden first, then an empty filter
        /// shows everything, then a case-insensitive substring match on DisplayName decides. For
        /// example, the filter "val" shows "Valve A".
        /// </summary>
        private bool ListBoxFilter(object item)
        {
            var o = item as IScreenObject;

            // do not allow a selected item to be added again
            if (SelectedItems.Contains_UISafe(o))
            {
                return false;
            }

            // filter by text for items that are not yet selected
            if (string.IsNullOrEmpty(FilterText))
            {
                return true;
            }

            if (o == null)
            {
                return false;
            }

            return o.DisplayName.IndexOf(FilterText, StringComparison.OrdinalIgnoreCase) >= 0;
        }
        #endregion

        #region Properties
        public bool IsChanged
        {
            get => mIsChanged;

            // Private setter: only the add, remove, Clear and Preselect paths change this value,
            // and PropertyChanged is raised only on an actual change.
            private set
            {
                if (mIsChanged != value)
                {
                    mIsChanged = value;
                    if (mIsChanged)
                    {
                        mChanged?.Invoke();
                    }
                    OnPropertyChanged(nameof(IsChanged));
                }
            }
        }

        public ObservableCollectionRange<IScreenObject> Items { get; private set; }

        public ICollectionView ListItems { get; private set; }

        public ObservableCollectionRange<IScreenObject> SelectedItems { get; private set; }

        public ICollectionView ListSelectedItems { get; private set; }

        public string FilterText
        {
            get => mFilterText;

            set
            {
                // Every assignment, even of unchanged text, calls Start on the timer, first
                // creating one if the last has expired and been discarded.
                mFilterText = value;
                OnPropertyChanged(nameof(FilterText));

                lock (mLockObject)
                {
                    if (mFilterDelayTimer == null)
                    {
                        mFilterDelayTimer = new OneShotTimer(OnFilterDelayTimerExpired, 1000);
                    }

                    mFilterDelayTimer.Start();
                }
            }
        }

        public bool ShowPopUp
        {
            get => mShowPopUp;

            set
            {
                if (value != mShowPopUp)
                {
                    mShowPopUp = value;
                    OnPropertyChanged(nameof(ShowPopUp));
                }
            }
        }
       
        private void OnFilterDelayTimerExpired()
        {
            lock (mLockObject)
            {
                // The expired timer is disposed and nulled under the lock, so the next FilterText
                // assignment builds a new one.
                mFilterDelayTimer?.Dispose();
                mFilterDelayTimer = null;
            }

            // Read into a local and skipped while the view does not exist yet.
            var listItems = ListItems;
            if (listItems == null)
            {
                return;
            }

            BaseThreadHelper.RefreshOnUIThread(listItems, true);
        }
        #endregion
              
        /// <summary>
        /// Gets the collection of available items.
        /// </summary>
        protected abstract IEnumerable<IScreenObject> GetAllItems();
        /// <summary>
        /// Called from OnObjectUpdated with the published id; returning null removes that item from
        /// Items.
        /// </summary>
        protected abstract IScreenObject GetUpdatedItem(int itemId);

        /// <summary>
        /// Clears the list of selected items.
        /// </summary>
        public void Clear()
        {
            // IsChanged is cleared before the selection is emptied, so mChanged is not invoked.
            // Both views are refreshed because items hidden as selected become available again.
            IsChanged = false;
            SelectedItems.Clear();
            BaseThreadHelper.RefreshOnUIThread(ListSelectedItems, true);
            BaseThreadHelper.RefreshOnUIThread(ListItems, true);
        }

        /// <summary>
        /// Preselects the items whose ids are in the given list.
        /// </summary>
        public void Preselect(List<int> preselectedItemIds, bool isChanged = false)
        {
            // Ids not present in Items are ignored, and ClearAndAddRange replaces the whole
            // selection. Passing isChanged as true calls mChanged if the flag was false.
            IsChanged = isChanged;
            SelectedItems.ClearAndAddRange(Items.Where(i => preselectedItemIds.Contains(i.Id)).ToList());
            BaseThreadHelper.RefreshOnUIThread(ListSelectedItems, true);
            BaseThreadHelper.RefreshOnUIThread(ListItems, true);
        }
    }
}
