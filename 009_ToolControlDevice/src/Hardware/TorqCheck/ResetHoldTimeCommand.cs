/*
 * Builds the "holdtime=N" command, checking N before the base command is created.
 */
using System;
using GuiShared.Device.Hardware;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.TorqCheck {
    internal class ResetHoldTimeCommand : BaseCommand {
        private const int HOLD_TIME_SEC_MIN = 3;
        private const int HOLD_TIME_SEC_MAX = 120;

        public ResetHoldTimeCommand(int holdTimeSec, Action<CommandResults, string> callback = null) :
            base($"holdtime={ValidateHoldTime(holdTimeSec)}", 2000, callback) { }

        /// <summary>
        /// Accepts 3 to 120 inclusive, so 30 yields "holdtime=30", while 2 or 121 throws
        /// ArgumentOutOfRangeException and no command is built.
        /// </summary>
        public static int ValidateHoldTime(int holdTimeSec) {
            if (holdTimeSec < HOLD_TIME_SEC_MIN || holdTimeSec > HOLD_TIME_SEC_MAX) {
                throw new ArgumentOutOfRangeException($"{HOLD_TIME_SEC_MIN} <= Hold Time({holdTimeSec}) <= {HOLD_TIME_SEC_MAX}");
            }
            return holdTimeSec;
        }
    }
}
