/*
 * Packs the top and then the bottom cut-in values into a fixed 56-byte payload for hardware
 * command 36. Each value takes two bytes, from GetByte(0) followed by GetByte(1).
 */
using Common;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Commands;

namespace ToolControlDevice.Hardware.Commands;

public class SetCutInValuesCommand : AbstractCommandProvider
{
    public SetCutInValuesCommand(int[] cutInsTop, int[] cutInsBottom,
        System.Action<CommandResults> callback = null)
        : base((ToolControlHardware.Communication.Commands.HardwareCommands)36, callback,
            true, 2000)
    {
        // The buffer holds at most 28 values in total; fewer values leave trailing zero bytes.
        var payload = new byte[56];
        var i = 0;
        foreach (var cutIn in cutInsTop)
        {
            payload[i++] = cutIn.GetByte(0);
            payload[i++] = cutIn.GetByte(1);
        }

        foreach (var cutIn in cutInsBottom)
        {
            payload[i++] = cutIn.GetByte(0);
            payload[i++] = cutIn.GetByte(1);
        }

        mPayload = payload;
    }
}
