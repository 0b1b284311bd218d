using System;
using System.Threading;

namespace Common
{
    /// <summary>
    /// Runs its action on a pool thread for requests, at most once per interval: a request made
    /// sooner waits until the interval since the last run has passed, and requests made meanwhile
    /// give that one run. An immediate request runs as soon as no run is active. While suspended,
    /// requests are kept and run when the suspension ends.
    /// </summary>
    public class Throttler : IDisposable
    {
        private readonly Action mAction;
        private readonly int mIntervalMsecs;
        private readonly object mLock = new object();
        private readonly Timer mTimer;
        private bool mPending;
        private bool mPendingImmediate;
        private bool mSuspendAction;
        private bool mSuspendNonImmediateAction;
        private bool mDisposed;
        private DateTime mLastRun = DateTime.MinValue;

        public Throttler(Action action, int intervalMsecs)
        {
            mAction = action;
            mIntervalMsecs = intervalMsecs;
            mTimer = new Timer(x => OnTimerElapsed(), null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// True while the action runs.
        /// </summary>
        public bool ActionActive { get; private set; }

        /// <summary>
        /// Holds back every run while true.
        /// </summary>
        public bool SuspendAction
        {
            get { return mSuspendAction; }
            set
            {
                lock (mLock)
                {
                    mSuspendAction = value;
                    Schedule();
                }
            }
        }

        /// <summary>
        /// Holds back runs that only non-immediate requests asked for while true.
        /// </summary>
        public bool SuspendNonImmediateAction
        {
            get { return mSuspendNonImmediateAction; }
            set
            {
                lock (mLock)
                {
                    mSuspendNonImmediateAction = value;
                    Schedule();
                }
            }
        }

        public void RequestAction(bool immediate = false)
        {
            lock (mLock)
            {
                mPending = true;
                mPendingImmediate |= immediate;
                Schedule();
            }
        }

        public void Dispose()
        {
            lock (mLock)
            {
                mDisposed = true;
                mPending = false;
                mTimer.Dispose();
            }
        }

        /// <summary>
        /// Called under the lock: sets the timer for the pending request, if it may run.
        /// </summary>
        private void Schedule()
        {
            if (mDisposed || !mPending || ActionActive || !MayRun())
            {
                return;
            }

            int delay = 0;
            if (!mPendingImmediate)
            {
                double sinceLastRun = (DateTime.Now - mLastRun).TotalMilliseconds;
                delay = (int)Math.Max(0, Math.Min(mIntervalMsecs, mIntervalMsecs - sinceLastRun));
            }
            mTimer.Change(delay, Timeout.Infinite);
        }

        private bool MayRun()
        {
            return !mSuspendAction && (mPendingImmediate || !mSuspendNonImmediateAction);
        }

        private void OnTimerElapsed()
        {
            lock (mLock)
            {
                if (mDisposed || !mPending || ActionActive || !MayRun())
                {
                    return;
                }
                mPending = false;
                mPendingImmediate = false;
                ActionActive = true;
                mLastRun = DateTime.Now;
            }

            try
            {
                mAction();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            finally
            {
                lock (mLock)
                {
                    ActionActive = false;
                    // Requests made during the run get their own run.
                    Schedule();
                }
            }
        }
    }
}
