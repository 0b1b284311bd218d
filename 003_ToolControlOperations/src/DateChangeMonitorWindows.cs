/*
 * Forwards Windows system time-change notifications to the base monitor's callback. The
 * subscribing call attaches a handler that ignores sender and arguments. The unsubscribing call
 * detaches that same stored delegate.
 */
using System;
using System.Timers;
using Common;
using Common.EventAggregator;
using static ToolControlSystem.Events;
using ToolControlSystem;

namespace ToolControlOperations
{
    public class DateChangeMonitorWindows : AbstractDateChangeMonitor
    {
        private EventHandler mTimeChangedHandler;

        public DateChangeMonitorWindows(IEventAggregator eventManager)
            : base(eventManager)
        {
        }
        protected override void HandleTimeChangeSubscription(bool isSubscribing, Action onTimeChangedCallback)
        {
            if (isSubscribing)
            {
                // The handler is stored so that the identical delegate can be removed later.
                // Subscribing twice replaces it, leaving only the latest one removable.
                mTimeChangedHandler = (_s, _e) =>
                {
                    onTimeChangedCallback();
                };
                Microsoft.Win32.SystemEvents.TimeChanged += mTimeChangedHandler;
            }
            else
            {
                Microsoft.Win32.SystemEvents.TimeChanged -= mTimeChangedHandler;
                mTimeChangedHandler = null;
            }
        }
    }
}
