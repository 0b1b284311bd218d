/*
 * Builds the DoorStatus request with an empty payload; its callback is optional and defaults to
 * null.
 */
using System;
using Common;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace GuiShared.Device.Hardware.Commands
{
    public class DoorStatusRequestCommand : AbstractCommandProvider
    {
        // ============================================================
        public DoorStatusRequestCommand(Action<CommandResults> callback = null)
            : base( HardwareCommands.DoorStatus, callback )
        {        
            mPayload = new byte[0];
        }
    }    
}
