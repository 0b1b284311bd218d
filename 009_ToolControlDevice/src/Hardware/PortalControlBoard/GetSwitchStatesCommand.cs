/*
 * Builds the three-step sequence that reads the portal switches. A send request comes first, then
 * a framed packet holding REQUEST_SWITCHES, then a poll request whose reply RequestCommand accepts
 * whatever it contains.
 */
using System;
using System.Collections.Generic;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlSystem;

namespace ToolControlDevice.Hardware.PortalControlBoard
{
    public class GetSwitchStatesCommand : AbstractPortalControlCommand
    {
        public GetSwitchStatesCommand(Action<ConditionInfo> callback = null) : base(PortalHighLevelCommands.GetSwitchStates, callback)
        {
            byte[] data = {HardwareInterface.REQUEST_SWITCHES};
            CommandList = new List<IHardwareCommandProvider>
            {
                new RequestCommand(true),
                new SendCommand(data),
                new RequestCommand(false)
            };
        }

        protected override List<IHardwareCommandProvider> CommandList { get; }
    }
}
