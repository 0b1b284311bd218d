using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace Common.EventAggregator.Events
{
    /// <summary>
    /// An event with a payload of type <typeparamref name="TPayload"/>. Without keep-alive a
    /// subscription holds its subscriber (and filter) weakly, and ends when the subscriber is
    /// collected.
    /// </summary>
    public class CompositePresentationEvent<TPayload> : EventBase
    {
        private readonly List<Subscription> mSubscriptions = new List<Subscription>();

        #region Subscribe

        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            return Subscribe(action, ThreadOption.PublisherThread, false, null);
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption)
        {
            return Subscribe(action, threadOption, false, null);
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, bool keepSubscriberReferenceAlive)
        {
            return Subscribe(action, ThreadOption.PublisherThread, keepSubscriberReferenceAlive, null);
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive)
        {
            return Subscribe(action, threadOption, keepSubscriberReferenceAlive, null);
        }

        /// <summary>
        /// Subscribes <paramref name="action"/>; a payload for which <paramref name="filter"/>
        /// returns false is not passed to it.
        /// </summary>
        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            var subscription = new Subscription
            {
                Action = new DelegateReference(action, keepSubscriberReferenceAlive),
                Filter = filter == null ? null : new DelegateReference(filter, keepSubscriberReferenceAlive),
                ThreadOption = threadOption,
                Token = new SubscriptionToken()
            };

            lock (mSubscriptions)
            {
                mSubscriptions.Add(subscription);
            }
            return subscription.Token;
        }

        #endregion

        #region Unsubscribe

        public void Unsubscribe(Action<TPayload> subscriber)
        {
            lock (mSubscriptions)
            {
                mSubscriptions.RemoveAll(s => Equals(s.Action.Target, subscriber));
            }
        }

        public void Unsubscribe(SubscriptionToken token)
        {
            lock (mSubscriptions)
            {
                mSubscriptions.RemoveAll(s => s.Token == token);
            }
        }

        #endregion

        /// <summary>
        /// Passes <paramref name="payload"/> to every live subscriber whose filter accepts it, each
        /// on the thread it subscribed with.
        /// </summary>
        public void Publish(TPayload payload)
        {
            var targets = new List<(Action<TPayload> Action, Predicate<TPayload> Filter, ThreadOption ThreadOption)>();
            lock (mSubscriptions)
            {
                // Subscriptions whose subscriber or filter was collected are dropped here.
                mSubscriptions.RemoveAll(s => s.Action.Target == null || (s.Filter != null && s.Filter.Target == null));
                foreach (var s in mSubscriptions)
                {
                    targets.Add(((Action<TPayload>)s.Action.Target, (Predicate<TPayload>)s.Filter?.Target, s.ThreadOption));
                }
            }

            foreach (var target in targets)
            {
                if (target.Filter != null && !target.Filter(payload))
                {
                    continue;
                }

                switch (target.ThreadOption)
                {
                    case ThreadOption.UIThread:
                        if (UIDispatcher != null)
                        {
                            UIDispatcher.BeginInvoke(target.Action, payload);
                        }
                        else
                        {
                            target.Action(payload);
                        }
                        break;
                    case ThreadOption.BackgroundThread:
                        var action = target.Action;
                        Task.Run(() =>
                        {
                            try
                            {
                                action(payload);
                            }
                            catch (Exception ex)
                            {
                                Log.Write(ex);
                            }
                        });
                        break;
                    default:
                        target.Action(payload);
                        break;
                }
            }
        }

        private class Subscription
        {
            public DelegateReference Action;
            public DelegateReference Filter;
            public ThreadOption ThreadOption;
            public SubscriptionToken Token;
        }

        /// <summary>
        /// Holds a delegate strongly, or only its target weakly so the subscriber can be collected.
        /// Static methods are always held strongly.
        /// </summary>
        private class DelegateReference
        {
            private readonly Delegate mDelegate;
            private readonly WeakReference mWeakTarget;
            private readonly MethodInfo mMethod;
            private readonly Type mDelegateType;

            public DelegateReference(Delegate target, bool keepAlive)
            {
                if (keepAlive || target.Target == null)
                {
                    mDelegate = target;
                }
                else
                {
                    mWeakTarget = new WeakReference(target.Target);
                    mMethod = target.Method;
                    mDelegateType = target.GetType();
                }
            }

            public Delegate Target
            {
                get
                {
                    if (mDelegate != null)
                    {
                        return mDelegate;
                    }

                    object target = mWeakTarget.Target;
                    return target == null ? null : Delegate.CreateDelegate(mDelegateType, target, mMethod);
                }
            }
        }
    }
}
