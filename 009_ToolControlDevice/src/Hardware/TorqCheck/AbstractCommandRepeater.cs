using System;
using GuiShared.Device.Hardware;

namespace ToolControlDevice.Hardware.TorqCheck {
    /// <summary>
    /// Sends one command per status update, never two at once, until StopRepeating says the
    /// status is reached; a failed command stops it with that result. The finished callback is
    /// called once.
    /// </summary>
    internal abstract class AbstractCommandRepeater : ISelector {
        private readonly Action<CommandResults, string> mFinishedCallback;
        private bool mCommandOutstanding;

        protected AbstractCommandRepeater(Action<CommandResults, string> finishedCallback) {
            mFinishedCallback = finishedCallback;
        }

        public bool IsActive { get; private set; } = true;

        protected abstract Func<Action<CommandResults, string>, BaseCommand> RepeatedCommandFactory { get; }

        protected abstract bool StopRepeating(CurrentStatus status, out CommandResults result, out string response);

        public BaseCommand GetNextCommand(CurrentStatus status) {
            if (!IsActive || mCommandOutstanding) {
                return null;
            }

            if (StopRepeating(status, out CommandResults result, out string response)) {
                Finish(result, response);
                return null;
            }

            mCommandOutstanding = true;
            return RepeatedCommandFactory((commandResult, commandResponse) => {
                mCommandOutstanding = false;
                if (commandResult != CommandResults.Success) {
                    Finish(commandResult, commandResponse);
                }
            });
        }

        private void Finish(CommandResults result, string response) {
            IsActive = false;
            mFinishedCallback?.Invoke(result, response);
        }
    }
}
