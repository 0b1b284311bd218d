using System.Linq;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Commands;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands;

/// <summary>
/// Turns the camera's colour tag (zoom id) detection on or off. With zoom id colour bins given,
/// they follow as one byte each (as the camera stores them) and replace the camera's bins.
/// </summary>
public class SetCameraOperationalOptionsCommand : AbstractCommandProvider
{
    public SetCameraOperationalOptionsCommand(bool zoomIdEnabled, System.Action<CommandResults> callback, int[] zoomIdColorBins = null)
        : base(HardwareCommands.SetOperationalOptions, callback, true, 2000)
    {
        mPayload = new[] { zoomIdEnabled ? (byte)1 : (byte)0 }
            .Concat((zoomIdColorBins ?? new int[0]).Select(b => (byte)b))
            .ToArray();
    }
}
