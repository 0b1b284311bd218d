/*
 * Holds a report filter for one column that lets the user pick values from a list and turns the
 * picks into a display string, a SQL clause and matching SQL parameters. RefreshSelectedItemsList
 * builds the commands and loads the candidate values for FilterColumn from the database or from an
 * enum. On the UI thread it then wraps those values and the selected set in collection views
 * sorted by name. Typing into FilterText starts a one-second delay, after which the candidate view
 * is re-filtered by a case-insensitive substring match on each item's DisplayName. The toggle
 * commands add or remove items in SelectedItems by Id on a background task and report through
 * OnIsChangedCallback whether the filter is active. GetSqlFilterString and GetFilterParameters
 * both number parameters by position in SelectedItems, so they must be called on the same,
 * unchanged selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Windows.Data;
using System.Windows.Input;
using Common;
using Common.Timers;
using Database;
using Database.Getters;
using Database.Update;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlReports.Nodes
{
    /// <summary>
    /// Of this class's own members, only FilterColumn, SelectedItems and FilterStringColumn are
    /// data members. The candidate list, views, commands and timer are not serialized, so a
    /// deserialized instance has none of them until RefreshSelectedItemsList runs with
    /// recreateSelectedItems false.
    /// </summary>
    [DataContract]
    public class ReportListFilter : ReportFilterInfo, INotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Candidate values for FilterColumn, replaced as a whole on each refresh; ListItems is the
        /// default collection view over this list.
        /// </summary>
        private List<ReportFilterItem> mItems;
        private ICollectionView mListItems;
        public ICollectionView ListItems
        {
            get
            {
                return mListItems;
            }
            set
            {
                if (value != mListItems)
                {
                    mListItems = value;
                    OnPropertyChanged(nameof(ListItems));
                }
            }
        }

        /// <summary>
        /// The user's picks; the toggle methods keep them unique by Id, since the collection itself
        /// does not check for duplicates.
        /// </summary>
        private ObservableCollectionRange<ReportFilterItem> mSelectedItems;
        [DataMember]
        public ObservableCollectionRange<ReportFilterItem> SelectedItems
        {
            get
            {
                return mSelectedItems;
            }
            set
            {
                if (value != mSelectedItems)
                {
                    mSelectedItems = value;
                    OnPropertyChanged(nameof(SelectedItems));
                }
            }
        }

        private ICollectionView mListSelectedItems;
        public ICollectionView ListSelectedItems
        {
            get
            {
                return mListSelectedItems;
            }
            set
            {
                if (value != mListSelectedItems)
                {
                    mListSelectedItems = value;
                    OnPropertyChanged(nameof(ListSelectedItems));
                }
            }
        }

        private string mFilterText;
        /// <summary>
        /// Created lazily on the first FilterText change and disposed and nulled when it fires, so
        /// a burst of changes within the delay shares one timer.
        /// </summary>
        private OneShotTimer mFilterDelayTimer;
        public string FilterText
        {
            get
            {
                return mFilterText;
            }
            set
            {
                mFilterText = value;

                OnPropertyChanged(nameof(FilterText));

                if (mFilterDelayTimer == null)
                {
                    mFilterDelayTimer = new OneShotTimer(OnFilterDelayTimerExpired, 1000);
                }
                    
                // Start is called again on each change, so the list refresh is meant to wait until
                // changes stop for 1000 ms.
                mFilterDelayTimer.Start();
            }
        }

        /// <summary>
        /// Runs when the delay ends; ListItems is null if the lists were never built, which the
        /// null-conditional call allows for.
        /// </summary>
        private void OnFilterDelayTimerExpired()
        {
            mFilterDelayTimer.Dispose();
            mFilterDelayTimer = null;
            // Refreshing the view re-runs ReportListBoxFilter over every candidate with the
            // current FilterText.
            ListItems?.RefreshOnUIThread();
        }

        [DataMember]
        public ReportHeadersEnum FilterColumn { get; set; }

        /// <summary>
        /// Marked obsolete as an error so no code can read or write it, while the DataMember
        /// attribute keeps it in the data contract.
        /// </summary>
        [DataMember]
        [Obsolete("Maintain property for backwards compatibility of serialization", true)]
        public ReportHeadersEnum FilterStringColumn { get; set; }

        private bool mShowPopUp;
        public bool ShowPopUp
        {
            get
            {
                return mShowPopUp;
            }
            set
            {
                if (value != mShowPopUp)
                {
                    mShowPopUp = value;
                    OnPropertyChanged(nameof(ShowPopUp));
                }
            }
        }

        #endregion

        /// <summary>
        /// With enableUiFeatures false only FilterColumn is set, so the lists, views and commands
        /// stay null until RefreshSelectedItemsList is called.
        /// </summary>
        public ReportListFilter(ReportHeadersEnum filterColumn, WcfReportRequestData request, bool enableUiFeatures) : base()
        {
            FilterColumn = filterColumn;
            if (enableUiFeatures)
            {
                RefreshSelectedItemsList(request.DbConnectionString, recreateSelectedItems: true);
            }
        }

        // Parameterless constructor is needed for serialization
        // ReSharper disable once UnusedMember.Local
        private ReportListFilter() : base() 
        { }

        /// <summary>
        /// Called on every refresh, so the commands are replaced each time; their can-execute check
        /// always returns true.
        /// </summary>
        private void SetupCommands()
        {
            ToggleItemCommand = new SimpleCommand
            {
                CanExecuteDelegate = o => ToggleItemCanExecute(),
                ExecuteDelegate = (x) =>
                {
                    ToggleItemExecute(x);
                }
            };

            ToggleSelectedItemCommand = new SimpleCommand
            {
                CanExecuteDelegate = o => ToggleItemCanExecute(),
                ExecuteDelegate = (x) =>
                {
                    ToggleSelectedItemExecute(x);
                }
            };
        }

        /// <summary>
        /// Returns an empty list after logging when the column has no source of values.
        /// </summary>
        private List<ReportFilterItem> GetFilterItems(System.Data.Common.DbConnectionStringBuilder dbConnectionString)
        {
            List<ReportFilterItem> filterItemList = new List<ReportFilterItem>();

            switch (FilterColumn)
            {
                case ReportHeadersEnum.GroupName:
                    List<WcfGroup> groups;
                    // Each database-backed case opens its own connection and disposes it before
                    // mapping the rows to filter items.
                    using (var dbConnection = DalFactory.GetDbConnection(dbConnectionString))
                    {
                        dbConnection.Open();
                        groups = new WcfGroupGetter(dbConnection).GetAll();
                    }
                    // Deactivated groups are left out of the choices.
                    filterItemList.AddRange(groups.Where(g => !g.Deactivated).Select(g => new ReportFilterItem(g.Id, g.DisplayName)));
                    break;
                case ReportHeadersEnum.IssueBehavior:
                case ReportHeadersEnum.DefaultToolIssueBehavior:
                    // Enum-backed cases use each enum value's integer as Id and its TypeConverter
                    // text in the current UI culture as DisplayName, so a value whose integer is 2
                    // becomes an item with Id 2 and its converted name.
                    var issueBehaviorConverter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(IssueBehavior));
                    filterItemList = new List<ReportFilterItem>();
                    foreach (var _ibVal in Enum.GetValues(typeof(IssueBehavior)))
                    {
                        filterItemList.Add(new ReportFilterItem((int)_ibVal, issueBehaviorConverter.ConvertToString(null, System.Globalization.CultureInfo.CurrentUICulture, _ibVal)));
                    }
                    break;
                case ReportHeadersEnum.AffectedDisplayName:
                case ReportHeadersEnum.TipOriginatorDisplayName:
                case ReportHeadersEnum.ResponsibleDisplayName: 
                case ReportHeadersEnum.TipDestEmployeeDisplayName:
                case ReportHeadersEnum.DisplayName:
                case ReportHeadersEnum.TipResponsibleDisplayName:
                case ReportHeadersEnum.PersonalToolOwnerDisplayName:
                    List<WcfEmployee> employees;
                    using (var dbConnection = DalFactory.GetDbConnection(dbConnectionString))
                    {
                        dbConnection.Open();
                        employees = new EmployeeDb(dbConnection, false).GetListOfAll();
                    }
                    filterItemList.AddRange(employees.Select(x => new ReportFilterItem(x.Id, x.DisplayName)));
                    break;
                case ReportHeadersEnum.EventAction:
                    var logActionConverter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(LogActions));
                    foreach (var _laVal in Enum.GetValues(typeof(LogActions)))
                    {
                        filterItemList.Add(new ReportFilterItem((int)_laVal, logActionConverter.ConvertToString(null, System.Globalization.CultureInfo.CurrentUICulture, _laVal)));
                    }
                    break;
                case ReportHeadersEnum.MaintenanceType:
                    List<WcfMaintenanceType> mTypes;
                    using (var dbConnection = DalFactory.GetDbConnection(dbConnectionString))
                    {
                        dbConnection.Open();
                        mTypes = new WcfMaintenanceTypeGetter(dbConnection).GetAll();
                    }
                    filterItemList.AddRange(mTypes.Select(x => new ReportFilterItem(x.Id, x.DisplayName)));
                    break;
                case ReportHeadersEnum.StatusName:
                case ReportHeadersEnum.TipStatusName:
                    List<WcfStatusType> statuses;
                    using (var dbConnection = DalFactory.GetDbConnection(dbConnectionString))
                    {
                        dbConnection.Open();
                        statuses = new WcfStatusTypeGetter(dbConnection).GetAll();
                    }
                    // The two status columns share one load; TipStatusName keeps only statuses
                    // whose Id, cast to ToolStatuses, is a tool process status.
                    if (FilterColumn == ReportHeadersEnum.TipStatusName)
                    {
                        filterItemList.AddRange(statuses.Where(st => ((ToolStatuses) st.Id).IsToolProcessStatus()).Select(x => new ReportFilterItem(x.Id, x.DisplayName)));
                    }
                    else
                    {
                        filterItemList.AddRange(statuses.Select(x => new ReportFilterItem(x.Id, x.DisplayName)));
                    }
                    break;
                case ReportHeadersEnum.NotificationsAllStatuses:
                case ReportHeadersEnum.NotificationsAlerts:
                case ReportHeadersEnum.NotificationsSendEmail:
                case ReportHeadersEnum.NotificationsSendText:

                    // Boolean columns offer two fixed items, and their Ids 0 and 1 are what the
                    // SQL clause compares with the column value.
                    filterItemList.Add(new ReportFilterItem(0, GUIStrings.False));
                    filterItemList.Add(new ReportFilterItem(1, GUIStrings.True));
                    break;
                case ReportHeadersEnum.Device:
                    using (var dbConnection = DalFactory.GetDbConnection(dbConnectionString))
                    {
                        dbConnection.Open();
                        var allLocations = new WcfLocationGetter(dbConnection).GetAll();
                        // Only locations whose type is a device are offered, and they are shown by
                        // Name rather than by a display name.
                        var toolLocations = allLocations.Where(x => x.LocationType.IsDevice()).ToList();
                        filterItemList.AddRange(toolLocations.Select(x => new ReportFilterItem(x.Id, x.Name)));
                       
                    }
                    break;
                case ReportHeadersEnum.BatteryState:
                    var batteryStateConverter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(BatteryState));
                    filterItemList = new List<ReportFilterItem>();
                    foreach (var _batteryVal in Enum.GetValues(typeof(BatteryState)))
                    {
                        filterItemList.Add(new ReportFilterItem((int)_batteryVal, batteryStateConverter.ConvertToString(null, System.Globalization.CultureInfo.CurrentUICulture, _batteryVal)));
                    }
                    break;
                case ReportHeadersEnum.PendingUpdateType:
                    var pendingUpdateTypeEnumConverter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(PendingUpdateTypes));
                    filterItemList = new List<ReportFilterItem>();
                    foreach (var _putVal in Enum.GetValues(typeof(PendingUpdateTypes)))
                    {
                        filterItemList.Add(new ReportFilterItem((int)_putVal, pendingUpdateTypeEnumConverter.ConvertToString(null, System.Globalization.CultureInfo.CurrentUICulture, _putVal)));
                    }
                    break;
                case ReportHeadersEnum.ReportsType:
                    var reportTypeEnumConverter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(ReportTypes));
                    filterItemList = new List<ReportFilterItem>();
                    foreach (var _reportType in Enum.GetValues(typeof(ReportTypes)))
                    {
                        filterItemList.Add(new ReportFilterItem((int)_reportType, reportTypeEnumConverter.ConvertToString(null, System.Globalization.CultureInfo.CurrentUICulture, _reportType)));
                    }
                    break;
                case ReportHeadersEnum.LocationType:
                    var locationTypeEnumConverter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(LocationTypes));
                    filterItemList = new List<ReportFilterItem>();
                    foreach (var _locationType in Enum.GetValues(typeof(LocationTypes)))
                    {
                        filterItemList.Add(new ReportFilterItem((int)_locationType, locationTypeEnumConverter.ConvertToString(null, System.Globalization.CultureInfo.CurrentUICulture, _locationType)));
                    }
                    break;
                default:
                    Log.Write($"ReportListFilter got an unexpected column type: {FilterColumn}");
                    break;
            }

            return filterItemList;
        }
        /// <summary>
        /// The database read runs on the calling thread. Only building the lists and views runs on
        /// the UI thread, and exceptions from that delegate are raised on the caller.
        /// </summary>
        public void RefreshSelectedItemsList(System.Data.Common.DbConnectionStringBuilder dbConnectionString, bool recreateSelectedItems = false)
        {
            SetupCommands();
            var items = GetFilterItems(dbConnectionString);

            BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(
                delegate
                {
                    mItems = new List<ReportFilterItem>(items);
                    ListItems = CollectionViewSource.GetDefaultView(mItems);
                    // Attaching the predicate here means each later Refresh of ListItems applies
                    // FilterText.
                    mListItems.Filter = ReportListBoxFilter;
                    ListItems.SortDescriptions.Add(new SortDescription(nameof(ReportFilterItem.DisplayName), ListSortDirection.Ascending));

                    // When recreateSelectedItems is false the existing SelectedItems, such as one
                    // restored by deserialization, is kept; it must not be null because its
                    // default view is taken next.
                    if (recreateSelectedItems)
                    {
                        SelectedItems = new ObservableCollectionRange<ReportFilterItem>();
                    }
                    ListSelectedItems = CollectionViewSource.GetDefaultView(mSelectedItems);
                    ListSelectedItems.SortDescriptions.Add(new SortDescription(nameof(ReportFilterItem.DisplayName), ListSortDirection.Ascending));
                });
        }

        private bool ToggleItemCanExecute()
        {
            return true;
        }
        /// <summary>
        /// Adds the item only if no selected item has the same Id, then clears the search text and
        /// closes the popup. The callback always receives true, because the item is selected either
        /// way.
        /// </summary>
        private void ToggleItemExecute(object o)
        {
            Log.Write("User Input");
            var finalSelItem = o as ReportFilterItem;
            if (finalSelItem == null)
            {
                return;
            }

            // The work runs as a background task whose exceptions are logged, so the command
            // handler returns before the selection changes.
            BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(
                delegate
                {
                    if (!SelectedItems.Any(si => si.Id == finalSelItem.Id))
                    {
                        SelectedItems.Add(finalSelItem);
                        BaseThreadHelper.RefreshOnUIThread(ListSelectedItems);
                    }
                    else
                    {
                        // Item already selected, don't refresh list
                    }
                    OnIsChangedCallback?.Invoke(true);
                    // Clearing the text also restarts the refresh delay, so the full candidate
                    // list returns once it fires.
                    FilterText = string.Empty;
                    ShowPopUp = false;
                });
        }

        /// <summary>
        /// Synchronous version of ToggleItemExecute. With invokeCallback false the selection
        /// changes without notifying OnIsChangedCallback; otherwise it reports whether any pick
        /// exists.
        /// </summary>
        public void ToggleItem(ReportFilterItem item, bool invokeCallback)
        {
            if (!SelectedItems.Any(si => si.Id == item.Id))
            {
                SelectedItems.Add(item);
                BaseThreadHelper.RefreshOnUIThread(ListSelectedItems);
            }

            if (invokeCallback)
            {
                OnIsChangedCallback?.Invoke(SelectedItems.Count > 0);
            }
            FilterText = string.Empty;
            ShowPopUp = false;
        }

        /// <summary>
        /// Removes the clicked item from the selection and reports whether any picks remain, so
        /// removing the last one passes false. Unlike selecting, this leaves FilterText unchanged.
        /// </summary>
        private void ToggleSelectedItemExecute(object o)
        {
            Log.Write("User Input");
            var finalSiSelItem = o as ReportFilterItem;
            if (finalSiSelItem == null)
            {
                return;
            }

            BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(
                delegate
                {
                    if (SelectedItems.Any(si => si.Id == finalSiSelItem.Id))
                    {
                        SelectedItems.Remove(finalSiSelItem);
                        BaseThreadHelper.RefreshOnUIThread(ListSelectedItems);
                    }
                    else
                    {
                        // Deselected item not in selected, don't refresh list
                    }
                    OnIsChangedCallback?.Invoke(SelectedItems.Count > 0);
                    ShowPopUp = false;
                });
        }

        public ICommand ToggleItemCommand { get; set; }

        public ICommand ToggleSelectedItemCommand { get; set; }

        /// <summary>
        /// An empty or null FilterText keeps every item. Otherwise an item stays when its ToString,
        /// which is the DisplayName, contains the text ignoring case, so "dri" keeps "Drill".
        /// </summary>
        private bool ReportListBoxFilter(object item)
        {
            if (string.IsNullOrEmpty(FilterText))
            {
                return true;
            }

            return item.ToString().Contains(FilterText, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns null when nothing is selected; otherwise, for "Status" with picks Broken and
        /// Lost, it returns "Status = Broken, Lost" in selection order.
        /// </summary>
        public override string GetFilterByString(string columnDisplayName)
        {
            if (SelectedItems.Count == 0)
            {
                return null;
            }

            return columnDisplayName + " = " + string.Join(", ", SelectedItems.Select(i => i.DisplayName));
        }

        /// <summary>
        /// Avoiding creating a separate filter for each column that uses an ID that corresponds to a friendly value, such as WorkCenterId and WorkCenterName
        /// </summary>
        /// <param name="displayColumnName"></param>
        /// <returns></returns>
        private static ReportHeadersEnum SetupAlternateFilterColumnHeader(ReportHeadersEnum displayColumnName)
        {
            // Both status columns map to StatusTypeId. Unmapped columns, such as the enum-backed
            // and boolean ones, are compared against their own column, which must then hold the
            // integer value.
            switch (displayColumnName)
            {
                case ReportHeadersEnum.DisplayName:
                    return ReportHeadersEnum.EmployeeID;
                case ReportHeadersEnum.Device:
                    return ReportHeadersEnum.ToolDeviceID;
                case ReportHeadersEnum.AffectedDisplayName:
                    return ReportHeadersEnum.AffectedEmployeeID;
                case ReportHeadersEnum.ResponsibleDisplayName:
                    return ReportHeadersEnum.ResponsibleEmployeeID;
                case ReportHeadersEnum.TipResponsibleDisplayName:
                    return ReportHeadersEnum.TipResponsibleEmployeeID;
                case ReportHeadersEnum.MaintenanceType:
                    return ReportHeadersEnum.MaintenanceTypeID;
                case ReportHeadersEnum.TipOriginatorDisplayName:
                    return ReportHeadersEnum.TipOriginatorEmployeeID;
                case ReportHeadersEnum.EventAction:
                    return ReportHeadersEnum.EventActionID;
                case ReportHeadersEnum.PersonalToolOwnerDisplayName:
                    return ReportHeadersEnum.PersonalToolOwnerEmployeeID;
                case ReportHeadersEnum.StatusName:
                    return ReportHeadersEnum.StatusTypeId;
                case ReportHeadersEnum.TipStatusName:
                    return ReportHeadersEnum.StatusTypeId;
                default:
                    return displayColumnName;
            }
        }

        /// <summary>
        /// Returns null with no selection, so callers can tell that this filter adds nothing to the
        /// query.
        /// </summary>
        public override string GetSqlFilterString(string sqlColumnName, string sqlParamBaseName, Dictionary<ReportHeadersEnum, string> columnStringsDictionary)
        {
            if (SelectedItems.Count == 0)
            {
                return null;
            }

            // Groups are matched through the employee-to-group table rather than a column value,
            // with the integer Ids joined straight into the clause; Ids 3 and 7 give "GroupId IN
            // (3,7)".
            if (FilterColumn == ReportHeadersEnum.GroupName)
            {
                string groupSqlClause = "(it.EmployeeID IN(SELECT DISTINCT EmployeeId FROM Employees_Groups WHERE GroupId IN (" + string.Join(",", SelectedItems.Select(s => s.Id)) + ")))";
                return groupSqlClause;
            }

            // Compares the Id column against one parameter per pick. For StatusName with Ids 3 and
            // 7, base name "p" and a dictionary entry "s.StatusTypeId", this yields
            // "(s.StatusTypeId = @p0 OR s.StatusTypeId = @p1)". The dictionary must contain the
            // mapped column or the lookup throws.
            string sqlClause = "(" + string.Join(" OR ", SelectedItems.Select((i, idx) => $"{columnStringsDictionary[SetupAlternateFilterColumnHeader(FilterColumn)]} = @{sqlParamBaseName}{idx}")) + ")";
            return  sqlClause;
        }

        public override List<System.Data.Common.DbParameter> GetFilterParameters(string sqlParamBaseName)
        {
            if (SelectedItems.Count == 0)
            {
                return null;
            }

            // Builds one Int parameter per selected Id with the same position-based names, so the
            // example above gives @p0 = 3 and @p1 = 7.
            return SelectedItems.Select((i, idx) => DalFactory.GetDbParameter($"@{sqlParamBaseName}{idx}", System.Data.SqlDbType.Int, i.Id)).ToList();
        }

        /// <summary>
        /// Clearing FilterText also starts the refresh delay. No callback is invoked, so callers
        /// must update any active-filter state themselves.
        /// </summary>
        public override void ClearFilter()
        {
            FilterText = string.Empty;
            SelectedItems.Clear();
            ShowPopUp = false;
        }

        /// <summary>
        /// The field attribute keeps the handler list out of binary serialization, and the event is
        /// not a data member either.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Case-aware substring test used by ReportListBoxFilter. A null source gives false, because
    /// the lifted comparison of null with 0 is false.
    /// </summary>
    public static class StringExtensions
    {
        public static bool Contains(this string source, string toCheck, StringComparison comp)
        {
            return source?.IndexOf(toCheck, comp) >= 0;
        }
    }

    /// <summary>
    /// One choosable value: Id is what the SQL parameters carry, and DisplayName is what the user
    /// sees, searches and what GetFilterByString prints.
    /// </summary>
    [DataContract]
    public class ReportFilterItem
    {
        public ReportFilterItem(int id, string displayName)
        {
            Id = id;
            DisplayName = displayName;
        }

        // Parameterless constructor is needed for serialization
        // ReSharper disable once UnusedMember.Local - this is needed for serialization
        private ReportFilterItem() { }

        [DataMember]
        public string DisplayName { get; set; }

        [DataMember]
        public int Id { get; set; }

        /// <summary>
        /// The list filter searches this text, so changing it changes what FilterText matches.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }
    }
}
