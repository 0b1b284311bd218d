using System;
using System.Collections.Generic;
using System.Threading;

namespace Common.Timers
{
    /// <summary>
    /// Calls its action once, on a pool thread, when the interval has passed after Start. Start
    /// and Reset while running start the interval over; Stop cancels the pending call.
    /// </summary>
    public class OneShotTimer : IDisposable
    {
        // Started timers are kept here until they fire or stop, so that one nobody else holds
        // (started and forgotten) is not collected before it fires.
        private static readonly HashSet<OneShotTimer> sPending = new HashSet<OneShotTimer>();

        private readonly Action<OneShotTimer> mAction;
        private readonly object mLock = new object();
        private Timer mTimer;
        private bool mDisposed;

        public OneShotTimer(Action action, int intervalMsecs) : this(timer => action(), intervalMsecs)
        {
        }

        public OneShotTimer(Action<OneShotTimer> action, int intervalMsecs)
        {
            mAction = action;
            Interval = intervalMsecs;
        }

        /// <summary>
        /// Milliseconds from Start to the call.
        /// </summary>
        public double Interval { get; private set; }

        /// <summary>
        /// True from Start until the call is made or the timer is stopped.
        /// </summary>
        public bool Enabled { get; private set; }

        public void Start()
        {
            Start((int)Interval);
        }

        public void Start(int intervalMsecs)
        {
            lock (mLock)
            {
                if (mDisposed)
                {
                    return;
                }

                mTimer?.Dispose();
                Interval = intervalMsecs;
                Enabled = true;
                Timer timer = null;
                timer = new Timer(x => OnElapsed(timer), null, Timeout.Infinite, Timeout.Infinite);
                mTimer = timer;
                SetPending(true);
                timer.Change(Math.Max(0, intervalMsecs), Timeout.Infinite);
            }
        }

        public void Reset()
        {
            Start();
        }

        public void Reset(int intervalMsecs)
        {
            Start(intervalMsecs);
        }

        public void Stop()
        {
            lock (mLock)
            {
                Enabled = false;
                SetPending(false);
                mTimer?.Dispose();
                mTimer = null;
            }
        }

        public void Dispose()
        {
            lock (mLock)
            {
                Stop();
                mDisposed = true;
            }
        }

        private void SetPending(bool pending)
        {
            lock (sPending)
            {
                if (pending)
                {
                    sPending.Add(this);
                }
                else
                {
                    sPending.Remove(this);
                }
            }
        }

        private void OnElapsed(Timer timer)
        {
            lock (mLock)
            {
                // A timer replaced by a later Start, or stopped, no longer calls.
                if (!Enabled || !ReferenceEquals(timer, mTimer))
                {
                    return;
                }
                Enabled = false;
                SetPending(false);
            }

            try
            {
                mAction(this);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }
    }
}
