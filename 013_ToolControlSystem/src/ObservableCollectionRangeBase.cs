/*
 * Wraps an ObservableCollection so that other threads can request changes. Each change takes a
 * private lock, runs on the UI thread through the supplied launcher with a five-second limit, and
 * then passes the items to an optional read-only callback while the lock is still held. Reads on
 * the UI thread go straight to the items, and reads from other threads take the same lock, so they
 * wait for any change in progress. Range operations edit the inner list directly and raise a
 * single Reset instead of one event per item. Locked calls made from the UI thread are logged as
 * errors but still go ahead.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common;

namespace ToolControlSystem
{
    public class ObservableCollectionRangeBase<T> : ObservableCollection<T>, IEnumerable<T>, System.Collections.IEnumerable, ICollection<T>
    {
        /// <summary>
        /// Serialises every change and every read made off the UI thread. It stays held while the
        /// change is dispatched to the UI thread, so a reader waits until that change and the
        /// callback have finished.
        /// </summary>
        private readonly object mLockObject = new object();
        private readonly Func<bool> mIsOnUIThread;
        private readonly Action<Action, TimeSpan> mLaunchOnUIThreadWithExceptionsOnCallingThread;
        /// <summary>
        /// Called with the inner items after each locked change, still inside the lock. The first
        /// constructor leaves it null, which skips the call.
        /// </summary>
        private readonly Action<ICollection<T>> mPostModifyReadOnlyAction;

        protected ObservableCollectionRangeBase(Func<bool> isOnUIThread, Action<Action, TimeSpan> launchOnUIThreadWithExceptionsOnCallingThread)
        {
            mIsOnUIThread = isOnUIThread;
            mLaunchOnUIThreadWithExceptionsOnCallingThread = launchOnUIThreadWithExceptionsOnCallingThread;
            mPostModifyReadOnlyAction = null;
        }
        protected ObservableCollectionRangeBase(Func<bool> isOnUIThread, Action<Action, TimeSpan> launchOnUIThreadWithExceptionsOnCallingThread, Action<ICollection<T>> postModifyReadOnlyAction)
        {
            mIsOnUIThread = isOnUIThread;
            mLaunchOnUIThreadWithExceptionsOnCallingThread = launchOnUIThreadWithExceptionsOnCallingThread;
            mPostModifyReadOnlyAction = postModifyReadOnlyAction;
        }
        protected ObservableCollectionRangeBase(List<T> collection, Func<bool> isOnUIThread, Action<Action, TimeSpan> launchOnUIThreadWithExceptionsOnCallingThread, Action<ICollection<T>> postModifyReadOnlyAction) : base(collection)
        {
            mIsOnUIThread = isOnUIThread;
            mLaunchOnUIThreadWithExceptionsOnCallingThread = launchOnUIThreadWithExceptionsOnCallingThread;
            mPostModifyReadOnlyAction = postModifyReadOnlyAction;
            // Runs the callback once on the starting items in a background task under the lock, so
            // the constructor does not block on it.
            BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() => ExecuteInLock(() => mPostModifyReadOnlyAction?.Invoke(Items)));
        }

        public new T this[int index]
        {
            // On the UI thread the index is read without the lock; on other threads the read takes
            // the lock.
            get { return mIsOnUIThread() ? base[index] : ExecuteInLock(() => base[index]); }
            // The assignment lambda returns a value, so this binds to the Func overload and runs
            // synchronously on the UI thread under the lock.
            set { ExecuteLockedOnUIThread(() => base[index] = value); }
        }

        //******************  Collection Modification  ******************//
        public new void Add(T item)
        {
            // Always synchronous. Callers who want fire-and-forget pass isAsync to the
            // two-argument overload.
            Add(item, false);
        }
        public void Add(T item, bool isAsync = false)
        {
            ExecuteLockedOnUIThread(() => { base.Add(item); }, isAsync);
        }
        void ICollection<T>.Add(T item)
        {
            Add(item);
        }
        public new bool Remove(T item)
        {
            // Blocks until the UI thread has removed the item, so the caller gets the real result
            // of Remove.
            return ExecuteLockedOnUIThread(() => base.Remove(item));
        }
        bool ICollection<T>.Remove(T item)
        {
            return Remove(item);
        }
        public new void RemoveAt(int index)
        {
            // Unlike Add, RemoveAt, Clear, Insert and Move have no async option and always wait
            // for the UI thread.
            ExecuteLockedOnUIThreadWithTimeout(() => base.RemoveAt(index));
        }
        public new void Clear()
        {
            ExecuteLockedOnUIThreadWithTimeout(base.Clear);
        }
        void ICollection<T>.Clear()
        {
            Clear();
        }
        public new void Insert(int index, T item)
        {
            ExecuteLockedOnUIThreadWithTimeout(() => base.Insert(index, item));
        }
        public new void Move(int oldIndex, int newIndex)
        {
            ExecuteLockedOnUIThreadWithTimeout(() => base.Move(oldIndex, newIndex));
        }


        //******************  Thread-Safe/Lock Facilitator Functions  ******************//
        private T_RESULT ExecuteInLock<T_RESULT>(Func<T_RESULT> theFunc)
        {
            T_RESULT returnValue = default(T_RESULT);
            ExecuteInLock(() =>
            {
                returnValue = theFunc();
            });
            return returnValue;
        }
        public void ExecuteInLock(Action theAction)
        {
            // Only logs. The lock is still taken, so a UI-thread caller can stall behind a change
            // that is waiting for the UI thread.
            if (mIsOnUIThread())
                Log.Write(Log.Type.Error, "Unexpectedly called from UI thread: " + Environment.StackTrace);

            lock (mLockObject)
                theAction();
        }
        private void ExecuteLockedOnUIThread(Action modifyAction, bool isAsync)
        {
            // In async mode the caller returns at once. Any exception, including a second timeout,
            // is only logged and never reaches the caller.
            if (isAsync)
                Task.Run(() => BaseExceptionHelper.ExceptionCatchAndLog(() => ExecuteLockedOnUIThreadWithTimeout(modifyAction)));
            else
                ExecuteLockedOnUIThreadWithTimeout(modifyAction);
        }
        public void ExecuteLockedOnUIThreadWithTimeout(Action modifyAction, bool allowRetryOnTimeout = true)
        {
            try
            {
                ExecuteInLock(() =>
               {
                   // Waits up to 5 seconds for the UI thread to run the change. The callback after
                   // it sees the items only after the change has been made.
                   mLaunchOnUIThreadWithExceptionsOnCallingThread(modifyAction, TimeSpan.FromSeconds(5));
                   mPostModifyReadOnlyAction?.Invoke(Items);
               });
            }
            catch (TimeoutException ex)
            {
                Log.Write(ex);
                // Retries once after a pause. Worked example: 5 s timeout, 0.5 s sleep, then 5 s
                // more, so a caller can be blocked about 10.5 s before the TimeoutException is
                // rethrown.
                if (allowRetryOnTimeout)
                {
                    Thread.Sleep(500);
                    ExecuteLockedOnUIThreadWithTimeout(modifyAction, false);
                }
                else
                    throw;
            }
        }
        private T_RESULT ExecuteLockedOnUIThread<T_RESULT>(Func<T_RESULT> modifyFunc)
        {
            T_RESULT returnValue = default(T_RESULT);
            // The result is captured by the closure on the UI thread and returned once the
            // synchronous dispatch completes; it stays at its default if the change throws.
            ExecuteLockedOnUIThreadWithTimeout(() =>
            {
                returnValue = modifyFunc();
            });
            return returnValue;
        }


        //******************  Add/Modification - UNSAFE FUNCTIONS  ******************//
        private void AddRangeUnsafe(IEnumerable<T> items, bool clearCollection)
        {
            // Edits the inner list directly, so no per-item events fire. The notifications come
            // afterwards in a single batch.
            ModifyCollectionUnsafe(collectionItems =>
            {
                if (clearCollection)
                    collectionItems.Clear();
                // A null items list only clears (when asked) and adds nothing.
                if (items != null)
                {
                    foreach (T item in items)
                        collectionItems.Add(item);
                }
            });
        }


        //******************  Add/Modification - ThreadSafe  ******************//
        public void AddRange(List<T> items, bool isAsync = false)
        {
            ExecuteLockedOnUIThread(() => { AddRangeUnsafe(items, false); }, isAsync);
        }
        public void ClearAndAddRange(List<T> items)
        {
            ExecuteLockedOnUIThread(() => { AddRangeUnsafe(items, true); }, false);
        }

        private void ModifyCollectionUnsafe(Action<IList<T>> modifyAction, bool suppressCollectionEvents = false)
        {
            // ObservableCollection throws here when this is called from inside a CollectionChanged
            // handler while more than one handler is attached.
            CheckReentrancy();
            modifyAction(Items);

            // When events are suppressed, bound views are not told about the change until some
            // later notification.
            if (!suppressCollectionEvents)
            {
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
                OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }
        private void ModifyCollectionUnsafe(Func<IList<T>, NotifyCollectionChangedEventArgs> modifyAction)
        {
            CheckReentrancy();
            // The caller's function returns its own event args to describe the change precisely,
            // or null to raise no collection event. Count and Item[] are raised either way.
            var eventNotification = modifyAction(Items);

            OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            if (eventNotification != null)
            {
                try
                {
                    OnCollectionChanged(eventNotification);
                }
                catch (Exception e)
                {
                    Log.Write(e);
                    // If a handler rejects the precise args, a Reset is tried as a fallback so
                    // views resynchronise. A failure of that Reset is logged too.
                    try
                    {
                        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                    }
                    catch (Exception ex)
                    {
                        Log.Write(ex);
                    }
                }
            }
        }


        //******************  Modification  ******************//
        //If isAsync is true: modifyAction is executed later on the UI thread.  modifyAction cannot be executed synchronously and return a value (e.g. 'bool Remove(T)')
        public void ModifyCollection(Action<IList<T>> modifyAction, bool isAsync = false, bool suppressCollectionEvents = false)
        {
            ExecuteLockedOnUIThread(() => { ModifyCollectionUnsafe(modifyAction, suppressCollectionEvents); }, isAsync);
        }

        //WARNING: The returned NotifyCollectionChangedEventArgs object is generated on the UI thread, thus the calling thread is expected to return as soon as possible so that the UI thread will not remain blocked for too long
        public void ModifyCollection(Func<IList<T>, NotifyCollectionChangedEventArgs> modifyAction, bool isAsync = false)
        {
            ExecuteLockedOnUIThread(() => { ModifyCollectionUnsafe(modifyAction); }, isAsync);
        }

        public void RefreshSingleItem(int index, T oldItem, T newItem)
        {
            // Raises a Replace notification for the index without changing the stored items. It
            // goes straight to the base handler, not through the lock or the UI-thread launcher.
            base.OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, newItem, oldItem, index));
        }


        #region Enumerable function overrides - Thread Safe Versions
        public new IEnumerator<T> GetEnumerator()
        {
            // Enumerates a snapshot. The loop holds no lock, and later changes neither show up nor
            // invalidate it.
            return ToList().GetEnumerator();
        }
        IEnumerator<T> IEnumerable<T>.GetEnumerator()
        {
            return GetEnumerator();
        }

        private IEnumerable<T> GetEnumerableUnsafe()
        {
            return Items;
        }

        public bool All(Func<T, bool> predicate)
        {
            return EnumerableReadOverride(x => x.All(predicate));
        }
        public bool Any(Func<T, bool> predicate)
        {
            return EnumerableReadOverride(x => x.Any(predicate));
        }
        public bool Contains_UISafe(T value)
        {
            // Reads the items with no lock and no thread check.
            return GetEnumerableUnsafe().Contains(value);
        }
        public bool Contains(T value)
        {
            return EnumerableReadOverride(x => x.Contains(value));
        }
        bool ICollection<T>.Contains(T value)
        {
            return Contains(value); 
        }
        public void CopyTo(T[] array, int arrayIndex)
        {
            // The snapshot argument is ignored. base.CopyTo is called inside the same read path,
            // so off the UI thread it runs under the lock.
            EnumerableReadOverride(x => base.CopyTo(array, arrayIndex));
        }
        void ICollection<T>.CopyTo(T[] array, int arrayIndex)
        {
            CopyTo(array, arrayIndex);
        }
        public new int Count
        {
            // Reads the base count with no lock. Count_Linq takes the lock.
            get { return base.Count; }
        }

        public int Count_Linq()
        {
            return EnumerableReadOverride(x => x.Count());
        }
        public int Count_Linq(Func<T, bool> predicate)
        {
            return EnumerableReadOverride(x => x.Count(predicate));
        }
        public T ElementAt(int index)
        {
            return EnumerableReadOverride(x => x.ElementAt(index));
        }
        public T First()
        {
            return EnumerableReadOverride(x => x.First());
        }
        public T FirstOrDefault()
        {
            return EnumerableReadOverride(x => x.FirstOrDefault());
        }
        public List<T> ToList()
        {
            return EnumerableReadOverride(x => x.ToList());
        }

        //******************  Read Access  ******************//
        private T_RESULT EnumerableReadOverride<T_RESULT>(Func<IEnumerable<T>, T_RESULT> readFunction)
        {
            // Every change runs on the UI thread, so a read made there cannot overlap one and
            // needs no lock.
            if (mIsOnUIThread())
                return readFunction(GetEnumerableUnsafe());
            // Off the UI thread the read runs under the lock, so it waits for any change,
            // including one still waiting for the UI thread to run it.
            return ReadWithUIThreadCheck(() => ExecuteInLock(() => readFunction(GetEnumerableUnsafe())));
        }
        private void EnumerableReadOverride(Action<IEnumerable<T>> readAction)
        {
            EnumerableReadOverride<object>(items =>
            {
                readAction(items);
                return null; //Return value protected by lock: dummy return to satisfy function call need a return value
            });
        }

        private T_RESULT ReadWithUIThreadCheck<T_RESULT>(Func<T_RESULT> readOnlyFunc)
        {
            if (mIsOnUIThread())
            {
                // On the UI thread the read is moved to a background task while the UI thread
                // blocks on the event, so the lock is never taken by the UI thread itself.
                using (ManualResetEvent resetEvent = new ManualResetEvent(false))
                {
                    T_RESULT returnValue = default(T_RESULT);
                    BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                    {
                        try
                        {
                            returnValue = readOnlyFunc();
                        }
                        finally
                        { 
                            // Set in finally so the UI thread is released even if the read throws.
                            // In that case the default value is returned.
                            resetEvent.Set();
                        }
                    });
                    resetEvent.WaitOne();
                    return returnValue;
                }
            }
            else
                return readOnlyFunc();
        }
        #endregion
    }

    public static class ObservableCollectionRangeBaseExtensions
    {
        //This extension overrides the LINQ Count function by routing it to our own thread-safe Count function.
        //This extension is needed because LINQ is only able to see functions on the ObservableCollection base class, not our overridden functions
        public static int Count<T>(this ObservableCollectionRangeBase<T> collection)
        {
            // Routes to the locking count rather than iterating the collection directly.
            return collection.Count_Linq();
        }
        public static int Count<T>(this ObservableCollectionRangeBase<T> collection, Func<T, bool> predicate)
        {
            return collection.Count_Linq(predicate);
        }
    }
}
