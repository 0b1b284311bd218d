using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using System.Windows.Threading;

namespace ToolControlOperations
{
    /// <summary>
    /// UI-thread marshalling for WPF. Without a dispatcher, every launch method runs its action
    /// inline on the calling thread.
    /// </summary>
    public static class BaseThreadHelper
    {
        /// <summary>
        /// The running WPF application's dispatcher, or null without one, as where WPF itself is
        /// missing (under Mono): the work then runs on the calling thread.
        /// </summary>
        private static Dispatcher UIDispatcher
        {
            get
            {
                try
                {
                    return GetApplicationDispatcher();
                }
                catch (FileNotFoundException)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Kept out of line so that a missing WPF assembly surfaces as FileNotFoundException when
        /// this is called inside UIDispatcher's try, not when the getter itself is compiled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Dispatcher GetApplicationDispatcher() => Application.Current?.Dispatcher;

        public static bool IsOnUIThread()
        {
            // Reports false when there is no dispatcher, even though the launch methods then run
            // work on the caller's thread.
            return UIDispatcher?.CheckAccess() ?? false;
        }

        /// <summary>
        /// Queues the specified <paramref name="action"/> on the UI thread without waiting, and doesn't catch exceptions on the callers thread.
        /// </summary>
        public static void LaunchOnUIThreadNoExceptionHandlingAsync(Action action)
        {
            var dispatcher = UIDispatcher;
            if (dispatcher != null)
            {
                // Execute the assigned task on the Dispatcher thread and allow the system to process it during Background time.
                dispatcher.BeginInvoke(DispatcherPriority.Background, action);
            }
            else
            {
                // With no dispatcher the action runs synchronously, so the caller waits and any
                // exception propagates to it.
                action();
            }
        }

        /// <summary>
        /// Queues the specified <paramref name="action"/> on the UI thread without waiting, but logs any exception coming from the call.  
        /// </summary>
        public static void LaunchOnUIThreadWithExceptionLoggingAsync(Action action)
        {
            LaunchOnUIThreadNoExceptionHandlingAsync(
                () =>
                    {
                        BaseExceptionHelper.ExceptionCatchAndLog(action);
                    });
        }

        /// <summary>
        /// Waits for the completion of the specified <paramref name="action"/> and rethrows any Exception on the caller thread.
        /// </summary>
        public static void LaunchOnUIThreadWithExceptionsOnCallingThread(Action action, TimeSpan? timeout = null)
        {
            var dispatcher = UIDispatcher;
            if (dispatcher != null)
            {
                InvokeWithExceptionsOnCallingThread(dispatcher, action, timeout);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// Kept apart so that the caller still compiles where the dispatcher lacks Invoke (Mono).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InvokeWithExceptionsOnCallingThread(Dispatcher dispatcher, Action action, TimeSpan? timeout)
        {
            // The exception is captured inside the delegate and rethrown after Invoke returns, so
            // it surfaces on the calling thread.
            Exception exception = null;
            // Execute the assigned task on the Dispatcher thread.
            bool timedOut = true;
            // timedOut starts true and is cleared only once the delegate begins. If it is still
            // true after a timed Invoke, the dispatcher never started the action.
            if (timeout == null)
            {
                // Without a timeout this waits for the UI thread indefinitely.
                dispatcher.Invoke(() =>
                {
                    try
                    {
                        timedOut = false;
                        action();
                    }
                    catch (Exception ex)
                    {
                        exception = ex;
                    }
                });
            }
            else
            {
                dispatcher.Invoke(new Action(() =>
                {
                    try
                    {
                        timedOut = false;
                        action();
                    }
                    catch (Exception ex)
                    {
                        exception = ex;
                    }
                }), timeout.Value);
                if (timedOut)
                    throw new TimeoutException("Timed-out waiting for UI thread.");
            }
            if (exception != null)
            {
                // A ToolControlException is rethrown as a new one that keeps its Condition and
                // holds the original as inner exception. Anything else is wrapped as "UI Thread
                // Exception".
                var toolException = exception as ToolControlException;
                if (toolException != null)
                    throw new ToolControlException(toolException.Condition, toolException);
                if (exception != null)
                {
                    var theException = exception;
                    throw new Exception("UI Thread Exception", theException);
                }
            }
        }

        /// <summary>
        /// No timeout is passed, so this blocks until the UI thread has run the function. The
        /// result is read only after that.
        /// </summary>
        public static T LaunchOnUIThreadWithExceptionsOnCallingThread<T>(Func<T> action)
        {
            T result = default(T);
            LaunchOnUIThreadWithExceptionsOnCallingThread(
                () =>
                    {
                        result = action();
                    });
            return result;
        }

        /// <summary>
        /// Launches an action that must operate on the UI thread.  If isAsync is true, no exception handling for the callers thread, but the
        /// exception will be logged.  If false, this will throw any UI exception on the callers thread.  
        /// </summary>
        public static void LaunchOnUIThread(bool isAsync, Action theAction)
        {
            if (isAsync)
                LaunchOnUIThreadWithExceptionLoggingAsync(theAction);
            else
                LaunchOnUIThreadWithExceptionsOnCallingThread(theAction);
        }

        public static void RefreshOnUIThread(this ICollectionView view, bool isAsync = true, Action callback = null)
        {
            LaunchOnUIThread(isAsync,
                () =>
                    {
                        view.Refresh();
                        // The callback is started as a background task only after Refresh has run.
                        BackgroundTaskWithExceptionLoggingAsync(callback);
                    });
        }

        public static void AddSortAndRefresh(this ICollectionView view, string propertyName, ListSortDirection direction)
        {
            // The sort description is added synchronously so it is in place before the refresh
            // below, which is queued asynchronously.
            LaunchOnUIThreadWithExceptionsOnCallingThread(
                () =>
                {
                    view.SortDescriptions.Add(new SortDescription(propertyName, direction));
                });
            RefreshOnUIThread(view);
        }
        
        // Launch background task from a UI thread.
        public static void BackgroundTaskWithExceptionLoggingAsync(Action action)
        {
            BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(action);
        }

        /// <summary>
        /// A ToolControlException is logged and its own message shown. Any other exception is
        /// reported as COND_APPLICATION_EXCEPTION at the given location.
        /// </summary>
        public static void ExceptionDisplayHandlerMessageBox(ConditionLocations location, Action action)
        {
            try
            {
                action();
            }
            catch (ToolControlException tc)
            {
                Log.Write(tc);
                MessageBox.Show(tc.Message + " (Ver:9.18.1.0403)");
            }
            catch (Exception e)
            {
                ConditionInfo condition = new ConditionInfo(ConditionCodes.COND_APPLICATION_EXCEPTION,
                                                            location, e.Message);
                Log.Write(Log.Type.Error, string.Format("{0}: {1}", condition.DevInfo(), e));
                MessageBox.Show(condition.DevInfo() + " (Ver:9.18.1.0403)");
            }
        }
        
    }
}
