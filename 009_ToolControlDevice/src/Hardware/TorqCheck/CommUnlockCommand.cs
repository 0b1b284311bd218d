using System;
using GuiShared.Device.Hardware;

namespace ToolControlDevice.Hardware.TorqCheck {
    /// <summary>
    /// Second step of the unlock handshake: answers the "hello" reply.
    /// </summary>
    internal class CommUnlockCommand : BaseCommand {
        public CommUnlockCommand(string helloResponse, Action<CommandResults, string> callback = null) :
            base($"unlock={helloResponse?.Trim()}", 2000, callback) { }
    }
}
