/*
 * Builds the BatteryEjectMode command with one payload byte, 1 to turn eject mode on and 0 to turn
 * it off, passing only the command and callback to the base.
 */
using System;
using ToolControlHardware.Communication.Commands;

namespace GuiShared.Device.Hardware.Commands
{
    // ============================================================
    public class SetBatteryEjectModeCommand : AbstractCommandProvider
    {
        // ============================================================
        public SetBatteryEjectModeCommand( bool isEjectMode, Action<CommandResults> callback )
            : base( HardwareCommands.BatteryEjectMode, callback )
        {
            var mode = isEjectMode ? 1 : 0;
            mPayload = new[] { (byte) mode };
        }
    }
}
