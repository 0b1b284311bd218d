using System;
using System.Collections.Generic;
using Common.EventAggregator.Events;

namespace Common.EventAggregator
{
    /// <summary>
    /// Creates each event type on first request and keeps it. Subscribers that ask for
    /// ThreadOption.UIThread are called through the dispatcher given here.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> mEvents = new Dictionary<Type, EventBase>();
        private readonly IDispatcherFacade mUIDispatcher;

        public EventAggregator(IDispatcherFacade uiDispatcher)
        {
            mUIDispatcher = uiDispatcher;
        }

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (mEvents)
            {
                if (!mEvents.TryGetValue(typeof(TEventType), out EventBase existing))
                {
                    existing = new TEventType { UIDispatcher = mUIDispatcher };
                    mEvents.Add(typeof(TEventType), existing);
                }
                return (TEventType)existing;
            }
        }
    }
}
