/*
 * Builds the SetSystemLEDs command from two bytes: 0x01 or 0x00 for on or off, then 0x41 for the
 * front LEDs or 0x40 otherwise.
 */
using System;
using Common;

namespace GuiShared.Device.Hardware.Commands
{
    public class SetSystemLedStateCommand : AbstractCommandProvider
    {
        /// <summary>   Constructor. </summary>
        public SetSystemLedStateCommand( bool isFrontLeds, bool isOn, Action<CommandResults> callback = null )
          : base( ToolControlHardware.Communication.Commands.HardwareCommands.SetSystemLEDs, callback )
        {
            mPayload = new[] { (byte)( isOn ? 0x01 : 0x00 ), (byte)( isFrontLeds ? 0x41 : 0x40 ) };
        }
    }
}
