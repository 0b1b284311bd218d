using System;
using Common;

namespace GuiShared.Device.Hardware.Commands
{
    public class PowerOffCommand : AbstractCommandProvider
    {
        // ============================================================
        /// <param name="shutdownDelaySeconds">Number of seconds before the hardware system power is turned off</param>
        /// <param name="callback">callback on complete, can be null</param>
        public PowerOffCommand(int shutdownDelaySeconds, Action<CommandResults> callback)
            : base( ToolControlHardware.Communication.Commands.HardwareCommands.SetPowerState, callback )
        {
            // The fixed leading bytes are followed by the delay split by GetByte into two bytes in
            // index order; values above the two-byte range do not fit.
            mPayload = new byte[]
            {
                0x30, 0,
                shutdownDelaySeconds.GetByte(),
                shutdownDelaySeconds.GetByte(1)
            };
        }
    }
}
