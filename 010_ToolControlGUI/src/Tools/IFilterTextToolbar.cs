/*
 * Read-only filter toolbar state: drop-down choices and selected index, drop-down visibility, and
 * filter text with its enabled flag.
 */
using System.Collections.Generic;

namespace ToolControlGUI.Tools
{
    public interface IFilterTextToolbar
    {
        List<string> FilterDropDownChoices { get; }
        int SelectedFilterChoiceIndex { get; }
        bool ShowFilterDropDown { get; }
        string FilterText { get; }
        bool FilterTextEnabled { get; }
    }
}
