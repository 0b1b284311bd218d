/*
 * Tracks an overlay from launch to finish. The generic layer holds the display manager and
 * publishes the overlay through its event manager. The base class counts down an optional
 * inactivity timeout, records how the overlay ended and notifies listeners when it finishes.
 * Activate starts the countdown, the reset command reloads it, and reaching zero calls
 * OnInactivityTimerExpired, which records the result and finishes. OnFinished stops the timer,
 * raises Finished and hands the recorded result to the callback, with finish type and timer state
 * each guarded by their own lock.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows.Input;
using Common;
using Common.Timers;
using ToolControlSystem.Enums;

namespace GuiShared.ViewModels
{
    public abstract class AbstractOverlayBaseVM<TMgr> : AbstractOverlayBaseVM where TMgr : IDisplayManagerBase
    {
        protected TMgr Info { get; }

        public bool IsPortraitMode { get; }

        protected AbstractOverlayBaseVM(TMgr info, int timeoutSeconds = 0, Action<OverlayFinishTypes> onFinishedCallback = null)
            : base(info.CommandFactory, timeoutSeconds, onFinishedCallback)
        {
            Info = info;

            // Worked out once at construction from the GUI type; the property is get-only, so it
            // does not follow later changes.
            IsPortraitMode = Info.GuiType.DisplayIsPortraitMode();
        }

        public override void Launch()
        {
            // Launch shows nothing itself; it hands this view model to whatever subscribes to
            // OverlayRequestEvent.
            Info.EventManager.GetEvent<Events.OverlayRequestEvent>().Publish(this);
        }
    }

    public abstract class AbstractOverlayBaseVM : NotifyPropertyChangedBase
    {
        public abstract void Launch();

        public virtual int Padding { get; } = 40;

        private Action<OverlayFinishTypes> mOnFinishedCallback;
        private readonly object mFinishTypeLockObject = new object();
        private OverlayFinishTypes mFinishType;

        private const int TIMER_PERIOD_MS = 1000;

        readonly object mTimerLockObject = new object();

        private bool mIsTop;
        private int mInactivityTimeoutSecsLeft;
        private readonly int mTimerReloadValue;
        private PeriodicTimer mInactivityTimer;

        protected AbstractOverlayBaseVM(ICommandFactory commandFactory, int timeoutSeconds = 0, Action<OverlayFinishTypes> onFinishedCallback = null)
        {
            mOnFinishedCallback = onFinishedCallback;
            // A timeout of zero or less turns the countdown off: Activate starts no timer, and the
            // reset command cannot execute because its can-execute reads InactivityTimeoutEnabled.
            InactivityTimeoutEnabled = timeoutSeconds > 0;

            // Kept as the reload value. With 30 the count runs 30, 29 and so on, and each reset
            // puts it back to 30.
            mTimerReloadValue = timeoutSeconds;
            InactivityTimeoutSecsLeft = timeoutSeconds;

            ResetInactivityTimerCommand = commandFactory.Create<AbstractOverlayBaseVM, bool>(
                x =>
                {
                    ResetInactivityTimer();
                }, this, x => x.InactivityTimeoutEnabled, p => p, ConditionLocations.OverlayResetInactivityTimer, HandlerType.DisplayOverlay_Background, false);
        }

        protected OverlayFinishTypes FinishType
        {
            get => mFinishType;
            // Once the result is Accept or OverlayInactivityTimeout it is fixed, so a later cancel cannot
            // overwrite it.
            set
            {
                lock (mFinishTypeLockObject)
                {
                    if (mFinishType != OverlayFinishTypes.Accept &&
                        mFinishType != OverlayFinishTypes.OverlayInactivityTimeout)
                    {
                        mFinishType = value;
                    }
                }
            }
        }

        public event EventHandler Finished;

        [ExcludeFromCodeCoverage]
        public virtual void Activate()
        {
            TimerStart();
        }

        public virtual bool IsChanged { get => false; set { } }
        public virtual bool SupportsSaveClearChanges => false;

        public virtual bool SaveChanges() => false;

        public virtual void ClearChanges() { }

        public virtual bool AllowClickThrough { get; }

        public bool IsTop
        {
            get => mIsTop;
            set
            {
                if (mIsTop != value)
                {
                    mIsTop = value;
                    OnPropertyChanged(nameof(IsTop));
                }
            }
        }

        protected virtual void OnFinished()
        {
            // Disposing the timer first means no more seconds are counted once the overlay is
            // finishing.
            mInactivityTimer?.Dispose();
            mInactivityTimer = null;

            Finished?.Invoke(this, EventArgs.Empty);

            lock (mFinishTypeLockObject)
            {
                // The callback runs inside the finish-type lock, so the result cannot change while
                // it is being delivered. Clearing it afterwards means a second OnFinished passes
                // null, and the base invoke then does nothing.
                OnFinishedCallbackInvoke(mOnFinishedCallback);
                mOnFinishedCallback = null;
            }
        }

        [ExcludeFromCodeCoverage]
        protected virtual void OnFinishedCallbackInvoke(Action<OverlayFinishTypes> onFinishedCallback)
        {
            onFinishedCallback?.Invoke(mFinishType);
        }

        /// <summary>
        /// Ends the overlay from code, defaulting the result to HardCancel.
        /// </summary>
        public void HardCancel(OverlayFinishTypes finishType = OverlayFinishTypes.HardCancel)
        {
            FinishType = finishType;
            OnFinished();
        }

        public ICommand ResetInactivityTimerCommand { get; }
        public bool InactivityTimeoutEnabled { get; }
        public int InactivityTimeoutSecsLeft
        {
            get => mInactivityTimeoutSecsLeft;
            set
            {
                mInactivityTimeoutSecsLeft = value;
                OnPropertyChanged(nameof(InactivityTimeoutSecsLeft));
            }
        }

        private void TimerStart()
        {
            lock (mTimerLockObject)
            {
                if (InactivityTimeoutEnabled)
                {
                    // Disposing any earlier timer means a repeated Activate keeps a single timer,
                    // counting on from the remaining seconds.
                    mInactivityTimer?.Dispose();
                    mInactivityTimer = new PeriodicTimer(() =>
                    {
                        lock (mTimerLockObject)
                        {
                            // Each tick removes one second. With the 1000 ms period, a 30 second
                            // timeout expires on the 30th tick.
                            InactivityTimeoutSecsLeft--;
                        }

                        // Expiry fires when the count lands exactly on zero.
                        // OnInactivityTimerExpired then finishes the overlay, and finishing
                        // disposes this timer.
                        if (InactivityTimeoutSecsLeft == 0)
                        {
                            OnInactivityTimerExpired();
                        }
                    }, TIMER_PERIOD_MS);
                    mInactivityTimer.Start();
                }
            }
        }

        private void ResetInactivityTimer()
        {
            lock (mTimerLockObject)
            {
                // Once the count has reached zero the overlay has timed out, so a reset no longer
                // revives it. The same holds before Activate, when there is no timer yet.
                if (mInactivityTimer != null && InactivityTimeoutSecsLeft > 0)
                {
                    mInactivityTimer.Stop();

                    InactivityTimeoutSecsLeft = mTimerReloadValue;
                    mInactivityTimer.Start();
                }
            }
        }

        /// <summary>
        /// Stops the ticking but keeps the remaining seconds. Nothing here restarts the timer
        /// except the reset command, which reloads the full timeout.
        /// </summary>
        protected void PauseInactivityTimer()
        {
            lock (mTimerLockObject)
            {
                if (mInactivityTimer != null && InactivityTimeoutSecsLeft > 0)
                {
                    mInactivityTimer.Stop();
                }
            }
        }

        /// <summary>
        /// The base expiry records the timeout result, which the FinishType setter then keeps from
        /// later cancels, and finishes directly.
        /// </summary>
        protected virtual void OnInactivityTimerExpired()
        {
            FinishType = OverlayFinishTypes.OverlayInactivityTimeout;
            OnFinished();
        }
    }
}
