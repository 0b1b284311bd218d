using Common.EventAggregator.Events;

namespace ToolControlDevice.Hardware.LockerHub {
    /// <summary>
    /// Nesting container for locker hub event types.
    /// </summary>
    public class Events {
        public class TipProcessTransitionEvent : CompositePresentationEvent<TipProcessTransitions> { }

        /// <summary>
        /// An error the user must see was reported during a locker hub process; no payload.
        /// </summary>
        public class LockerHubUserErrorReportedEvent : CompositePresentationEvent<object> { }
    }
}
