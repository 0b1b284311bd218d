using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Commands;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands;

/// <summary>
/// Tells the camera to store its current window data (gains, brightness, calibration) in flash.
/// </summary>
public class BurnCameraWindowDataCommand : AbstractCommandProvider
{
    public BurnCameraWindowDataCommand(System.Action<CommandResults> callback = null)
        : base(HardwareCommands.BurnCameraWindowData, callback, true, 5000)
    {
    }
}
