/*
 * Declares a locker event-aggregator event whose payload is a list of ints.
 */
using Common.EventAggregator.Events;
using System.Collections.Generic;

namespace ToolControlDevice.Hardware.Locker {
    public class Events {
        public class ReturnVerificationNeededForOtherUsersToolsEvent : CompositePresentationEvent<List<int>> { }
    }
}
