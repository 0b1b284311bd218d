/*
 * Runs several command queues at once and merges their outcomes into one callback. With a
 * constructor callback the queues start immediately and OnQueueComplete reports once: a failure as
 * soon as it arrives, or the last result after every queue has succeeded. Without one,
 * QueuesFinishedWithGatheredErrors starts them later, waits for all of them and combines every
 * failure into one condition. A shared lock serializes the completion handlers and their counters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Commands
{
    public class MultiHardwareCommandQueues
    {
        private readonly object mLockObject = new object();
        private Action<ConditionInfo> mCallback;
        /// <summary>
        /// Queues still to report in constructor mode; once it reaches zero the merged result has
        /// been sent and later reports are ignored.
        /// </summary>
        private int mQueueCompleteCountdown;

        private readonly List<HardwareCommandQueue> mCommandQueues;

        /// <summary>
        /// With a callback the queues start at once; without one they wait for
        /// QueuesFinishedWithGatheredErrors.
        /// </summary>
        public MultiHardwareCommandQueues(List<HardwareCommandQueue> commandQueues, Action<ConditionInfo> callback = null)
        {
            mCommandQueues = commandQueues;
            mCallback = callback;
            mQueueCompleteCountdown = commandQueues.Count();

            if (callback != null)
            {
                commandQueues.ForEach(q => q.Start(OnQueueComplete));
            }
        }

        /// <summary>
        /// Starts the queues and calls back once all have finished: Success when every queue
        /// succeeded, otherwise the first failure with the details of all failures.
        /// </summary>
        public void QueuesFinishedWithGatheredErrors(Action<ConditionInfo> callback)
        {
            // The tally and error list are local to this call and captured by each queue's
            // handler.
            var errors = new List<ConditionInfo>();
            int remaining = mCommandQueues.Count;
            if (remaining == 0)
            {
                // With no queues, Success is reported at once rather than waiting for handlers
                // that would never run.
                callback?.Invoke(new ConditionInfo(ConditionCodes.Success, ConditionLocations.Default, null));
                return;
            }

            mCommandQueues.ForEach(q => q.Start(result =>
            {
                lock (mLockObject)
                {
                    if (result.Condition != ConditionCodes.Success)
                    {
                        errors.Add(result);
                    }

                    // Decremented under the lock so exactly one handler sees zero and reports.
                    if (--remaining == 0)
                    {
                        // Errors are in completion order: if queue A ends with DeviceBusy and then
                        // B with DeviceError, the result carries A's DeviceBusy and location, with
                        // the details of both joined by "; ".
                        callback?.Invoke(errors.Count == 0
                            ? new ConditionInfo(ConditionCodes.Success, ConditionLocations.Default, null)
                            : new ConditionInfo(errors[0].Condition, errors[0].Location, string.Join("; ", errors.Select(e => $"{e.Condition} {e.Details}"))));
                    }
                }
            }));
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
                    // A failure ends the countdown early, so it is reported immediately; with
                    // three queues and the first failing, the other two are ignored when they
                    // finish.
                    mQueueCompleteCountdown = 0;
                }

                if (mQueueCompleteCountdown != 0)
                {
                    return;
                }

                mCallback?.Invoke(result);
                mCallback = null;
            }
        }
    }
}
