using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Linq;
using Common;
using Common.EventAggregator.Events;
using Database.Getters;
using Database.Update;
using ToolControlSystem.Wcf;
using static GuiShared.Events;

namespace ToolControlGUI.Dashboard
{
    /// <summary>
    /// The newest events of the event log, newest first. A refresh reads the last day's events;
    /// events the service reports in between are added as they arrive.
    /// </summary>
    public class RecentEventsWidgetVM : AbstractDashboardWidget
    {
        /// <summary>
        /// How many events the widget keeps.
        /// </summary>
        public const int MaxEvents = 20;

        private readonly object mEventsLock = new object();
        private List<WcfEventLog> mEvents = new List<WcfEventLog>();

        public RecentEventsWidgetVM(IDisplayManagerInfo info, int? currentLocationIdOverride) : base(info, currentLocationIdOverride)
        {
            mInfo.EventManager.GetEvent<EventUpdateEvent>().Subscribe(OnEventUpdate, ThreadOption.BackgroundThread, true);
        }

        /// <summary>
        /// The events shown, newest first.
        /// </summary>
        public ReadOnlyCollection<WcfEventLog> RecentEvents
        {
            get
            {
                lock (mEventsLock)
                {
                    return mEvents.AsReadOnly();
                }
            }
        }

        public override void Refresh(DbConnection dbConnection, IssuedToolTempDb issuedToolTemp)
        {
            var now = DateTime.Now;
            var events = new WcfEventLogGetter(dbConnection).FilterByEventTime(now.AddDays(-1), now);
            SetEvents(events);
        }

        private void OnEventUpdate(WcfEventLog[] events)
        {
            BaseExceptionHelper.ExceptionCatchAndLog(() =>
            {
                if (events == null || events.Length == 0)
                {
                    return;
                }
                List<WcfEventLog> merged;
                lock (mEventsLock)
                {
                    merged = mEvents.Concat(events).ToList();
                }
                SetEvents(merged);
            });
        }

        /// <summary>
        /// Keeps the newest MaxEvents events, one per id.
        /// </summary>
        private void SetEvents(IEnumerable<WcfEventLog> events)
        {
            lock (mEventsLock)
            {
                mEvents = events.GroupBy(e => e.ID).Select(g => g.First())
                    .OrderByDescending(e => e.EventTime).ThenByDescending(e => e.ID)
                    .Take(MaxEvents).ToList();
            }
            OnPropertyChanged(nameof(RecentEvents));
        }

        public override void Dispose()
        {
            mInfo.EventManager.GetEvent<EventUpdateEvent>().Unsubscribe(OnEventUpdate);
        }
    }
}
