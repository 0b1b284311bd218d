/*
 * Sends "rsttype=" followed by the integer value of the chosen reset type.
 */
using System;
using GuiShared.Device.Hardware;

namespace ToolControlDevice.Hardware.TorqCheck {
    internal class ResetTypeCommand : BaseCommand {
        public ResetTypeCommand(ResetTypes resetType, Action<CommandResults, string> callback = null) :
            base($"rsttype={(int)resetType}", 2000, callback) { }
    }
}
