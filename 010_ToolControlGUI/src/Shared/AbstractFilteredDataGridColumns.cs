/*
 * Base for view models whose DataGrid columns carry text filters. Commands bound in the view pass
 * in filter text, clear actions and header expand or collapse events. Filter state lives in a
 * DataGridColumnFilterHelper, which raises RefreshFilterEvent when its one-second timer fires;
 * that calls the subclass's OnFilterRefresh and then updates ColumnFilterActive. Subclasses filter
 * in memory with FilterPredicate or build a row filter string with RowFilter, and Dispose detaches
 * from the helper and stops its timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using GuiShared;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    public abstract class AbstractFilteredDataGridColumns : NotifyPropertyChangedBase, IFilteredDataGridColumns
    {
        private readonly DataGridColumnFilterHelper mFilterHelper;
        private bool mColumnFilterActive;

        protected IDisplayManagerInfo mInfo;

        public List<string> ExpandedColumns { get; } = new List<string>();

        /// <summary>
        /// Runs on every helper refresh, before ColumnFilterActive is updated, because it was
        /// subscribed first in the constructor.
        /// </summary>
        protected abstract void OnFilterRefresh();

        /// <summary>
        /// An item passes only if every active column filter matches the string of its property
        /// value; a null anywhere along the property path rejects the item.
        /// </summary>
        protected Predicate<object> FilterPredicate => mFilterHelper.ApplyFilterDelegate;

        /// <summary>
        /// Null when no column filters exist; otherwise each active column's terms become LIKE
        /// clauses joined with AND. For example, column Name with split terms [[a],[b]] gives (
        /// convert([Name], 'System.String') LIKE '%a%' OR convert([Name], 'System.String') LIKE
        /// '%b%' ).
        /// </summary>
        protected string RowFilter => mFilterHelper.GetRowFilterString();

        /// <summary>
        /// The setter notifies even when the value is unchanged; ClearAllColumnFiltersCommand's
        /// CanExecute reads this flag.
        /// </summary>
        public bool ColumnFilterActive
        {
            get => mColumnFilterActive;
            set
            {
                mColumnFilterActive = value;
                OnPropertyChanged(nameof(ColumnFilterActive));
            }
        }

        private void UpdateIsFiltered()
        {
            ColumnFilterActive = mFilterHelper.IsFiltered;
        }

        public System.Windows.Input.ICommand FilterTextChangeCommand { get; }
        public System.Windows.Input.ICommand ClearAllColumnFiltersCommand { get; }

        public System.Windows.Input.ICommand HeaderExpandedCommand { get; }
        public System.Windows.Input.ICommand HeaderCollapsedCommand { get; }
        public System.Windows.Input.ICommand UpdateClearActionCommand { get; }

        protected AbstractFilteredDataGridColumns(IDisplayManagerInfo info)
        {
            mInfo = info;
            mFilterHelper = new DataGridColumnFilterHelper();
            mFilterHelper.RefreshFilterEvent += OnFilterRefresh;
            mFilterHelper.RefreshFilterEvent += UpdateIsFiltered;

            // The parameter must be an object[] holding filter text, property name and clear
            // Action, in that order, or the casts throw.
            FilterTextChangeCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DataGridClearTypingFilter,
                HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => FilterTextChangeCommandExecute((object[]) x)
            };
            HeaderExpandedCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DataGridColumnHeaderExpanded,
                HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => HeaderExpandedCommandExecute(x)
            };
            HeaderCollapsedCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DataGridColumnHeaderCollapsed,
                HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => HeaderCollapsedCommandExecute(x)
            };
            ClearAllColumnFiltersCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DataGridClearAllColumnFilters,
                HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => ColumnFilterActive,
                ExecuteDelegate = x => ClearDataGridColumnFilters()
            };
            // Expects an object[] of property name and clear Action, and replaces any clear action
            // already stored for that column.
            UpdateClearActionCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.DataGridClearColumnFilter, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => UpdateClearActionCommandExecute((object[])x)
            };
        }

        public virtual void Dispose()
        {
            if (mFilterHelper != null)
            {
                mFilterHelper.RefreshFilterEvent -= UpdateIsFiltered;
                mFilterHelper.RefreshFilterEvent -= OnFilterRefresh;
                mFilterHelper.Dispose();
            }
        }
        
        /// <summary>
        /// Does not filter at once: the helper updates the column's filter and restarts its
        /// one-second timer, so a burst of keystrokes ends in a single refresh. The helper stores
        /// the clear action only the first time a column is seen.
        /// </summary>
        private void FilterTextChangeCommandExecute(object[] parameters)
        {
            mFilterHelper.FilterTextUpdated((string) parameters[0], (string) parameters[1], (Action) parameters[2]);
        }

        private void HeaderExpandedCommandExecute(object x)
        {
            var columnName = x as string;
            // Keeps each column name at most once.
            if (!ExpandedColumns.Contains(columnName))
            {
                ExpandedColumns.Add(columnName);
            }
        }

        private void HeaderCollapsedCommandExecute(object x)
        {
            var columnName = x as string;
            ExpandedColumns.RemoveAll(c => c == columnName);
        }

        /// <summary>
        /// Drops the flag first; the helper then invokes every registered clear action and empties
        /// ColumnFilters. The helper's timer is not restarted here, so this call raises no refresh
        /// of its own.
        /// </summary>
        protected void ClearDataGridColumnFilters()
        {
            ColumnFilterActive = false;
            mFilterHelper.ClearAllFilters();
        }

        public void UpdateClearActionCommandExecute(object[] parameters)
        {
            var propertyName = parameters[0] as string;
            var clearAction = parameters[1] as Action;
            mFilterHelper.UpdateClearAction(propertyName, clearAction);
        }

        public Dictionary<string, MultiTermFilter> ColumnFilters => mFilterHelper.ColumnFilters;

        protected IEnumerable<string> FilterDisplaysGetter()
        {
            return ColumnFilters.
                Where(cf => !string.IsNullOrWhiteSpace(cf.Value.FilterText)).
                Select(cf => $"{cf.Key}: {cf.Value.FilterText}");
        }

        /// <summary>
        /// Removes filters and expanded entries for columns missing from activeColumnNames; for
        /// example, filters for A and B with [A] leave only A. ToList copies the names first, since
        /// removing from a collection while enumerating it throws. The flag is then recomputed
        /// because a removed filter may have been the only active one.
        /// </summary>
        protected void ClearInactiveFilterColumns(List<String> activeColumnNames)
        {
            ColumnFilters
                .Select(cf => cf.Key)
                .Except(activeColumnNames)
                .ToList()
                .ForEach(f => ColumnFilters.Remove(f));

            ExpandedColumns
                .Except(activeColumnNames)
                .ToList()
                .ForEach(f => ExpandedColumns.Remove(f));

            UpdateIsFiltered();
        }
        
        /// <summary>
        /// Reads the helper directly, so after typing it can be true before ColumnFilterActive
        /// catches up on the next timed refresh.
        /// </summary>
        protected bool DataGridColumnFilterIsActive()
        {
            return mFilterHelper.IsFiltered;
        }

        public virtual bool IsFilterVisible => mInfo.GuiType.DisplayIsLarge();
    }
}
