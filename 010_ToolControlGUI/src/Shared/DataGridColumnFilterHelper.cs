using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Common.Timers;

namespace ToolControlGUI.Shared
{
    /// <summary>
    /// Takes string-based filter data and applies filtering to DataGrid.ColumnFilters
    /// </summary>
    public class DataGridColumnFilterHelper
    {
        private OneShotTimer mFilterTimer;
        public event Action RefreshFilterEvent;

        public Dictionary<string, MultiTermFilter> ColumnFilters = new Dictionary<string, MultiTermFilter>();
        private readonly Dictionary<string, Action> mColumnClearActions = new Dictionary<string, Action>();
        private readonly Dictionary<string, NestedPropertyCache> mColumnPropertyCache = new Dictionary<string, NestedPropertyCache>();

        /// <summary>
        /// Operates with a 1 second timer so values aren't refreshed excessively on keystrokes, generates property refresh event
        /// </summary>
        public DataGridColumnFilterHelper()
        {
            // Each keystroke restarts the one-shot timer, so only the last change within 1000 ms
            // triggers a refresh.
            mFilterTimer = new OneShotTimer(OnFilterRefresh, 1000);
        }
            
        /// <summary>
        /// Prevents continued use of the refresh timer after owner object is disposed of
        /// </summary>
        public void Dispose()
        {
            if (mFilterTimer != null)
            {
                mFilterTimer.Dispose();
                mFilterTimer = null;
            }
        }

        /// <summary>
        /// Helper method to update the dictionary of column filters and restart a one shot timer for refresh
        /// </summary>
        public void FilterTextUpdated(string newText, string propertyName, Action clearAction)
        {
            // An empty property name skips the dictionary update but still restarts the refresh
            // timer.
            if (!string.IsNullOrEmpty(propertyName))
            {
                MultiTermFilter value;
                if (!ColumnFilters.TryGetValue(propertyName, out value) || value == null)
                {
                    ColumnFilters[propertyName] = new MultiTermFilter(newText);
                }
                else
                {
                    value.Refresh(newText);
                }

                // The first clear action for a column wins here; UpdateClearAction is the only way
                // to replace it.
                if (!mColumnClearActions.ContainsKey(propertyName))
                {
                    mColumnClearActions[propertyName] = clearAction;
                }
            }

            mFilterTimer.Start();
        }

        public void UpdateClearAction(string propertyName, Action clearAction)
        {
            mColumnClearActions[propertyName] = clearAction;
        }

        /// <summary>
        /// First, call all registered clear actions (for resetting property's own dictionaries and view models), then clear the column filters
        /// </summary>
        public void ClearAllFilters()
        {
            foreach (var registeredClearAction in mColumnClearActions)
            {
                registeredClearAction.Value?.Invoke();
            }
            ColumnFilters.Clear();
        }

        /// <summary>
        /// Are any of the column filters non-empty?
        /// </summary>
        public bool IsFiltered => ColumnFilters.Any(IsColumnFilterActive);

        private bool IsColumnFilterActive(KeyValuePair<string, MultiTermFilter> columnFilter)
        {
            return columnFilter.Value?.IsActive ?? false;
        }

        /// <summary>
        /// Passed as a delegate from items DataGrid through to a CollectionView
        /// </summary>
        public bool ApplyFilterDelegate(object item)
        {
            // All active column filters must match; a null property value, including a null along
            // a nested path, excludes the item.
            foreach (var columnFilter in ColumnFilters.Where(IsColumnFilterActive))
            {
                var valueToString = GetPropertyValueString(item, columnFilter.Key);
                if (valueToString != null)
                {
                    if (columnFilter.Value.IsMatch(valueToString))
                    {
                        continue;
                    }
                }

                return false;
            }
            
            return true;
        }

        /// <summary>
        /// Filter query used for database queries
        /// </summary>
        public string GetRowFilterString()
        {
            // No filters yields null, but filters that are all inactive yield an empty string from
            // the join.
            if (ColumnFilters.Count == 0)
            {
                return null;
            }

            return string.Join(" AND ", ColumnFilters.Where(IsColumnFilterActive).
                Select(filter => $"( {MakeColumnFilterOrsString(filter.Key, filter.Value.SplitFilter)} )"));
        }

        /// <summary>
        /// Inside bracketed column names, ']' and '\' are backslash-escaped, e.g. "a]b" becomes
        /// "a\]b".
        /// </summary>
        private string EscapeLikeColumnName(string columnName)
        {
            var escaped = new StringBuilder();
            for (int i = 0; i < columnName.Length; i++)
            {
                char c = columnName[i];
                if (c == ']' || c == '\\')
                {
                    escaped.Append('\\').Append(c);
                }
                else
                {
                    escaped.Append(c);
                }
            }

            return escaped.ToString();
        }

        /// <summary>
        /// Wildcard and bracket characters are wrapped in brackets to match literally and quotes
        /// are doubled, e.g. "50%'s" becomes "50[%]''s".
        /// </summary>
        private string EscapeLikeValue(string valueWithoutWildcards)
        {
            var escaped = new StringBuilder();
            for (int i = 0; i < valueWithoutWildcards.Length; i++)
            {
                char c = valueWithoutWildcards[i];
                if (c == '*' || c == '%' || c == '[' || c == ']')
                {
                    escaped.Append('[').Append(c).Append(']');
                }
                else if (c == '\'')
                {
                    escaped.Append("''");
                }
                else
                {
                    escaped.Append(c);
                }
            }

            return escaped.ToString();
        }

        /// <summary>
        /// Do a full refresh of the DataGrid's ICollectionView, also immediately force commands to re-query their canExecute states
        /// </summary>
        private void OnFilterRefresh()
        {
            RefreshFilterEvent?.Invoke();
            ThreadHelper.RefreshCommandCanExecute();
        }

        /// <summary>
        /// Looks up the property value of the item as a string, caching the property tree per column
        /// </summary>
        private string GetPropertyValueString(object item, string propertyName)
        {
            NestedPropertyCache propertyCache;
            // The property path is resolved once per column from the first item seen and reused
            // for every later item, so all rows must share that type.
            if (!mColumnPropertyCache.TryGetValue(propertyName, out propertyCache))
            {
                propertyCache = new NestedPropertyCache(item, propertyName);
                mColumnPropertyCache.Add(propertyName, propertyCache);
            }

            return propertyCache?.GetValueToString(item);
        }

        /// <summary>
        /// Stores the full nested tree of properties for filters with a full property name tree, such as "Head.Description"
        /// </summary>
        private class NestedPropertyCache
        {
            private readonly PropertyInfo[] mPropInfos;

            public NestedPropertyCache(object item, string propertyName)
            {
                var propertyNames = propertyName.Split('.');
                mPropInfos = new PropertyInfo[propertyNames.Length];
                var type = item.GetType();
                for (int i = 0; i < propertyNames.Length; i++)
                {
                    // An unknown segment leaves a null here and the next line throws.
                    mPropInfos[i] = type.GetProperty(propertyNames[i]);
                    type = mPropInfos[i].PropertyType;
                }
            }

            /// <summary>
            /// Do a full translation of the property name, such as "Head.Description".  Fails and returns null if any node along the way is null.
            /// </summary>
            public string GetValueToString(object item)
            {
                // Once a node is null the remaining steps are skipped and null is returned.
                foreach (var propertyInfo in mPropInfos)
                {
                    if (item != null)
                    {
                        item = propertyInfo.GetValue(item);
                    }
                }

                if (item == null)
                {
                    return null;
                }

                return item.ToString();
            }
        }

        #region Database queries
        /// <summary>
        /// Produces "(a AND b) OR (c)"-style logic without inner parentheses, relying on AND
        /// binding tighter than OR.
        /// </summary>
        private string MakeColumnFilterOrsString(string columnName, List<List<string>> filterWithOrs)
        {
            return string.Join(" OR ", filterWithOrs.Select(orTerm => MakeColumnFilterAndsString(columnName, orTerm)));
        }

        private string MakeColumnFilterAndsString(string columnName, List<string> filterWithAnds)
        {
            return string.Join(" AND ", filterWithAnds.Select(v => StandardMatchTermFilter(columnName, v)));
        }

        private string StandardMatchTermFilter(string columnName, string filter)
        {
            // Column values are converted to strings so numbers and dates can be matched with a
            // contains-style LIKE.
            return $"convert([{EscapeLikeColumnName(columnName)}], 'System.String') LIKE '%{EscapeLikeValue(filter)}%'";
        }
        #endregion
    }
}
