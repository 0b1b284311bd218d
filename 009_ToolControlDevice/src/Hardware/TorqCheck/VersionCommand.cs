/*
 * Sends "ver"; LogInfo sends it first and logs the reply as the version.
 */
using System;
using GuiShared.Device.Hardware;

namespace ToolControlDevice.Hardware.TorqCheck
{
    internal class VersionCommand : BaseCommand {
        public VersionCommand(Action<CommandResults, string> callback = null) : base("ver", 2000, callback) { }
    }
}
