/*
 * Tool list view that joins the tool grid, filterable columns and filter text toolbar with a tools
 * collection view and an edit command. After a SupportsFilters flag come two filter toggles, each
 * with an active state, tooltip and label, and the right one also has a visibility flag.
 */
using System.ComponentModel;
using System.Windows.Input;
using ToolControlGUI.Shared;

namespace ToolControlGUI.Tools
{
    public interface IToolListViewHiRes : IToolGridDevice, IFilteredDataGridColumns, IFilterTextToolbar
    {
        ICollectionView ToolsView { get; }
        ICommand EditInstanceCommand { get; }

        bool SupportsFilters { get; }
        bool LeftFilterIsActive { get; }
        string LeftFilterToolTip { get; }
        string LeftFilterLabel { get; }


        bool RightFilterIsVisible { get; }
        bool RightFilterIsActive { get; }
        string RightFilterToolTip { get; }
        string RightFilterLabel { get; }
    }
}
