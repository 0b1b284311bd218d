/*
 * Sends "btarget"; TargetSelector repeats it until the status reports the wanted target.
 */
using System;
using GuiShared.Device.Hardware;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.TorqCheck {
    internal class TargetButtonCommand : BaseCommand {
        public TargetButtonCommand(Action<CommandResults, string> callback = null) : base("btarget", 2000, callback) {
            
        }
    }
}
