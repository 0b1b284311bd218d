using System;
using System.Text;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.TorqCheck {
    /// <summary>
    /// A text command to the wrench, sent with a carriage return; any reply completes it and is
    /// handed to the callback as text (padding nulls removed, line ends kept). A reply saying the
    /// port is locked leaves the callbacks pending, since TorqCheck unlocks and sends the command
    /// again.
    /// </summary>
    internal class BaseCommand : IHardwareCommandProvider {
        private readonly string mCommandText;
        private readonly Action<CommandResults, string> mCallback;
        private CommandResults mResult = CommandResults.Timeout;
        private string mResponse;

        public BaseCommand(string commandText, int timeoutMillisecs, Action<CommandResults, string> callback = null) {
            mCommandText = commandText;
            TimeoutMillisecs = timeoutMillisecs;
            mCallback = callback;
        }

        /// <summary>
        /// Set when the reply reports the communication port locked.
        /// </summary>
        public bool NeedsUnlock { get; private set; }

        public Action<CommandResults> ResultsCallback { get; set; }
        public HardwareResponseCodes Response { get; private set; }
        public string DeviceID { get; set; }
        public int TimeoutMillisecs { get; }

        public HardwareCommands GetHardwareCommand() => HardwareCommands.TorqCheckSend;

        public byte[] GetCommandPayload() => Encoding.ASCII.GetBytes(mCommandText + "\r");

        public bool ProcessResponse(byte[] responsePayload) {
            mResponse = Encoding.ASCII.GetString(responsePayload ?? new byte[0]).Replace("\0", "");
            NeedsUnlock = mResponse.IndexOf("locked", StringComparison.OrdinalIgnoreCase) >= 0;
            mResult = CommandResults.Success;
            return true;
        }

        public void Finished() {
            if (NeedsUnlock) {
                return;
            }
            var resultsCallback = ResultsCallback;
            ResultsCallback = null;
            OnFinished(mResult, mResult == CommandResults.Success ? mResponse : null);
            resultsCallback?.Invoke(mResult);
        }

        protected virtual void OnFinished(CommandResults result, string response) {
            mCallback?.Invoke(result, response);
        }
    }
}
