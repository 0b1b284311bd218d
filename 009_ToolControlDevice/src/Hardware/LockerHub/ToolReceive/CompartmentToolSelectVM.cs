using System;
using System.Collections.Generic;
using System.Windows.Input;
using ToolControlGUI.Tools.Selectors;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.LockerHub.ToolReceive
{
  public class CompartmentToolSelectVM : ToolSelectVM<CompartmentToolDisplay>
  {
    public override string PrimaryHeader => GUIStrings.Door;
    /// <summary>
    /// Lists the tools waiting in compartments to be received; the callback gets the tools
    /// chosen, or null when the user cancels.
    /// </summary>
    public CompartmentToolSelectVM(List<CompartmentToolDisplay> receiveCandidates, IDeviceInfo info, Action<List<CompartmentToolDisplay>> acceptCallback,
      bool selectAllEnabled)
      : base(info, $"{GUIStrings.Select}: {GUIStrings.Tools}", GUIStrings.Available, GUIStrings.SelectedItems, GUIStrings.Continue,
        receiveCandidates, null, acceptCallback, null, selectAllEnabled)
    {
    }


    /// <summary>
    /// Tapping an unselected row selects it and tapping a selected one clears it, so rows work as
    /// toggles.
    /// </summary>
    public override ICommand EditNotSelectedInstanceCommand => this.SelectCommand;

    public override ICommand EditSelectedInstanceCommand => this.ClearCommand;
  }
}
