/*
 * Lets a data grid know whether its column filter is visible.
 */
namespace ToolControlGUI.Shared
{
    public interface IFilteredDataGridColumns
    {
        bool IsFilterVisible { get; }
    }
}
