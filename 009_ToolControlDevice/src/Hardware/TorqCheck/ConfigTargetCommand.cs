using System;
using System.Globalization;
using GuiShared.Device.Hardware;

namespace ToolControlDevice.Hardware.TorqCheck {
    /// <summary>
    /// Writes one target as "ctarget=num:torque:units:tolerance"; a torque of 0 clears it.
    /// </summary>
    internal class ConfigTargetCommand : BaseCommand {
        public ConfigTargetCommand(Target target, Action<CommandResults, string> callback = null) :
            base(string.Format(CultureInfo.InvariantCulture, "ctarget={0}:{1}:{2}:{3}", target.TargetNumberOneIdx, target.TorqueValue, (int)target.Units, target.Tolerance), 2000, callback) { }
    }
}
