using System;
using System.Threading;

namespace Common.Timers
{
    /// <summary>
    /// Counts down whole seconds from Start: the tick action gets the seconds left once a second,
    /// and the expired action runs once when none are left. Stop halts the countdown.
    /// </summary>
    public class ProgressTimer : IDisposable
    {
        private readonly Action mExpiredAction;
        private readonly int mNumSeconds;
        private readonly Action<int> mTickAction;
        private readonly object mLock = new object();
        private readonly Timer mTimer;
        private int mSecondsLeft;
        private bool mDisposed;

        public ProgressTimer(Action expiredAction, int numSeconds, Action<int> tickAction)
        {
            mExpiredAction = expiredAction;
            mNumSeconds = numSeconds;
            mTickAction = tickAction;
            mTimer = new Timer(x => OnTick(), null, Timeout.Infinite, Timeout.Infinite);
        }

        public void Start()
        {
            lock (mLock)
            {
                if (mDisposed)
                {
                    return;
                }
                mSecondsLeft = mNumSeconds;
                mTimer.Change(1000, 1000);
            }
        }

        public void Stop()
        {
            lock (mLock)
            {
                if (!mDisposed)
                {
                    mTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
        }

        public void Dispose()
        {
            lock (mLock)
            {
                mDisposed = true;
                mTimer.Dispose();
            }
        }

        private void OnTick()
        {
            int secondsLeft;
            lock (mLock)
            {
                if (mDisposed || mSecondsLeft <= 0)
                {
                    return;
                }
                secondsLeft = --mSecondsLeft;
                if (secondsLeft == 0)
                {
                    mTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }

            try
            {
                if (secondsLeft > 0)
                {
                    mTickAction?.Invoke(secondsLeft);
                }
                else
                {
                    mExpiredAction?.Invoke();
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }
    }
}
