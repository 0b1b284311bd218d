/*
 * Logs an employee out after inactivity: a one-shot timer runs while someone is signed in, and
 * each call to the static Reset restarts it. Only one monitor is current at a time, held in a
 * static field so Reset can reach it, and creating a new monitor disposes the previous one.
 * Sign-in and sign-out arrive through CurrentEmployeeUpdatedEvent on a background thread, so timer
 * state changes happen under a lock. Subclasses supply the timeout and can take over an elapsed
 * timer; otherwise expiry raises InactivityTimeoutEvent, and TimeoutConditionClearedEvent is
 * raised when Stop finds the timer no longer running.
 */
using Common;
using Common.EventAggregator.Events;
using Common.Timers;
using ToolControlSystem;
using ToolControlSystem.Wcf;

namespace GuiShared
{
    public abstract class AbstractLogoutMonitor
    {
        public delegate void SimpleDelegate();
        /// <summary>
        /// The monitor that the static Reset forwards to; replaced by each new monitor and cleared
        /// by Dispose.
        /// </summary>
        protected static AbstractLogoutMonitor mCurrentLogoutMonitor;

        public event SimpleDelegate InactivityTimeoutEvent;
        public event SimpleDelegate TimeoutConditionClearedEvent;
        protected readonly object mLockObject = new object();
        protected IDisplayManagerBase mInfo;
        private OneShotTimer mTimer;

        protected bool mIsIgnoreMode;
        protected bool mIsLoggedOut;

        private int mEnforcedMinimumTimeoutSeconds;

        public AbstractLogoutMonitor(IDisplayManagerBase info)
        {
            lock (mLockObject)
            {
                mCurrentLogoutMonitor?.Dispose();
                mCurrentLogoutMonitor = this;
            }

            mInfo = info;
            mIsLoggedOut = true;

            // The one-second period is only the initial setting; Reset_NonStatic starts the timer
            // with the computed interval.
            mTimer = new OneShotTimer(OnTimerElapsed, WcfGeneral.MillisecondsPerSecond);

            // Handler runs on a background thread, which is why the timer fields are guarded by
            // mLockObject.
            mInfo.EventManager.GetEvent<Events.CurrentEmployeeUpdatedEvent>().Subscribe(OnCurrentEmployeeUpdatedEvent, ThreadOption.BackgroundThread, true);
        }

        public virtual void Dispose()
        {
            mInfo.EventManager.GetEvent<Events.CurrentEmployeeUpdatedEvent>().Unsubscribe(OnCurrentEmployeeUpdatedEvent);

            lock (mLockObject)
            {
                if (mTimer != null)
                {
                    mTimer.Dispose();
                    mTimer = null;
                }

                // Clears the static reference only while this monitor is still the current
                // one.
                if (mCurrentLogoutMonitor == this)
                {
                    mCurrentLogoutMonitor = null;
                }
            }
        }

        protected virtual void OnCurrentEmployeeUpdatedEvent(WcfEmployee employee)
        {
            // A null employee counts as logged out.
            LoginUpdated((employee?.Id ?? EmployeeDefaults.EmployeeLocked.Id) == EmployeeDefaults.EmployeeLocked.Id);
        }

        /// <summary>
        /// Turns logout on and off. On turn on Reset is called to start the timer again. This would be externally
        /// called on a login/logout so be sparing with the logging.
        /// </summary>
        protected void LoginUpdated(bool isLoggedOut)
        {
            lock (mLockObject)
            {
                mIsLoggedOut = isLoggedOut;

                if (isLoggedOut)
                {
                    Stop(true);
                }
                else
                {
                    Reset_NonStatic(true);
                }
            }
        }

        /// <summary>
        /// Reset timer if we are waiting for timeout.
        /// </summary>
        public static void Reset(bool writeLog = false)
        {
            mCurrentLogoutMonitor?.Reset_NonStatic(writeLog);
        }

        /// <summary>
        /// Does nothing once disposed. The timer is always stopped first and restarted only for a
        /// signed-in user outside ignore mode. An enforced minimum above zero caps the subclass
        /// interval: 300 s with 120 enforced gives 120 s, and an interval of 0 gives 120 s. A final
        /// interval of 0 starts no timer, so there is no timeout.
        /// </summary>
        protected void Reset_NonStatic(bool writeLog = false)
        {
            if (mTimer == null) return;

            lock (mLockObject)
            {
                Stop();

                if (mIsLoggedOut || mIsIgnoreMode)
                {
                    return;
                }

                int intervalInSeconds = GetIntervalInSeconds();

                if(mEnforcedMinimumTimeoutSeconds > 0)
                {
                    if(intervalInSeconds > 0)
                        intervalInSeconds = System.Math.Min(intervalInSeconds, mEnforcedMinimumTimeoutSeconds);
                    else
                        intervalInSeconds = (mEnforcedMinimumTimeoutSeconds == -1) ? 0 : mEnforcedMinimumTimeoutSeconds;
                }

                var intervalInMilliseconds = intervalInSeconds * WcfGeneral.MillisecondsPerSecond;

                if (intervalInMilliseconds != 0)
                {
                    if (writeLog)
                    {
                        Common.Log.Write($"Starting timer for {intervalInMilliseconds} milliseconds");
                    }

                    mTimer.Start(intervalInMilliseconds);
                }
            }
        }

        public int EnforcedMinimumTimeoutSeconds
        {
            get { return mEnforcedMinimumTimeoutSeconds; }
            // Takes effect at once by recomputing the interval and restarting the timer.
            set
            {
                Log.Write($"Changing enforced minimum timeout seconds from {mEnforcedMinimumTimeoutSeconds} to {value}");
                mEnforcedMinimumTimeoutSeconds = value;
                Reset_NonStatic();
            }
        }

        /// <summary>
        /// A running timer is stopped quietly. If it is not running, because it already elapsed or
        /// was never started, TimeoutConditionClearedEvent is raised instead, while the lock is
        /// held.
        /// </summary>
        protected void Stop(bool writeLog = false)
        {
            lock (mLockObject)
            {
                if (mTimer.Enabled)
                {
                    if (writeLog)
                    {
                        Common.Log.Write("Stopping timer");
                    }
                    mTimer.Stop();
                    return;
                }

                TimeoutConditionClearedEvent?.Invoke();
            }
        }

        /// <summary>
        /// Stops the timer first, so the next Stop sees it idle and reports the timeout condition
        /// cleared.
        /// </summary>
        private void OnTimerElapsed()
        {
            lock (mLockObject)
            {
                mTimer.Stop();

                if (mIsLoggedOut || mIsIgnoreMode)
                {
                    Common.Log.Write("Timer elapsed: Ignore Mode");
                    return;
                }

                if (!SpecialTimerElapsedHandler())
                {
                    Common.Log.Write("Timer elapsed: Inactivity Timeout");
                    InactivityTimeoutEvent?.Invoke();
                }
            }
        }

        /// <summary>
        /// Returning true means the subclass handled the expiry, and InactivityTimeoutEvent is not
        /// raised.
        /// </summary>
        protected virtual bool SpecialTimerElapsedHandler()
        {
            return false;
        }

        protected abstract int GetIntervalInSeconds();
    }
}
