using System;
using System.Threading;

namespace Common
{
    /// <summary>
    /// Runs its action on a pool thread once the delay has passed without a new request; each
    /// request starts the delay over.
    /// </summary>
    public class Delayer
    {
        private readonly Action mAction;
        private readonly int mDelayMsecs;
        private readonly Timer mTimer;

        public Delayer(Action action, int delayMsecs)
        {
            mAction = action;
            mDelayMsecs = delayMsecs;
            mTimer = new Timer(x => OnTimerElapsed(), null, Timeout.Infinite, Timeout.Infinite);
        }

        public void RequestAction()
        {
            mTimer.Change(mDelayMsecs, Timeout.Infinite);
        }

        private void OnTimerElapsed()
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
