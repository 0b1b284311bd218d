/*
 * Reaches a target number by repeating btarget and checking each status update. It stops with
 * Success on a match. It stops with UnexpectedResult and "Target not found" once the observed
 * number passes over the desired one without matching.
 */
using System;
using GuiShared.Device.Hardware;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.TorqCheck {
    internal class TargetSelector : AbstractCommandRepeater {
        private readonly int mDesiredTarget;
        private int? mLastObservedTarget = null;

        public TargetSelector(int desiredTarget, Action<CommandResults, string> finishedCallback) : base(finishedCallback) {
            this.mDesiredTarget = desiredTarget;
        }

        protected override Func<Action<CommandResults, string>, BaseCommand> RepeatedCommandFactory => cb => new TargetButtonCommand(cb);

        protected override bool StopRepeating(CurrentStatus status, out CommandResults result, out string response) {
            result = CommandResults.Success;
            response = string.Empty;
            if (status == null) {
                return false;
            }

            if (status.TargetNum == mDesiredTarget) {
                return true;
            }

            if (mLastObservedTarget != null) {
                int? lastTarget = mLastObservedTarget;
                // A drop in the number means the cycle wrapped, so 15 is subtracted from the
                // previous value to keep the comparison linear; last 14 with current 2 becomes -1
                // and 2.
                if (lastTarget > status.TargetNum) {
                    lastTarget -= 15;
                }

                // Fails when the desired number lies strictly between the previous and current
                // number, either directly or shifted down by 15; desired 4 with last 3 and current
                // 5 fails, and so does desired 1 with last 14 and current 2 (-1 < 1 < 2).
                if ((lastTarget < mDesiredTarget
                    && mDesiredTarget < status.TargetNum)
                    || (lastTarget < mDesiredTarget - 15
                    && mDesiredTarget - 15 < status.TargetNum)
                ) {
                    result = CommandResults.UnexpectedResult;
                    response = "Target not found";
                    return true;
                }
            }

            mLastObservedTarget = status.TargetNum;
            return false;
        }
    }
}
