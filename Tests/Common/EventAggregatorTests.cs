using System;
using System.Collections.Generic;
using Common.EventAggregator;
using Common.EventAggregator.Events;
using Xunit;

namespace Tests.Common
{
    public class EventAggregatorTests
    {
        public class NumberEvent : CompositePresentationEvent<int> { }

        private class RecordingDispatcher : IDispatcherFacade
        {
            public int Calls;

            public void BeginInvoke(Delegate method, object arg)
            {
                Calls++;
                method.DynamicInvoke(arg);
            }
        }

        private readonly List<int> mReceived = new List<int>();

        private void OnNumber(int number)
        {
            mReceived.Add(number);
        }

        [Fact]
        public void PublishedPayloadReachesSubscriber()
        {
            var aggregator = new EventAggregator(null);
            aggregator.GetEvent<NumberEvent>().Subscribe(OnNumber);

            aggregator.GetEvent<NumberEvent>().Publish(7);

            Assert.Equal(new[] { 7 }, mReceived);
        }

        [Fact]
        public void FilterKeepsBackWhatItRejects()
        {
            var aggregator = new EventAggregator(null);
            aggregator.GetEvent<NumberEvent>().Subscribe(OnNumber, ThreadOption.PublisherThread, true, n => n > 10);

            aggregator.GetEvent<NumberEvent>().Publish(3);
            aggregator.GetEvent<NumberEvent>().Publish(12);

            Assert.Equal(new[] { 12 }, mReceived);
        }

        [Fact]
        public void NothingArrivesAfterUnsubscribe()
        {
            var aggregator = new EventAggregator(null);
            aggregator.GetEvent<NumberEvent>().Subscribe(OnNumber, ThreadOption.PublisherThread, true);
            aggregator.GetEvent<NumberEvent>().Unsubscribe(OnNumber);

            aggregator.GetEvent<NumberEvent>().Publish(5);

            Assert.Empty(mReceived);
        }

        [Fact]
        public void UIThreadSubscriberIsCalledThroughTheDispatcher()
        {
            var dispatcher = new RecordingDispatcher();
            var aggregator = new EventAggregator(dispatcher);
            aggregator.GetEvent<NumberEvent>().Subscribe(OnNumber, ThreadOption.UIThread, true);

            aggregator.GetEvent<NumberEvent>().Publish(9);

            Assert.Equal(1, dispatcher.Calls);
            Assert.Equal(new[] { 9 }, mReceived);
        }
    }
}
