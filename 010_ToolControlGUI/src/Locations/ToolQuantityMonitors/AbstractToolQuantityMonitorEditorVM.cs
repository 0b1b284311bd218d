/*
 * Shows an editable grid of tool quantity monitors for a selected item, and subclasses supply the
 * rows and the add flow. ChangeSelection or CreateNew calls Refresh, which loads rows through
 * GetItems and fills in part number, description, units and location path from the database, using
 * caches kept per instance. Refresh then rebuilds a sorted, filtered view on the UI thread. The
 * add, edit and delete commands open overlays or call Delete on a row, then raise Changed and
 * refresh the filter. GetUpdate later collects the rows whose IsChanged is set.
 */
using Common;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Locations.ToolQuantityMonitors
{
    public abstract class AbstractToolQuantityMonitorEditorVM : AbstractFilteredDataGridColumns, IObjectEditorSubUI, IDisposable
    {
        public AbstractToolQuantityMonitorEditorVM(IDisplayManagerInfo info) : base(info)
        {
            // The backing collection is built on the UI thread, and Refresh refills it later
            // instead of replacing it.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mQuantityMonitors = new ObservableCollectionRange<WcfToolQuantityMonitor>();
            });

            // Starts hidden, because -1 fails the non-negative check in RefreshShow.
            RefreshShow(-1);

            // Whether Add can run is left to the subclass, behind the locations tab condition.
            AddCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AdminToolControlLocationsTabCommand, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = (x) => AddCommandCanExecute(),
                ExecuteDelegate = (x) => AddCommandExecute(),
            };
            // The command parameter is the grid row, so a null row gives a null LocationID and
            // CanExecute returns false.
            EditCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AdminToolQuantityMonitorEditCommand, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = (x) => EditOrDeleteCommandCanExecute(((WcfToolQuantityMonitor)x)?.LocationID),
                ExecuteDelegate = (x) => EditCommandExecute((WcfToolQuantityMonitor)x),
            };
            DeleteCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.AdminToolQuantityMonitorDeleteCommand, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = (x) => EditOrDeleteCommandCanExecute(((WcfToolQuantityMonitor)x)?.LocationID),
                ExecuteDelegate = (x) => DeleteCommandExecute((WcfToolQuantityMonitor)x),
            };
        }

        protected abstract void AddCommandExecute();

        protected abstract bool AddCommandCanExecute();

        public ICollectionView QuantityMonitorView { get; private set; }

        private CollectionViewSource mQuantityMonitorCollection;

        private ObservableCollectionRange<WcfToolQuantityMonitor> mQuantityMonitors;

        protected int mSelectedId = -1;

        private bool mShow;

        public bool Show
        {
            get => mShow;
            set
            {
                mShow = value;
                OnPropertyChanged(nameof(Show));
            }
        }

        protected abstract List<WcfToolQuantityMonitor> GetItems(int id);

        private void RefreshShow(int selectedId)
        {
            // Shown only when a service interface exists and the id is non-negative, so
            // CreateNew's -1 hides the grid.
            Show = mInfo.ServiceInterface != null && selectedId >= 0;
        }

        public virtual bool ShowMasterToolColumns { get; } = true;

        public ICommand AddCommand { get; }

        protected void OnNewSelectionPicked(int? locationId, int? masterToolId)
        {
            // Subclasses pass nulls when the picker is dismissed.
            if (masterToolId == null || locationId == null)
            {
                Log.Write("Cancelled by user");
                return;
            }

            var qtyMonitor = new WcfToolQuantityMonitor
            {
                LocationID = locationId.Value,
                MasterToolID = masterToolId.Value
            };
            // Names are loaded before the duplicate check so the error message can show the part
            // number and path.
            LoadDisplayName(qtyMonitor);
            // The check covers every row, including ones with IsDeleted set, because the filter
            // only hides those rows from view.
            if (mQuantityMonitors.Any(qm => qm.LocationID == locationId && qm.MasterToolID == masterToolId))
            {
                //Error to tell user this already exists
                new MessageOverlayVM(GUIStrings.Invalid + ": " +
                        qtyMonitor.PartNumber + " (" +
                        qtyMonitor.LocationPath + ") " + "\n" +
                        GUIStrings.AlreadyInUse, mInfo).Launch();
            }
            else
            {
                // The row is added only from the overlay's completion callback, not here.
                new ToolQuantityMonitorOverlayVM(mInfo, qtyMonitor, wasCancelled => OnNewComplete(qtyMonitor, wasCancelled)
                    ).Launch();
            }
        }

        protected void OnNewComplete(WcfToolQuantityMonitor item, bool wasCancelled)
        {
            // A new row is kept only if the overlay was not cancelled and did not delete the item.
            if (!item.IsDeleted && !wasCancelled)
            {
                mQuantityMonitors.Add(item);
                Changed?.Invoke();
                OnFilterRefresh();
            }
            else
            {
                Log.Write("User cancelled");
            }
        }

        public ICommand EditCommand { get; }

        private void EditCommandExecute(WcfToolQuantityMonitor item)
        {
            new ToolQuantityMonitorOverlayVM(mInfo, item, OnEditComplete).Launch();
        }

        private void OnEditComplete(bool wasCancelled)
        {
            // The edited row is already in the collection, so only the notification and a view
            // refresh are needed.
            if (!wasCancelled)
            {
                Changed?.Invoke();
                OnFilterRefresh();
            }
        }

        public ICommand DeleteCommand { get; }

        private void DeleteCommandExecute(WcfToolQuantityMonitor qtyMonitor)
        {
            // The row stays in the collection, and the view's Filter hides it once IsDeleted is
            // set.
            qtyMonitor.Delete();
            Changed?.Invoke();
            OnFilterRefresh();
        }

        protected bool EditOrDeleteCommandCanExecute(int? locationId)
        {
            if (locationId == null)
            {
                return false;
            }
            // Opens a fresh connection on each call, and WPF can query CanExecute often. The
            // result is the current employee's Modify permission on the location.
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                return new LocationTreeDb(dbConnection).PermissionCheck(
                    mInfo.CurrentEmployee.Id,
                    locationId.Value,
                    Permissions.Modify);
            }
        }

        /// <summary>
        /// Location paths are cached by LocationID for the life of this instance and are never
        /// cleared here.
        /// </summary>
        private readonly Dictionary<int, string> mLocationPaths = new Dictionary<int, string>();

        /// <summary>
        /// Part number and description are cached by MasterToolID.
        /// </summary>
        private readonly Dictionary<int, Tuple<string, string>> mMasterToolInfo = new Dictionary<int, Tuple<string, string>>();

        /// <summary>
        /// Cached by MasterToolID, storing null when the master tool has no issue unit.
        /// </summary>
        private readonly Dictionary<int, string> mUnits = new Dictionary<int, string>();

        private Predicate<object> Filter
        {
            get
            {
                // Deleted rows are always hidden, whatever the inherited column filter says.
                return item => !((WcfToolQuantityMonitor)item).IsDeleted && FilterPredicate(item);
            }
        }

        /// <summary>
        /// Rows are fetched and named on the calling thread, and only the view rebuild moves to the
        /// UI thread.
        /// </summary>
        private void Refresh(int id)
        {
            RefreshShow(id);
            List<WcfToolQuantityMonitor> items;
            if(id >= 0 && Show)
            {
                items = GetItems(id);
                LoadDisplayNames(items);
            }
            else
            {
                items = new List<WcfToolQuantityMonitor>();
            }

            // Refilling in place keeps the same collection that the new CollectionViewSource
            // wraps.
            mQuantityMonitors.ClearAndAddRange(items);

            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                // Captures the first sort of the old view before it is replaced. This is null on
                // the first refresh.
                var sortOption = QuantityMonitorView?.SortDescriptions.FirstOrDefault();
                mQuantityMonitorCollection = new CollectionViewSource
                {
                    Source = mQuantityMonitors,
                };
                QuantityMonitorView = mQuantityMonitorCollection.View;
                QuantityMonitorView.Filter = Filter;
                OnPropertyChanged(nameof(QuantityMonitorView));
                if (sortOption != null)
                {
                    QuantityMonitorView.SortDescriptions.Add(sortOption.Value);
                }
                else
                {
                    // With no earlier sort, rows are ordered by PartNumber ascending.
                    QuantityMonitorView.SortDescriptions.Add(new SortDescription(nameof(WcfToolQuantityMonitor.PartNumber), ListSortDirection.Ascending));
                }
            });
        }

        private void LoadDisplayName(WcfToolQuantityMonitor item)
        {
            LoadDisplayNames(new List<WcfToolQuantityMonitor>() { item });
        }

        /// <summary>
        /// One connection serves the whole batch, and the caches cut repeat queries. For example,
        /// ten rows sharing one master tool cause one master tool lookup and at most one unit
        /// lookup.
        /// </summary>
        private void LoadDisplayNames(List<WcfToolQuantityMonitor> items)
        {
            using (var dbCon = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbCon.Open();

                var locTreeDb = new LocationTreeDb(dbCon);

                var masterToolGetter = new WcfMasterToolGetter(dbCon, mInfo.UserDefinedFieldCache);
                var unitGetter = new WcfUnitGetter(dbCon);

                foreach(var qtyMonitor in items)
                {
                    if(!mLocationPaths.TryGetValue(qtyMonitor.LocationID, out var path))
                    {
                        // The path is built relative to the user's current location.
                        path = locTreeDb.GetLocationPath(qtyMonitor.LocationID, mInfo.CurrentLocation.Id);
                        mLocationPaths.Add(qtyMonitor.LocationID, path);
                    }
                    qtyMonitor.LocationPath = path;
                    if(!mMasterToolInfo.TryGetValue(qtyMonitor.MasterToolID, out var masterToolInfo))
                    {
                        var masterTool = masterToolGetter.GetByPrimaryKey(qtyMonitor.MasterToolID);
                        masterToolInfo = new Tuple<string, string>(masterTool.PartNumber, masterTool.Description);
                        mMasterToolInfo.Add(qtyMonitor.MasterToolID, masterToolInfo);
                        // mUnits is filled alongside mMasterToolInfo, so the indexer below finds
                        // the key for a tool that was cached here.
                        if (masterTool.IssueUnit != null)
                        {
                            var unit = unitGetter.GetByPrimaryKey(masterTool.IssueUnit.Value);
                            mUnits.Add(qtyMonitor.MasterToolID, unit.DisplayName);
                        }
                        else
                        {
                            mUnits.Add(qtyMonitor.MasterToolID, null);
                        }
                    }
                    qtyMonitor.PartNumber = masterToolInfo.Item1;
                    qtyMonitor.Description = masterToolInfo.Item2;
                    qtyMonitor.Units = mUnits[qtyMonitor.MasterToolID];
                }
            }
        }

        public WcfToolQuantityMonitor[] GetUpdate()
        {
            // Rows that were deleted but changed are included, since this reads the raw collection
            // rather than the filtered view.
            var ret = mQuantityMonitors.Where(m => m.IsChanged).ToArray();
            if(ret.Length == 0)
            {
                // Returns null instead of an empty array when nothing has changed.
                return null;
            }
            return ret;
        }

        public event Action Changed;

        public event Action ConflictingUpdate;

        public virtual void ChangeSelection(int id, bool[] permissions)
        {
            Refresh(id);
        }


        /// <summary>
        /// locationId is ignored, and Refresh(-1) empties and hides the grid.
        /// </summary>
        public virtual void CreateNew(int locationId, bool[] permissions)
        {
            Refresh(-1);
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        protected override void OnFilterRefresh()
        {
            // Re-applies Filter and sort on the UI thread after the rows change.
            ThreadHelper.RefreshOnUIThread(QuantityMonitorView);
        }
    }
}
