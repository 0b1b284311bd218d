/*
 * Sends hardware command 48 with a single payload byte: 1 when the relay should be closed and 0
 * when it should be open.
 */
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Commands;

namespace ToolControlDevice.Hardware.Commands;

public class SetRelayStateCommand : AbstractCommandProvider
{
    public SetRelayStateCommand(bool relayIsClosed, System.Action<CommandResults> callback)
        : base((ToolControlHardware.Communication.Commands.HardwareCommands)48, callback,
            true, 2000)
    {
        mPayload = new[] { (byte)(relayIsClosed ? 1 : 0) };
    }
}
