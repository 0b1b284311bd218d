/*
 * Backs an edit screen for the work-order white list, a flat list of strings. RefreshDisplay loads
 * the stored list into CollectionItems as NameId entries with sequential ids. Adds, deletes and
 * clears change only that local list and set IsChanged. SaveList sends the whole list of display
 * names to the service and then reloads. Filter text rebuilds a MultiTermFilter on a background
 * task and starts a one-shot timer that refreshes the view on the UI thread. Update events from
 * elsewhere reload the list unless local edits are pending, and Dispose drops the subscription and
 * the timer.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using Common;
using Common.EventAggregator.Events;
using Common.Timers;
using Database;
using Database.Getters;
using Database.Update;
using Database.Validators;
using GuiShared;
using static GuiShared.Events;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.WorkLocations
{
    internal class WorkOrderWhiteListManager : NotifyPropertyChangedBase, IBasicScreenNavigation
    {
        private readonly IDisplayManagerInfo mInfo;
        private OneShotTimer mFilterDelayTimer;

        private bool mIsChanged;
        protected MultiTermFilter mMultiFilter;
        private IScreenObject mSelectedScreenObject;
        /// <summary>
        /// Next id handed to a NameId. It is reset to 0 on every reload, so it counts the ids
        /// assigned since then, not the current number of items.
        /// </summary>
        private int mCurrentId;

        public WorkOrderWhiteListManager(IDisplayManagerInfo info)
        {
            {
                mInfo = info;

                // The collection and its default view are created on the UI thread; the view
                // filters through GetListViewFilter and sorts by DisplayName.
                ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(
                    () =>
                    {
                        CollectionItems = new ObservableCollectionRange<IScreenObject>();

                        ScreenObjectCollectionView = System.Windows.Data.CollectionViewSource.GetDefaultView(CollectionItems);
                        ScreenObjectCollectionView.Filter = GetListViewFilter;
                        ScreenObjectCollectionView.SortDescriptions.Add(new SortDescription("DisplayName", ListSortDirection.Ascending));
                    });

                var userHasPermissions = false;
                using (var sqlConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    sqlConnection.Open();
                    // Edit permission is checked once, at the root location, and the command
                    // delegates below reuse this captured value for the life of the screen.
                    userHasPermissions = new LocationTreeDb(sqlConnection).PermissionCheck(mInfo.CurrentEmployee.Id, EventLog.ROOT_LOCATION_ID, Permissions.LocationWorkEdit);
                }

                NewCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.GUI_WorkOrderWhitelist_BtnNewItem, HandlerType.DisplayOverlay_UI)
                {
                    CanExecuteDelegate = x => userHasPermissions,
                    ExecuteDelegate = x => AddNewItem()
                };

                // Clear discards local edits by reloading the stored list.
                ClearCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.GUI_WorkOrderWhitelist_BtnClear, HandlerType.DisplayOverlay_UI)
                {
                    CanExecuteDelegate = x => IsChanged,
                    ExecuteDelegate = x => RefreshDisplay()
                };

                DeleteCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.GUI_WorkOrderWhitelist_BtnDelete, HandlerType.DisplayOverlay_UI)
                {
                    CanExecuteDelegate = x => userHasPermissions && SelectedScreenObject != null,
                    ExecuteDelegate = x => DeleteItem()
                };

                SaveCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.GUI_WorkOrderWhitelist_BtnSave, HandlerType.DisplayOverlay_UI)
                {
                    CanExecuteDelegate = x => userHasPermissions && IsChanged,
                    ExecuteDelegate = x => SaveList()
                };

                ClearFilterTextCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.GUI_WorkOrderWhitelist_BtnClearFilter, HandlerType.DisplayOverlay_UI)
                {
                    CanExecuteDelegate = x => !string.IsNullOrEmpty(FilterText),
                    ExecuteDelegate = x => FilterText = null
                };

                // Restore is never enabled and does nothing.
                RestoreCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.GUI_WorkOrderWhitelist_BtnRestore, HandlerType.DisplayOverlay_UI)
                {
                    CanExecuteDelegate = x => false,
                    ExecuteDelegate = x => { }
                };

                // Import is allowed only with no unsaved edits; the importer is told whether the
                // list already has items.
                ImportCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.GUI_WorkOrderWhitelist_BtnImport, HandlerType.DisplayOverlay_UI)
                {
                    CanExecuteDelegate = x => !IsChanged,
                    ExecuteDelegate = x => ImportList()
                };

                // Enabled once at least one id has been assigned since the last reload.
                ClearVisibleItemsCommand = new AdvancedCommand(mInfo.ErrorHandlerFactory, ConditionLocations.GUI_WorkOrderWhitelist_BtnClearVisibleItems, HandlerType.DisplayOverlay_UI)
                {
                    CanExecuteDelegate = x => userHasPermissions && mCurrentId > 0,
                    ExecuteDelegate = x => ClearVisibleItemsFromList()
                };
            }

            // Each FilterText change calls Start on this timer, and the view refresh happens only
            // when it expires.
            mFilterDelayTimer = new OneShotTimer(OnFilterDelayTimerExpired, 1000);
            // Events arrive on a background thread; OnListUpdated moves the work to the UI thread.
            mInfo.EventManager.GetEvent<WorkOrderWhiteListUpdatedEvent>().Subscribe(OnListUpdated, ThreadOption.BackgroundThread);

            RefreshDisplay();
        }

        /// <summary>
        /// Stops reacting to list updates and releases the filter timer.
        /// </summary>
        public void Dispose()
        {
            mInfo.EventManager.GetEvent<WorkOrderWhiteListUpdatedEvent>().Unsubscribe(OnListUpdated);

            mFilterDelayTimer?.Dispose();
            mFilterDelayTimer = null;
        }

        private void OnFilterDelayTimerExpired()
        {
            var itemsView = ScreenObjectCollectionView;

            if (itemsView != null)
            {
                BaseThreadHelper.RefreshOnUIThread(itemsView, true, null);
            }
        }

        /// <summary>
        /// Only display names are sent; the NameId ids are local to this screen.
        /// </summary>
        private void SaveList()
        {
            var updatedLocationsList = new WcfWorkOrderWhiteListUpdate
            {
                WhiteList = CollectionItems.Select(ci => ci.DisplayName).ToArray()
            };

            // Cleared before sending and set back if the update throws, so a failed save keeps the
            // edits marked as unsaved while the exception propagates.
            IsChanged = false;
            try
            {
                new WorkOrderWhiteListGuiUpdater(updatedLocationsList).SendUpdateToService(mInfo);
            }
            catch (Exception)
            {
                IsChanged = true;
                throw;
            }

            // Reloads after a successful save so the display reflects what is stored.
            RefreshDisplay();
        }

        private void AddNewItem()
        {
            // The entered text is checked by validating the full list with it appended; on errors
            // an overlay is shown and the item is not added. Blank input is ignored.
            new TextGetterVM(mInfo, r => 
            {
                if (!string.IsNullOrWhiteSpace(r))
                {
                    var updatedLocationsList = new WcfWorkOrderWhiteListUpdate
                    {
                        WhiteList = CollectionItems.Select(ci => ci.DisplayName).Append(r).ToArray()
                    };

                    var errors = WcfWhiteListUpdateValidator.Validate(updatedLocationsList);
                    if (errors.Count > 0)
                    {
                        new ErrorMessageOverlayVM(new ToolControlValidationException(ConditionLocations.GUI_WorkOrderWhitelist_BtnNewItem, errors), mInfo).Launch();
                        return;
                    }

                    // The post-increment gives the new item the next free id.
                    CollectionItems.Add(new NameId(mCurrentId++, r));
                    IsChanged = true;
                }
            }, string.Empty, GUIStrings.EnterWorkOrder, null, 50);
        }

        private void DeleteItem()
        {
            // IsChanged is set only when an item was actually removed.
            if (SelectedScreenObject != null)
            {
                if (CollectionItems.Remove(SelectedScreenObject))
                {
                    IsChanged = true;
                }
            }
        }

        private void ImportList()
        {
            new WorkOrderWhiteListImporter(mInfo, CollectionItems.Any()).StartImportProcessWithPermissionsCheck();
        }

        private void ClearVisibleItemsFromList()
        {
            new DialogOverlayVM(GUIStrings.AreYouSureClearAllVisibleItems, mInfo, r =>
            {
                if (r)
                {
                    // Keeps the items the filter hides, so the visible ones are the ones removed.
                    // Example: after a reload of 5 items with 2 matching the filter, 3 remain, 3
                    // differs from 5, and the list is replaced.
                    var left = CollectionItems.ToList().Where(i => !GetListViewFilter(i)).ToList();
                    if (left.Count != mCurrentId)
                    {
                        CollectionItems.ClearAndAddRange(left);
                        IsChanged = true;
                    }
                }
            }, GUIStrings.Clear, GUIStrings.Cancel).Launch();
        }

        public bool DisableInternalNavigationIfChanged => false;

        public ObservableCollectionRange<IScreenObject> CollectionItems { get; private set; }

        /// <summary>
        /// Raises a change notification only when the value actually changes.
        /// </summary>
        public bool IsChanged
        {
            get { return mIsChanged; }
            set
            {
                if (mIsChanged != value)
                {
                    mIsChanged = value;
                    OnPropertyChanged(nameof(IsChanged));
                }
            }
        }

        public bool AllowToggleShowDeactivated => false;

        /// <summary>
        /// Deactivated items are never shown here; the setter ignores its value.
        /// </summary>
        public bool ShowDeactivated
        {
            get => false;
            set { }
        }

        public bool SupportsSearch => true;

        public bool FilterTextDisabled => false;

        private string mFilterText = string.Empty;

        /// <summary>
        /// The setter stores and announces the text right away, then rebuilds the filter and starts
        /// the delay timer on a background task.
        /// </summary>
        public string FilterText
        {
            get { return mFilterText; }
            set
            {
                mFilterText = value;
                OnPropertyChanged(nameof(FilterText));
                ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                {
                    MultiFilterUpdate();
                    FilterTextChanged(value);
                });
            }
        }

        /// <summary>
        /// Builds the filter on first use and refreshes it with the current mFilterText afterwards.
        /// Until then mMultiFilter is null and every item passes GetListViewFilter.
        /// </summary>
        private void MultiFilterUpdate()
        {
            if (mMultiFilter == null)
            {
                mMultiFilter = new MultiTermFilter(mFilterText);
            }
            else
            {
                mMultiFilter.Refresh(mFilterText);
            }
        }

        protected virtual void FilterTextChanged(string newText)
        {
            mFilterDelayTimer.Start();
        }

        public List<string> FilterDropDownChoices => null;

        public int SelectedFilterChoiceIndex { get; set; }

        public IScreenObject SelectedScreenObject
        {
            get => mSelectedScreenObject;
            set
            {
                mSelectedScreenObject = value;
                OnPropertyChanged(nameof(SelectedScreenObject));
            }
        }

        public System.Windows.Input.ICommand ClearFilterTextCommand { get; }

        public System.Windows.Input.ICommand SaveCommand { get; }

        public System.Windows.Input.ICommand ClearCommand { get; }
        public System.Windows.Input.ICommand NewCommand { get; }

        public System.Windows.Input.ICommand DeleteCommand { get; }

        public System.Windows.Input.ICommand RestoreCommand { get; }

        public System.Windows.Input.ICommand ImportCommand { get; }

        public System.Windows.Input.ICommand ClearVisibleItemsCommand { get; }


        public System.ComponentModel.ICollectionView ScreenObjectCollectionView { get; set; }

        public void ExecuteHotLink(HotLinkNavigationInfo hotLink) { }

        public bool ScrollNextChange { get; set; }

        /// <summary>
        /// Ids restart at 0, so three stored entries get ids 0, 1 and 2 and leave mCurrentId at 3;
        /// the reload also clears IsChanged.
        /// </summary>
        private void RefreshDisplay()
        {
            mCurrentId = 0;
            List<string> list;
            using (var sqlConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                sqlConnection.Open();
                list = new WorkOrderWhiteListGetter(sqlConnection).GetAll();
            }

            CollectionItems.ClearAndAddRange(list.Select(i => new NameId(mCurrentId++, i)).Cast<IScreenObject>().ToList());

            IsChanged = false;
        }

        /// <summary>
        /// When local edits are pending, a message is shown and the local list is kept; otherwise
        /// the stored list is reloaded.
        /// </summary>
        private void OnListUpdated(int updateArg)
        {
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(
                () =>
                {
                    if (IsChanged)
                    {
                        new MessageOverlayVM(GUIStrings.UpdateWhileEditingLoseChanges, mInfo).Launch();
                    }
                    else
                    {
                        RefreshDisplay();
                    }
                });
        }

        /// <summary>
        /// Items that are not IScreenObject are always hidden; others are shown when there is no
        /// filter yet or when the filter matches their DisplayName.
        /// </summary>
        private bool GetListViewFilter(object item)
        {
            if (item is IScreenObject x)
            {
                return mMultiFilter?.IsMatch(x.DisplayName) ?? true;
            }

            return false;
        }
    }
}
