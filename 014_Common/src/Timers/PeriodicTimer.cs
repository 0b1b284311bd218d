using System;
using System.Threading;

namespace Common.Timers
{
    /// <summary>
    /// Calls its action on a pool thread every interval, from one interval after Start until Stop.
    /// </summary>
    public class PeriodicTimer : IDisposable
    {
        private readonly Action mAction;
        private readonly int mIntervalMsecs;
        private readonly Timer mTimer;

        public PeriodicTimer(Action action, int intervalMsecs)
        {
            mAction = action;
            mIntervalMsecs = intervalMsecs;
            mTimer = new Timer(x => OnElapsed(), null, Timeout.Infinite, Timeout.Infinite);
        }

        public void Start()
        {
            mTimer.Change(mIntervalMsecs, mIntervalMsecs);
        }

        public void Stop()
        {
            mTimer.Change(Timeout.Infinite, Timeout.Infinite);
        }

        public void Dispose()
        {
            mTimer.Dispose();
        }

        private void OnElapsed()
        {
            try
            {
                mAction();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }
    }
}
