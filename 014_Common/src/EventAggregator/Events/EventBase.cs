namespace Common.EventAggregator.Events
{
    /// <summary>
    /// Base of every event handed out by an event aggregator.
    /// </summary>
    public abstract class EventBase
    {
        /// <summary>
        /// Set by the aggregator that created the event; null calls UIThread subscribers directly.
        /// </summary>
        public IDispatcherFacade UIDispatcher { get; internal set; }
    }
}
