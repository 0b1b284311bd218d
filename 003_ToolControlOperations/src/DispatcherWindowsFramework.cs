/*
 * Queues a delegate with one argument on the WPF application dispatcher at Normal priority and
 * returns without waiting. When no Application exists it does nothing.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using Common.EventAggregator.Events;

namespace ToolControlOperations
{
    public class DispatcherWindowsFramework : IDispatcherFacade
    {
        public void BeginInvoke(Delegate method, object arg)
        {
            Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.Normal, method, arg);
        }
    }
}
