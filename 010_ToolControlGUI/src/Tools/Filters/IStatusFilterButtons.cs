/*
 * Status filter button data for a tool list: current and alternate selected statistics with a
 * layout height and a collapse flag, a current-user or all-users toggle, the managed-out tool
 * count, login state and an inventory command.
 */
using System.Windows.Input;

namespace ToolControlGUI.Tools.Filters
{
    public interface IStatusFilterButtons
    {
        ToolListStats CurrentSelectedStats { get; }
        int CurrentSelectedStatsHeight { get; }
        ToolListStats AltSelectedStats { get; }
        bool AltSelectedStatsCollapsed { get; }
        ICommand ToggleCurrentUserAllUsersCommand { get; }
        int NumManagedOutTools { get; }
        bool IsEmployeeLoggedIn { get; }
        ICommand ShowInventoryCommand { get; }
    }
}
