using ToolControlHardware.Communication.Commands;

namespace GuiShared.Device.Hardware.Interfaces
{
    /// <summary>
    /// The link to a board that carries HardwareCommands frames.
    /// </summary>
    public interface IHardwareInterface : IHwCommInterface<HardwareCommands>
    {
    }
}
