using System.Windows.Input;
using ToolControlGUI.Tools.Selectors;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.LockerHub.ToolReceive
{
  public class CompartmentToolSelectVM : ToolSelectVM<CompartmentToolDisplay>
  {
    public override string PrimaryHeader => GUIStrings.Door;

    /// <summary>
    /// Tapping an unselected row selects it and tapping a selected one clears it, so rows work as
    /// toggles.
    /// </summary>
    public override ICommand EditNotSelectedInstanceCommand => this.SelectCommand;

    public override ICommand EditSelectedInstanceCommand => this.ClearCommand;
  }
}
