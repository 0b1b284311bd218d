/*
 * Filterable tool grid with a primary header and a flag for emphasizing the location display.
 */
using ToolControlGUI.Shared;

namespace ToolControlGUI.Tools
{
    public interface IToolGridDevice : IFilteredDataGridColumns
    {
       string PrimaryHeader { get; }
       bool EmphasizeLocationDisplay { get; }
    }
}
