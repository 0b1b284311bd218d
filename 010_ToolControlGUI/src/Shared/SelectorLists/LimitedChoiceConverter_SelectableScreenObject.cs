/*
 * Provides a multi-value converter that pages a collection of selectable screen objects by skip
 * and take counts. A multi-select view model rebuilds its items from a fixed source whenever the
 * user's filters change. It registers one employee text filter with its FilterManager and
 * recomputes Items in the FilterChanged callback it hands to that manager.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Common;
using ToolControlGUI.WpfResources.Converters;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Shared.SelectorLists
{
    public class LimitedChoiceConverter_SelectableScreenObject : IMultiValueConverter
    {
        /// <summary>
        /// values must hold the collection, then skip and take as boxed ints; anything else in
        /// slots 1 or 2 throws on the cast. A null collection yields an empty one. If the whole
        /// collection fits in takeCount, the same instance is returned and skipCount is ignored;
        /// e.g. 5 items, skip 4, take 8 returns all 5. Otherwise 20 items, skip 8, take 8 gives a
        /// new collection holding items 9 to 16.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (ConverterUtils.ArrayHasBadBinding(values))
                return DependencyProperty.UnsetValue;

            ObservableCollectionRange<SelectableScreenObject> collection = values[0] as ObservableCollectionRange<SelectableScreenObject>;
            int skipCount = (int)values[1];
            int takeCount = (int)values[2];

            if (collection == null)
                return new ObservableCollectionRange<SelectableScreenObject>();

            if (collection.Count <= takeCount)
                return collection;
            
            return new ObservableCollectionRange<SelectableScreenObject>(collection.Skip(skipCount).Take(takeCount).ToList());
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Only one-way binding is supported.
            throw new NotSupportedException();
        }
    }

    public class MultiItemSelectFiltersVM : MultiItemSelectVM
    {
        public FilterManager UserFilterManager { get; }

        private readonly IEnumerable<SelectableScreenObject> mUnfilteredItems;

        public MultiItemSelectFiltersVM(IDisplayManagerInfo info, string userPrompt, IEnumerable<SelectableScreenObject> items, Action<List<IScreenObject>> callback, ConditionLocations toggleFilterLocation, bool allowCancel = false, int numRows = 4, int numCols = 2, string noItemsToFilterText = null) : base(info, userPrompt, items, callback, allowCancel, false, false, numRows, numCols, false, noItemsToFilterText)
        {
            UserFilterManager = new FilterManager(info, FilterChanged, toggleFilterLocation);
            // The source sequence is kept so each filter change starts from all items rather than
            // the last filtered list; it is enumerated again on every change.
            mUnfilteredItems = items;
            SetAvailableFilters();
        }

        private void SetAvailableFilters()
        {
            UserFilterManager.SetAvailableFilters(new List<Tools.Filters.AbstractFilterCandidate>()
            {
                new Employees.Filters.EmployeeTextFilter(UserFilterManager, Info, false)
            });
        }

        private void FilterChanged()
        {
            // Items is replaced rather than edited, and the change is raised by hand so bindings
            // pick up the new instance.
            Items = new ObservableCollectionRange<SelectableScreenObject>(mUnfilteredItems.Where(i => UserFilterManager.CombinedFilters(i)).ToList());
            OnPropertyChanged(nameof(Items));
        }
    }
}
