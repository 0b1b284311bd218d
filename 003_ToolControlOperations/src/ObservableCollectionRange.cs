/*
 * Builds observable collections tied to the WPF UI thread. The factory forwards to
 * ObservableCollectionRange constructors. Each constructor passes the base class two static
 * delegates: one asks BaseThreadHelper whether the caller is on the UI thread, and one runs an
 * action there, waits up to a timeout and rethrows failures on the caller.
 */
using System;
using System.Collections.Generic;
using Common;
using ToolControlSystem;

namespace ToolControlOperations
{
    public class ObservableCollectionRangeFactory : IObservableCollectionFactory
    {
        /// <summary>
        /// Calling Create&lt;T&gt;() with no arguments binds to this overload rather than the one
        /// with the optional action.
        /// </summary>
        public ObservableCollectionRangeBase<T> Create<T>()
        {
            return new ObservableCollectionRange<T>();
        }
        public ObservableCollectionRangeBase<T> Create<T>(Action<System.Collections.Generic.ICollection<T>> postModifyReadOnlyAction = null)
        {
            return new ObservableCollectionRange<T>(postModifyReadOnlyAction);
        }
        public ObservableCollectionRangeBase<T> Create<T>(List<T> collection, Action<System.Collections.Generic.ICollection<T>> postModifyReadOnlyAction = null)
        {
            return new ObservableCollectionRange<T>(collection, postModifyReadOnlyAction);
        }
    }

    public class ObservableCollectionRange<T> : ObservableCollectionRangeBase<T>
    {
        public ObservableCollectionRange()
            : base(IsOnUIThread, LaunchOnUIThreadWithExceptionsOnCallingThread)
        { }
        public ObservableCollectionRange(Action<System.Collections.Generic.ICollection<T>> postModifyReadOnlyAction = null)
            : base(IsOnUIThread, LaunchOnUIThreadWithExceptionsOnCallingThread, postModifyReadOnlyAction)
        { }
        public ObservableCollectionRange(List<T> collection, Action<System.Collections.Generic.ICollection<T>> postModifyReadOnlyAction = null)
            : base(collection, IsOnUIThread, LaunchOnUIThreadWithExceptionsOnCallingThread, postModifyReadOnlyAction)
        { }

        static bool IsOnUIThread()
        {
            return BaseThreadHelper.IsOnUIThread();
        }
        /// <summary>
        /// With a timeout given, BaseThreadHelper throws TimeoutException if the UI thread does not
        /// start the action in time.
        /// </summary>
        static void LaunchOnUIThreadWithExceptionsOnCallingThread(Action action, TimeSpan timeout)
        {
            BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(action, timeout);
        }
    }

}
