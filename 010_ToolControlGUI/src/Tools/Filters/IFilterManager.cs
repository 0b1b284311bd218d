/*
 * Holds predicate filters keyed by FilterKeys, each added or removed by its key.
 */
using System;

namespace ToolControlGUI.Tools.Filters
{
    public interface IFilterManager
    {
        void AddFilter(FilterKeys key, Func<object, bool> filter);
        void RemoveFilter(FilterKeys key);
    }
}
