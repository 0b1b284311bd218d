/*
 * Raises a date-changed event on the event aggregator when the local calendar date rolls over,
 * whether found by a one-shot timer set for just past midnight or by a system clock change that
 * the subclass reports through HandleTimeChangeSubscription. The constructor records today's date,
 * subscribes, and arms the timer. Each timer expiry or clock change compares dates, publishes
 * DateChangedEvent on a change, and then re-arms the timer. Dispose unsubscribes and releases the
 * timer.
 */
using System;

using Common;
using Common.Timers;

namespace ToolControlSystem
{
    public abstract class AbstractDateChangeMonitor : IDisposable
    {
        private OneShotTimer mTimer;
        private DateTime mLastDate;

        private readonly Common.EventAggregator.IEventAggregator mEventManager;

        /// <summary>
        /// Subclasses attach the callback to their time-change source when isSubscribing is true
        /// and detach it when it is false; the constructor makes the first call and Dispose makes
        /// the second.
        /// </summary>
        protected abstract void HandleTimeChangeSubscription(bool isSubscribing, Action onTimeChangedCallback);

        protected AbstractDateChangeMonitor(Common.EventAggregator.IEventAggregator eventManager)
        {
            Log.Write("Initializing DateChangeMonitor");

            mEventManager = eventManager;

            mLastDate = DateTime.Now.Date;
            // The 1000 ms given here does not decide the first expiry, because
            // SetupTimerForTomorrow below stops the timer and restarts it with the time left until
            // midnight.
            mTimer = new OneShotTimer(OnDateChangeTimerElapsed, 1000);

            // This abstract method is called from the base constructor, so values that the
            // subclass constructor body assigns are not yet set when it runs.
            HandleTimeChangeSubscription(true, OnSystemEventsTimeChanged);
            SetupTimerForTomorrow();
        }

        public void Dispose()
        {
            Log.Write("Disposing DateChangeMonitor");

            HandleTimeChangeSubscription(false, OnSystemEventsTimeChanged);

            if (mTimer != null)
            {
                mTimer.Dispose();
                mTimer = null;
            }
        }

        private void OnDateChangeTimerElapsed()
        {
            Log.Write("Date Change Timer Elapsed");
            CheckForDateChange();
        }

        private void CheckForDateChange()
        {
            // Only date parts are compared. A clock change within the same day publishes
            // UserChangedTimeEvent but no DateChangedEvent, and moving the clock back to yesterday
            // counts as a change.
            if (mLastDate.Date != DateTime.Now.Date)
            {
                Log.Write("Date Change Detected");
                mLastDate = DateTime.Now.Date;

                mEventManager.GetEvent<Events.DateChangedEvent>().Publish(new object());
            }

            // The timer is re-armed on every check, including one caused by a clock change,
            // because the distance to midnight has shifted.
            SetupTimerForTomorrow();
        }

        private void OnSystemEventsTimeChanged()
        {
            Log.Write(Log.Type.Information, "System time change event detected");
            // UserChangedTimeEvent is published before the date check, so its subscribers run
            // ahead of any DateChangedEvent subscribers.
            mEventManager.GetEvent<Events.UserChangedTimeEvent>().Publish(new object());

            CheckForDateChange();
        }

        private void SetupTimerForTomorrow()
        {
            // The timer is stopped first so that an earlier pending expiry cannot also fire.
            mTimer.Stop();

            DateTime time = DateTime.Now;
            DateTime tomorrow = time.Date.AddDays(1);  // midnight tonight

            // Example: at 23:59:30 the interval is 30000 + 10 = 30010 ms. The 10 ms margin keeps
            // the interval above zero at exactly midnight and makes the expiry land after the date
            // boundary.
            mTimer.Start((int)(tomorrow - time).TotalMilliseconds + 10);   // add 10 to ensure we don't end up with 0

            Log.Write("Date Change timer will expire in {0:F1} minutes", mTimer.Interval / 60000.0);
        }
    }
}
