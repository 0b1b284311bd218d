using System.Windows.Input;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// The tool list a device state manager exposes, whatever its tool display type.
    /// </summary>
    public interface IAbstractToolInventoryListVM
    {
        /// <summary>
        /// Shows the inventory; the parameter is the FilterInventoryPreActivateModes to start in.
        /// </summary>
        ICommand ShowInventoryCommand { get; }
    }
}
