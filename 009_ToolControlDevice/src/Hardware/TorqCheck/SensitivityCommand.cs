/*
 * Sends "sensi=" with the sensitivity's integer value, for example "sensi=2" when that value is 2.
 */
using System;
using GuiShared.Device.Hardware;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.TorqCheck {
    internal class SensitivityCommand : BaseCommand {
        public SensitivityCommand(Sensitivities sensitivity, Action<CommandResults, string> callback = null) : 
            base($"sensi={(int)sensitivity}", 2000, callback) { }
    }
}
