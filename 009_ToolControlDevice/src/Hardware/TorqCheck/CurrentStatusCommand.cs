using System;
using GuiShared.Device.Hardware;

namespace ToolControlDevice.Hardware.TorqCheck {
    /// <summary>
    /// Polls the status; the callback gets the parsed status, or null with Failure_BadData when the
    /// reply cannot be read.
    /// </summary>
    internal class CurrentStatusCommand : BaseCommand {
        private readonly Action<CommandResults, CurrentStatus> mStatusCallback;

        public CurrentStatusCommand(Action<CommandResults, CurrentStatus> callback) : base("#1", 2000) {
            mStatusCallback = callback;
        }

        protected override void OnFinished(CommandResults result, string response) {
            var status = result == CommandResults.Success ? CurrentStatus.Parse(response) : null;
            if (result == CommandResults.Success && status == null) {
                result = CommandResults.Failure_BadData;
            }
            mStatusCallback?.Invoke(result, status);
        }
    }
}
