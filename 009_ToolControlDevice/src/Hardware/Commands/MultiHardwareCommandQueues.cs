using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Commands
{
    /// <summary>
    /// Starts several queues together and calls back once: with the last Success, or with the first
    /// failure.
    /// </summary>
    public class MultiHardwareCommandQueues
    {
        private readonly object mLockObject = new object();
        private Action<ConditionInfo> mCallback;
        private int mQueueCompleteCountdown;

        public MultiHardwareCommandQueues(List<HardwareCommandQueue> commandQueues, Action<ConditionInfo> callback)
        {
            mCallback = callback;
            mQueueCompleteCountdown = commandQueues.Count();

            // Queues start within the constructor, so a queue that finishes at once calls
            // OnQueueComplete before construction returns. With zero queues the callback never
            // fires.
            commandQueues.ForEach(q => q.Start(OnQueueComplete));
        }

        public void OnQueueComplete(ConditionInfo result)
        {
            lock (mLockObject)
            {
                if (mQueueCompleteCountdown == 0)
                {
                    return;
                }

                mQueueCompleteCountdown--;

                if (result.Condition != ConditionCodes.Success)
                {
                    // A failure forces the countdown to zero so it is reported now, and later
                    // results are ignored by the check above.
                    mQueueCompleteCountdown = 0;
                }

                if (mQueueCompleteCountdown != 0)
                {
                    return;
                }

                mCallback?.Invoke(result);
                // Cleared so the callback can fire at most once.
                mCallback = null;
            }
        }
    }
}
