/*
 * Builds a BootLoaderExecute command carrying the bootloader's confirmation byte as its only
 * payload, like Bootloader.SendBootExecuteCommand, but with the base flag set false.
 */
using System;
using Common;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace GuiShared.Device.Hardware.Commands
{
    public class RebootCommand : AbstractCommandProvider
    {
        // ============================================================
        public RebootCommand( Action<CommandResults> callback )
            : base( HardwareCommands.BootLoaderExecute, callback, false )
        {
            mPayload = new byte[]{ Boot.Bootloader.BOOT_EXECUTE_CONFIRM_BYTE };
        }
    }
}
