/*
 * Holds the active filter predicates, keyed by FilterKeys, and combines them with AND. Adding or
 * removing a filter calls the change callback and refreshes the active-filter view.
 * SetAvailableFilters stores the candidates and builds that view on the UI thread; the view shows
 * only candidates whose IsActive is true. The toggle command shows or hides the full list.
 */
using Common;
using GuiShared;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using System.Windows.Data;
using ToolControlGUI.Tools.Filters;
using ToolControlOperations;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    public class FilterManager : NotifyPropertyChangedBase, IFilterManager
    {
        private CollectionViewSource mActiveFilterViewSource;

        private readonly Action mFilterChangedCallback;
        /// <summary>
        /// One predicate per key; adding a filter under an existing key replaces the old one.
        /// </summary>
        private readonly Dictionary<FilterKeys, Func<object, bool>> mActiveFilters = new Dictionary<FilterKeys, Func<object, bool>>();
        private bool mShowAvailableFilters;

        public FilterManager(IDisplayManagerInfo info, Action filterChangedCallback, ConditionLocations filterToggleCommandLocation, bool showFiltersAtStart = false)
        {
            mFilterChangedCallback = filterChangedCallback;
            ShowAvailableFilters = showFiltersAtStart;

            #region "Commands"
            ShowAllFiltersToggleCommand = new AdvancedCommand(info.ErrorHandlerFactory, filterToggleCommandLocation, HandlerType.DisplayOverlay, true)
            { CanExecuteDelegate = x => true, ExecuteDelegate = x => ShowAllFiltersToggleCommandExecute() };

            #endregion
        }

        public void SetAvailableFilters(List<AbstractFilterCandidate> availableFilters)
        {
            AvailableFilters = availableFilters;
            // The CollectionViewSource is a dispatcher-bound object, so it is created and wired on
            // the UI thread.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mActiveFilterViewSource = new CollectionViewSource() { Source = AvailableFilters };
                ActiveFilterView = mActiveFilterViewSource.View;
                ActiveFilterView.Filter = ActiveViewFilter;
                OnPropertyChanged(nameof(AvailableFilters));
            });
        }

        /// <summary>
        /// An item passes only if every active predicate accepts it; with no filters, All returns
        /// true and every item passes.
        /// </summary>
        public bool CombinedFilters(object item) => mActiveFilters.All(af => af.Value.Invoke(item));

        public List<AbstractFilterCandidate> AvailableFilters { get; private set; }

        public ICollectionView ActiveFilterView { get; private set; }

        public ICommand ShowAllFiltersToggleCommand { get; }

        public bool ShowAvailableFilters
        {
            get { return mShowAvailableFilters; }
            set
            {
                if (mShowAvailableFilters != value)
                {
                    mShowAvailableFilters = value;
                    OnPropertyChanged(nameof(ShowAvailableFilters));
                }
            }
        }

        public void AddFilter(FilterKeys key, Func<object, bool> filter)
        {
            // Removing first means a repeated key replaces the old predicate instead of throwing
            // on Add.
            mActiveFilters.Remove(key);
            mActiveFilters.Add(key, filter);
            mFilterChangedCallback?.Invoke();
            // The view exists only after SetAvailableFilters, so it may be null here. Refreshing
            // it re-applies ActiveViewFilter so the list reflects any IsActive changes.
            ActiveFilterView?.RefreshOnUIThread(true);
        }

        public void RemoveFilter(FilterKeys key)
        {
            mActiveFilters.Remove(key);
            mFilterChangedCallback?.Invoke();
            ActiveFilterView?.RefreshOnUIThread(true);
        }

        private bool ActiveViewFilter(object item)
        {
            // Items that are not filter candidates are never shown as active.
            return (item as AbstractFilterCandidate)?.IsActive ?? false;
        }

        private void ShowAllFiltersToggleCommandExecute()
        {
            // With exactly one candidate, its modify command runs directly instead of opening the
            // list. AvailableFilters must already be set, or Count throws.
            if (AvailableFilters.Count == 1)
            {
                AvailableFilters[0].ModifyCommand.Execute(null);
                return;
            }

            ShowAvailableFilters = !ShowAvailableFilters;
        }
    }
}
