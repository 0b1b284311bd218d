/*
 * Builds the RequestBatteryControlStatus request with an empty payload, passing the callback
 * through to the base.
 */
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace GuiShared.Device.Hardware.Commands
{
    public class GetBatteryControlStatusCommand : AbstractCommandProvider
    {
        public GetBatteryControlStatusCommand( System.Action<CommandResults> callback )
            : base( HardwareCommands.RequestBatteryControlStatus, callback )
        {
            mPayload = new byte[]{};
        }
    }
}
