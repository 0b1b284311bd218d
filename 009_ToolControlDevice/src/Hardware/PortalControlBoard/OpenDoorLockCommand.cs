/*
 * Builds the door-lock sequence: a send request, then one framed packet carrying ACTUATE_SOLENOID
 * and the ASCII characters '0' and '1'. Unlike GetSwitchStatesCommand, it ends without a poll
 * request.
 */
using System;
using System.Collections.Generic;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlSystem;

namespace ToolControlDevice.Hardware.PortalControlBoard
{
    public class OpenDoorLockCommand : AbstractPortalControlCommand
    {
        public OpenDoorLockCommand(Action<ConditionInfo> callback = null) : base(PortalHighLevelCommands.OpenDoorLock, callback)
        {
            byte[] data = {HardwareInterface.ACTUATE_SOLENOID, (byte)'0', (byte)'1'};
            CommandList = new List<IHardwareCommandProvider>
            {
                new RequestCommand(true),
                new SendCommand(data)
            };
        }

        protected override List<IHardwareCommandProvider> CommandList { get; }
    }
}
