using System.Windows.Input;
using GuiShared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using ToolControlSystem.Interfaces;
using Database.DisplayClasses;

namespace ToolControlDevice.Hardware.LockerHub.Delivery
{
    /// <summary>
    /// Tool picker used for delivery, where selection toggling replaces editing of individual
    /// instances.
    /// </summary>
    public class ToolDeliverySelectVM : ToolSelectVM<IDropOffToolDisplay>
    {
        /// <summary>
        /// Acting on an unselected tool selects it, and acting on a selected tool clears it.
        /// </summary>
        public override ICommand EditNotSelectedInstanceCommand => SelectCommand;
        public override ICommand EditSelectedInstanceCommand => ClearCommand;
    }
}
