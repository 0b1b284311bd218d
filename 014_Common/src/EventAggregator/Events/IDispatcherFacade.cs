using System;

namespace Common.EventAggregator.Events
{
    /// <summary>
    /// Queues a call on the UI thread; UIThread subscribers are called through it.
    /// </summary>
    public interface IDispatcherFacade
    {
        void BeginInvoke(Delegate method, object arg);
    }
}
