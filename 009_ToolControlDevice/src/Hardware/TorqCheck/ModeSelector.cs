/*
 * Reaches a mode by repeating bmode until a status update reports the desired mode. A null status
 * counts as not there yet. Stopping always reports Success with an empty response.
 */
using System;
using GuiShared.Device.Hardware;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.TorqCheck {
    internal class ModeSelector : AbstractCommandRepeater {
        private readonly Modes mDesiredMode;

        public ModeSelector(Modes desiredMode, Action<CommandResults, string> finishedCallback) : base(finishedCallback) {
            this.mDesiredMode = desiredMode;
        }

        /// <summary>
        /// Each repetition gets a new ModeButtonCommand wired to the callback the repeater passes
        /// in.
        /// </summary>
        protected override Func<Action<CommandResults, string>, BaseCommand> RepeatedCommandFactory => cb => new ModeButtonCommand(cb);

        protected override bool StopRepeating(CurrentStatus status, out CommandResults result, out string response) {
            result = CommandResults.Success;
            response = string.Empty;
            return status?.Mode == mDesiredMode;
        }
    }
}
