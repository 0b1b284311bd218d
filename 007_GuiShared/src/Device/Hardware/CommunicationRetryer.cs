/*
 * Sends one command at a time and resends it on a one-shot timer until success is reported or the
 * retry budget runs out. Requests made while a response is pending are queued as closures that
 * call SendCommandWithRetry again. FinishCommand runs on a background task, where it clears the
 * waiting flag and starts the next queued request. CommandWasSuccessful stops the timer and
 * finishes. Running out of retries starts the failure callback in the background and then
 * finishes. Each command sets the timer interval from timeoutMillisecs, and RefreshTimeoutTimer
 * pushes the deadline out while a response is still incomplete.
 */
using System;
using System.Collections.Generic;
using Common;
using Common.Timers;

using ToolControlHardware.Communication.Commands;

namespace GuiShared.Device.Hardware
{
    public class CommunicationRetryer : IDisposable
    {
        public CommunicationRetryer(int retryAttempts, bool suppressQueuedCommandLogWrites = false, string idString = "")
        {
            // Zero is allowed and means a single send with no resends.
            if (retryAttempts < 0)
            {
                throw new ArgumentException("retryAttempts cannot be less than zero");
            }

            mAllowedRetries = retryAttempts;

            // The 1000 ms here is only an initial value; each command starts the timer with its
            // own timeout.
            mResendCommandTimer = new OneShotTimer(OnResendCommandTimerElapsed, 1000);

            mIdString = idString;
            mSuppressQueuedCommandLogWrites = suppressQueuedCommandLogWrites;
        }

        public void Dispose()
        {
            if (mResendCommandTimer != null)
            {
                mResendCommandTimer.Dispose();
                mResendCommandTimer = null;
            }

            mCommandQueue.Clear();
            mFailureCallback = null;
            mCommand = null;
        }

        System.Action                 mCommand;
        string                        mCommandName;
        System.Action                 mFailureCallback;
        /// <summary>
        /// Set under the queue lock on the first send and cleared only by FinishCommand's
        /// background task, so queued commands wait for that clear.
        /// </summary>
        bool                          mWaitingForResponse;
        

        readonly int                                  mAllowedRetries;
        readonly string                               mIdString;
        readonly bool                                 mSuppressQueuedCommandLogWrites;
        readonly Queue<System.Action>                 mCommandQueue = new Queue<System.Action>();
        readonly object                               mCommandQueueLock = new object();
        /// <summary>
        /// With retryAttempts 2: the first two timeouts resend, leaving 1 and then 0. The third
        /// timeout finds 0, so there are three sends in all before the failure callback.
        /// </summary>
        int                                           mRemainingSendAttempts;
        OneShotTimer                                  mResendCommandTimer;

        public void SendCommandWithRetry(System.Action command, System.Action failureCallback, int timeoutMillisecs, string commandName)
        {
            lock(mCommandQueueLock)
            {
                if (mWaitingForResponse)
                {
                    if(!mSuppressQueuedCommandLogWrites)
                    {
                        Log.Write(Log.Type.Warning, $"{mIdString} Got request to write {commandName} queue size {mCommandQueue.Count + 1} with while waiting for previous command {mCommandName} response ... queue the command");
                    }
                    // The queued closure re-enters this method, so it takes the same path as a new
                    // request once FinishCommand dequeues it.
                    mCommandQueue.Enqueue(() => SendCommandWithRetry(command, failureCallback, timeoutMillisecs, commandName));
                    return;
                }

                mWaitingForResponse = true;
            }


            mFailureCallback      = failureCallback;
            mCommand              = command;
            mCommandName          = commandName;
            mRemainingSendAttempts = mAllowedRetries;
            // The timer starts before the command runs, so the timeout also covers the send
            // itself.
            mResendCommandTimer.Start(timeoutMillisecs);
            
            try
            {
                mCommand?.Invoke();
            }
            catch(Exception ex)
            {
                Log.Write(ex);

                // If our command failed, we effectively have cancelled our retries
                mRemainingSendAttempts = 0;
                // With attempts at zero, the background elapse skips resending and goes directly
                // to the failure callback and FinishCommand.
                mResendCommandTimer.Stop();

                // Calling the timer elapse synchronously could cause a race condition, so start
                // it in the background so we let the send command method exit.
                BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() => OnResendCommandTimerElapsed());
                return;
            }
        }

        private void FinishCommand()
        {
            BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync( () =>
            {
                lock (mCommandQueueLock)
                {
                    mWaitingForResponse = false;
                    if(mCommandQueue.Count != 0)
                    {
                        // The next queued command starts while this lock is held. The lock is
                        // reentrant, so its own lock in SendCommandWithRetry succeeds.
                        mCommandQueue.Dequeue().Invoke();
                    }
                }
            });
        }

        public void CommandWasSuccessful()
        {
            mResendCommandTimer.Stop();
            FinishCommand();
        }

        public void RefreshTimeoutTimer(int timeoutMillisecs)
        {
            // Does nothing when no command is pending; the null check covers a call made after
            // Dispose.
            if (mWaitingForResponse)
            {
                mResendCommandTimer?.Reset(timeoutMillisecs);
            }
        }

        private void OnResendCommandTimerElapsed()
        {
            // Post-decrement: the test uses the count before it drops, which gives one resend for
            // each allowed retry.
            if(mRemainingSendAttempts-- > 0)
            {
                Log.Write($"Retrying {mCommandName} command to {mIdString} after {mResendCommandTimer.Interval:0.0} mSecs");

                try
                {
                    mCommand?.Invoke();
                }
                catch(Exception ex)
                {
                    Log.Write(ex);
                }

                // The timer is restarted even if this resend threw, so a failing send still uses
                // up its attempts.
                mResendCommandTimer.Start();
            }
            else
            {
                // Copied to a local first because FinishCommand may start a queued command that
                // replaces mFailureCallback before the background task runs.
                var failureCallback = mFailureCallback;
                BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(()=> failureCallback?.Invoke());
                FinishCommand();
            }
        }
    }
}
