using GuiShared.Device.Hardware.Boot;
using GuiShared.Device.Hardware.Commands;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;
using Common;

namespace ToolControlDevice.Hardware.Interfaces
{
    /// <summary>
    /// Describes the mechanical state of portal switches, staged in the portal control board, as a group.
    /// </summary>
    public class PortalSwitchStates
    {
        public bool FrontDoorSwitchIsOpen;
        public bool LightBeamSwitchIsBroken;
    }
}
