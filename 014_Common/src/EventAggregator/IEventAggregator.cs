using Common.EventAggregator.Events;

namespace Common.EventAggregator
{
    /// <summary>
    /// Hands out one instance per event type, through which publishers and subscribers meet.
    /// </summary>
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }
}
