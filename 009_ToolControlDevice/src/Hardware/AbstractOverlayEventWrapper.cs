/*
 * Ties an overlay view model's lifetime to a cancel callback and to current-employee changes. The
 * constructor subscribes to the overlay's Finished event and to CurrentEmployeeUpdatedEvent, and
 * launches the overlay if asked. CancelOverlay hard-cancels the overlay and runs the cancel
 * callback at most once. OnOverlayFinished runs HandleOverlayFinished once and drops both
 * subscriptions. Both paths share one lock.
 */
using System;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware
{
    public abstract class AbstractOverlayEventWrapper
    {
        public bool OverlayFinished { get; private set; }

        private readonly object mLockObject = new object();
        protected readonly IDeviceInfo mInfo;
        private Action mCancelCallback;
        private readonly bool mCancelOnCurrentEmployeeChanged;
        private readonly AbstractOverlayBaseVM mOverlay;

        protected AbstractOverlayEventWrapper(AbstractOverlayBaseVM overlay, IDeviceInfo info, Action cancelCallback, bool publishOverlay, bool cancelOnCurrentEmployeeChanged = true)
        {
            mCancelCallback = cancelCallback;
            mCancelOnCurrentEmployeeChanged = cancelOnCurrentEmployeeChanged;
            mInfo = info;
            mOverlay = overlay;
            mOverlay.Finished += OnOverlayFinished; //subscribe to overlay finish
            mInfo.EventManager.GetEvent<Events.CurrentEmployeeUpdatedEvent>().Subscribe(OnCurrentEmployeeUpdatedEvent, true);
            if (publishOverlay)
            {
                overlay.Launch();
            }
        }
 
        /// <summary>
        /// Cancels directly, without the lock or the cancel callback.
        /// </summary>
        public void CloseOverlay()
        {
            mOverlay.HardCancel(OverlayFinishTypes.UserCancel);
        }

        private void OnCurrentEmployeeUpdatedEvent(WcfEmployee emp)
        {
            if (mCancelOnCurrentEmployeeChanged)
            {
                CancelOverlay();
            }
        }

        protected void CancelOverlay()
        {
            lock (mLockObject)
            {
                if (!OverlayFinished)
                {
                    mOverlay.HardCancel(OverlayFinishTypes.UserCancel);
                    mCancelCallback?.Invoke();
                    // Cleared so the callback runs only once, even if CancelOverlay is reached
                    // again before Finished is raised.
                    mCancelCallback = null;
                }
            }
        }

        protected void OnOverlayFinished(object sender, EventArgs e)
        {
            lock (mLockObject)
            {
                if (!OverlayFinished)
                {
                    // Set before HandleOverlayFinished, so repeated Finished events do not run it
                    // again.
                    OverlayFinished = true;
                    HandleOverlayFinished();
                    mInfo?.EventManager.GetEvent<Events.CurrentEmployeeUpdatedEvent>().Unsubscribe(OnCurrentEmployeeUpdatedEvent);
                    mOverlay.Finished -= OnOverlayFinished;
                }
            }
        }

        protected abstract void HandleOverlayFinished();
    }
}
