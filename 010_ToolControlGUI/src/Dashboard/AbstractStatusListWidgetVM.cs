using Database;
using Database.DisplayClasses;
using Database.Update;

using GuiShared;

using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

using ToolControlGUI.Shared;

using ToolControlOperations;

using ToolControlSystem;
using ToolControlSystem.Enums;

using Common;

namespace ToolControlGUI.Dashboard
{
    /// <summary>
    /// This class exists to support method refactoring of various dashboard widget view models.
    /// It's assumed the widget will display a list of alerted items with an optional list of issued 
    /// items for each row of the alert list, which will typically have a ListBox with a row for 
    /// each item in StatusItemsView. The user can click on a status row (to expand in the GUI), 
    /// which will fill in the AlertsView and IssuedItemsView collections.
    /// </summary>
    public abstract class AbstractStatusListWidgetVM : AbstractDashboardWidget
    {
        private bool mHideAllGoodObjects;
        private DashboardStatusDisplay mSelectedItem;
        private volatile bool mIgnoreSelectionChanged;
        private int mNumItemsWithAlerts;
        private int mNumItemsWithIssued;

        public abstract string TitleText { get; }

        /// <summary>
        /// This method may be called more than once on UI thread on each database refresh.
        /// </summary>
        protected abstract bool IsItemAllGood(DashboardStatusDisplay statusDisplay);

        public abstract bool ShowIssuedFromDeviceCount { get; }
        public abstract string AlertIndicatorToolTip { get; }
        public abstract string IssuedIndicatorToolTip { get; }

        protected abstract List<DashboardStatusDisplay> GetStatusList(IssuedToolTempDb issuedToolTemp);

        protected abstract List<AlertDisplay> GetAlertDisplayList(ToolStatusDb statusDb);

        /// <summary>
        /// This method will be called when a status row is selected and on each refresh.
        /// </summary>
        protected abstract List<DashboardIssuedToolDisplay> GetDashboardIssuedTools(IssuedToolDb issuedToolDb);

        public AbstractStatusListWidgetVM(
            IDisplayManagerInfo info,
            int? currentLocationIdOverride,
            ConditionLocations clearSelectedCommandLocation,
            bool showHideOkItemsControl)
            : base(info, currentLocationIdOverride)
        {
            // When the hide/show control is not offered, good items are always hidden.
            ShowHideItemsControl = showHideOkItemsControl;
            if (!ShowHideItemsControl)
            {
                mHideAllGoodObjects = true;
            }

            // Collections and their default views are created on the UI thread so WPF bindings can
            // use them; exceptions surface on the constructing thread.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                StatusItems = new ObservableCollectionRange<DashboardStatusDisplay>();
                StatusItemsView = CollectionViewSource.GetDefaultView(StatusItems);
                StatusItemsView.Filter = StatusViewFilter;

                AlertItems = new ObservableCollectionRange<AlertDisplay>();
                AlertsView = CollectionViewSource.GetDefaultView(AlertItems);
                AlertsView.Filter = AlertsViewFilter;

                IssuedItems = new ObservableCollectionRange<DashboardIssuedToolDisplay>();
                IssuedItemsView = CollectionViewSource.GetDefaultView(IssuedItems);
            });

            ClearSelectedCommand = new AdvancedCommand(
                info.ErrorHandlerFactory,
                clearSelectedCommandLocation,
                HandlerType.DisplayOverlay,
                true)
            {
                CanExecuteDelegate = (x) => { return true; },
                ExecuteDelegate = (x) => { ClearSelectedExecute(); }
            };
        }

        public override void Dispose()
        {
        }

        public bool ShowHideItemsControl { get; }

        public bool HideAllGoodObjects
        {
            get
            {
                return mHideAllGoodObjects;
            }
            set
            {
                if (mHideAllGoodObjects != value)
                {
                    mHideAllGoodObjects = value;
                    OnPropertyChanged("HideAllGoodObjects");
                    ThreadHelper.RefreshOnUIThread(StatusItemsView);
                }
            }
        }

        /// <summary>
        /// With hiding on, only items that are not all good pass; IsItemAllGood may be called many
        /// times per refresh.
        /// </summary>
        private bool StatusViewFilter(
            object item)
        {
            if (HideAllGoodObjects)
            {
                DashboardStatusDisplay obj = item as DashboardStatusDisplay;
                if (!IsItemAllGood(obj))
                {
                    return true;
                }

                return false;
            }

            return true;
        }

        public ObservableCollectionRange<DashboardStatusDisplay> StatusItems { get; private set; }

        public DashboardStatusDisplay SelectedStatusItem 
        {
            get
            {
                return mSelectedItem;
            }
            set
            {
                if(!mIgnoreSelectionChanged)
                {
                    mSelectedItem = value;
                    OnPropertyChanged("SelectedStatusItem");
                    ThreadHelper.RefreshOnUIThread(AlertsView);

                    // The issued-items query opens its own connection on a background task, since
                    // the setter runs on the UI thread without a connection of its own.
                    ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                    {
                        using (DbConnection connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                        {
                            connection.Open();

                            RefreshIssuedItems(connection);
                        }
                    });
                }
            }
        }
        public ICommand ClearSelectedCommand { get; }

        public ICollectionView StatusItemsView { get; private set; }
        public ICollectionView AlertsView { get; private set; }
        public ObservableCollectionRange<AlertDisplay> AlertItems { get; private set; }

        public ObservableCollectionRange<DashboardIssuedToolDisplay> IssuedItems { get; private set; }
        public ICollectionView IssuedItemsView { get; private set; }

        public int NumItemsWithAlerts
        {
            get
            {
                return mNumItemsWithAlerts;
            }
            private set
            {
                mNumItemsWithAlerts = value;
                OnPropertyChanged("NumItemsWithAlerts");
            }
        }

        public int NumItemsWithIssued
        {
            get
            {
                return mNumItemsWithIssued;
            }
            private set
            {
                mNumItemsWithIssued = value;
                OnPropertyChanged("NumItemsWithIssued");
            }
        }

        public override void Refresh(DbConnection dbConnection, IssuedToolTempDb issuedToolTemp)
        {
            DashboardStatusDisplay oldSelectedItem = mSelectedItem;
            // Suppresses the selection setter while the list is replaced, so clearing and
            // refilling StatusItems does not start a background issued-items query for a transient
            // selection.
            mIgnoreSelectionChanged = true;
            StatusItems.ClearAndAddRange(GetStatusList(issuedToolTemp));
            // The flag is cleared and the old selection restored only after the view refresh runs
            // on the UI thread; the row is matched by ObjectId because the list now holds new
            // objects, and a vanished row gives a null selection.
            ThreadHelper.RefreshOnUIThread(StatusItemsView, callback: () =>
            {
                mIgnoreSelectionChanged = false;
                if (oldSelectedItem != null)
                {
                    SelectedStatusItem = StatusItems.FirstOrDefault(si => si.ObjectId == oldSelectedItem.ObjectId);
                }
            });

            // Counts are taken over all status items, not only those the view filter shows.
            NumItemsWithAlerts = StatusItems.Count(si => si.AlertCount > 0);
            NumItemsWithIssued = StatusItems.Count(si => si.IssuedCount > 0);

            AlertItems.ClearAndAddRange(GetAlertDisplayList(new ToolStatusDb(dbConnection)));
            ThreadHelper.RefreshOnUIThread(AlertsView);

            // Issued items are reloaded on every refresh; with no selection the list is cleared.
            RefreshIssuedItems(dbConnection);
        }

        private void RefreshIssuedItems(DbConnection dbConnection)
        {
            // A null list is passed when nothing is selected, which ClearAndAddRange is expected
            // to treat as clearing.
            List<DashboardIssuedToolDisplay> values = mSelectedItem == null ? null : GetDashboardIssuedTools(new IssuedToolDb(dbConnection));
            IssuedItems.ClearAndAddRange(values);
            ThreadHelper.RefreshOnUIThread(IssuedItemsView);
        }

        private void ClearSelectedExecute()
        {
            SelectedStatusItem = null;
            ThreadHelper.RefreshOnUIThread(AlertsView);
        }

        private bool AlertsViewFilter(
            object item)
        {
            // With no selected row, every alert is shown.
            if(mSelectedItem == null)
            {
                return true;
            }

            // The reason we simply check the location may not be obvious: if one of the subclasses of this class contains
            // sub tools or carousel tools or the like, those sub-objects will have different object IDs than the subclass row
            // selected in the Dashboard UI. But attached sub objects and themselves will have the same device location ID.
            // NOTE that the class hierarchy here is being confused - the subclasses of this abstract class don't have child
            // tools, but the objects being displayed in those rows may have children.
            AlertDisplay ad = item as AlertDisplay;
            // A non-AlertDisplay row gets -1 and an empty selection -2, so neither sentinel can
            // match the other.
            int rowDeviceLocationId = item is AlertDisplay ? ad.DeviceLocationId : -1;
            int groupDeviceLocationId = mSelectedItem?.ObjectId ?? -2;

            return rowDeviceLocationId == groupDeviceLocationId;
        }
    }
}
