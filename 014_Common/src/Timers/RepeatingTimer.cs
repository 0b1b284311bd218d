using System;
using System.Threading;

namespace Common.Timers
{
    /// <summary>
    /// Calls its action on a pool thread an interval after Start, and again an interval after each
    /// call has finished, until Stop. Calls never overlap.
    /// </summary>
    public class RepeatingTimer : IDisposable
    {
        private readonly Action mAction;
        private readonly int mIntervalMsecs;
        private readonly object mLock = new object();
        private readonly Timer mTimer;
        private bool mEnabled;
        private bool mDisposed;

        public RepeatingTimer(Action action, int intervalMsecs)
        {
            mAction = action;
            mIntervalMsecs = intervalMsecs;
            mTimer = new Timer(x => OnElapsed(), null, Timeout.Infinite, Timeout.Infinite);
        }

        public void Start()
        {
            lock (mLock)
            {
                if (mDisposed)
                {
                    return;
                }
                mEnabled = true;
                mTimer.Change(mIntervalMsecs, Timeout.Infinite);
            }
        }

        public void Stop()
        {
            lock (mLock)
            {
                mEnabled = false;
                if (!mDisposed)
                {
                    mTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
        }

        /// <summary>
        /// Makes the call now instead of at the end of the interval; the next interval counts from
        /// this call.
        /// </summary>
        public void ForceExpire()
        {
            lock (mLock)
            {
                if (!mDisposed)
                {
                    mTimer.Change(0, Timeout.Infinite);
                }
            }
        }

        public void Dispose()
        {
            lock (mLock)
            {
                mEnabled = false;
                mDisposed = true;
                mTimer.Dispose();
            }
        }

        private void OnElapsed()
        {
            try
            {
                // The lock keeps a forced call from overlapping a timed one.
                lock (mAction)
                {
                    mAction();
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            lock (mLock)
            {
                if (mEnabled && !mDisposed)
                {
                    mTimer.Change(mIntervalMsecs, Timeout.Infinite);
                }
            }
        }
    }
}
