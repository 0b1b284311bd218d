/*
 * Tool crib list view model, combining status filter buttons and the HiRes tool list view with a
 * current-user flag and a session tool change view model.
 */
using ToolControlGUI.Shared;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.Filters;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.ToolCrib
{
    public interface IToolCribToolListVM : IStatusFilterButtons, IToolListViewHiRes
    {
        bool ShowCurrentUser { get; }
        SessionToolChangeVM SessionToolChange { get; }
    }
}
