using System.Windows.Input;
using ToolControlGUI.PersonalTools;
using ToolControlGUI.Tools.Selectors;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.DeletePersonalTools
{
    /// <summary>
    /// Clicking an unselected tool selects it, and clicking a selected tool clears the selection.
    /// </summary>
    public class DeletePersonalToolsSelectVM : ToolSelectVM<DropOffPersonalTool>
    {
        public override ICommand EditNotSelectedInstanceCommand => base.SelectCommand;

        public override ICommand EditSelectedInstanceCommand => base.ClearCommand;

    }
}
