/*
 * Declares two event types for the event aggregator, one for a date rollover and one for a system
 * time change, each published with a plain object as its payload.
 */
using Common.EventAggregator.Events;

namespace ToolControlSystem
{
    public class Events
    {
        public class DateChangedEvent : CompositePresentationEvent<object>
        {
        }

        public class UserChangedTimeEvent : CompositePresentationEvent<object>
        {
        }
    }
}
