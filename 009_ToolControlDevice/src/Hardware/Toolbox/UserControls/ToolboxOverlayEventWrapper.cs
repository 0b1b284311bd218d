/*
 * Extends the base overlay wrapper so the overlay can also be cancelled on drawer open or close
 * and on the start or finish of tool detection, each chosen by a constructor flag. The constructor
 * subscribes to drawer state changes when a provider is given and always subscribes to the two
 * tool-detection events. Every handler only checks its flag before cancelling.
 * HandleOverlayFinished removes all of these subscriptions. Asking for drawer-based cancellation
 * without a provider throws during construction.
 */
using System;
using Common;
using GuiShared;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.DrawerState;
using static GuiShared.Events;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    public class ToolboxOverlayEventWrapper : AbstractOverlayEventWrapper
    {
        /// <summary>
        /// Not readonly because HandleOverlayFinished clears it after unsubscribing.
        /// </summary>
        private IDrawerStateChangeEventProvider mDrawerChangeProvider;
        private readonly bool mCancelOnDrawerClosed;
        private readonly bool mCancelOnDrawerOpen;
        private readonly bool mCancelOnToolDetectStart;
        private readonly bool mCancelOnToolDetectFinish;

        public ToolboxOverlayEventWrapper(ToolControlGUI.Shared.AbstractOverlayVM overlay, IDeviceInfo info, IDrawerStateChangeEventProvider drawerChangeProvider, System.Action cancelCallback, 
            bool publishOverlay, bool cancelOnDrawerClosed = false, bool cancelOnDrawerOpened = false, bool cancelOnToolDetectStart = false, 
            bool cancelOnToolDetectFinish = false, bool cancelOnCurrentEmployeeChanged = true) : base(overlay, info, cancelCallback, publishOverlay, cancelOnCurrentEmployeeChanged)
        {
            mDrawerChangeProvider = drawerChangeProvider;
            mCancelOnDrawerClosed = cancelOnDrawerClosed;
            mCancelOnDrawerOpen = cancelOnDrawerOpened;
            mCancelOnToolDetectStart = cancelOnToolDetectStart;
            mCancelOnToolDetectFinish = cancelOnToolDetectFinish;

            // A null provider is allowed only when neither drawer flag is set; tool-detection
            // cancellation does not need one.
            if (mDrawerChangeProvider != null)
            {
                mDrawerChangeProvider.DrawerStateChangedEvent += OnDrawerStateChangedEvent;
            }
            else if(mCancelOnDrawerClosed || mCancelOnDrawerOpen)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.ScreenNotLoaded, ConditionLocations.DeviceManualCloseDrawerOverlay));
            }

            // These subscriptions are made whatever the flags are; each handler checks its own
            // flag, so an unset flag leaves the event subscribed but without effect.
            mInfo.EventManager.GetEvent<Events.ToolDetectionDataAvailableEvent>().Subscribe(OnToolDetectionDataAvailableEvent, true);
            mInfo.EventManager.GetEvent<Events.ToolDetectionDataProcessingCompleteEvent>().Subscribe(OnToolDetectionProcessingCompleteEvent, true);
        }

        private void OnToolDetectionDataAvailableEvent(ToolDetectionSummaryData data)
        {
            if(mCancelOnToolDetectStart)
            {
                CancelOverlay();
            }
        }

        private void OnToolDetectionProcessingCompleteEvent(ToolDetectionMonitor.ToolBoxDrawerProcessingCompleteEventData obj)
        {
            if(mCancelOnToolDetectFinish)
            {
                CancelOverlay();
            }
        }

        private void OnDrawerStateChangedEvent(DrawerStateChangeData drawerStateChangeData)
        {
            // The && terms bind before ||: an opening drawer cancels only when mCancelOnDrawerOpen
            // is set, and a closing drawer only when mCancelOnDrawerClosed is set.
            if (drawerStateChangeData.IsOpen && mCancelOnDrawerOpen || !drawerStateChangeData.IsOpen && mCancelOnDrawerClosed)
            {
                CancelOverlay();
            }
        }

        protected override void HandleOverlayFinished()
        {
            if(mDrawerChangeProvider != null)
            {
                mDrawerChangeProvider.DrawerStateChangedEvent -= OnDrawerStateChangedEvent;
                // Clearing the field makes a second call skip the drawer unsubscribe.
                mDrawerChangeProvider = null;
            }
            
            // mInfo is null-checked here, unlike in the constructor's subscribe calls.
            mInfo?.EventManager.GetEvent<Events.ToolDetectionDataAvailableEvent>().Unsubscribe(OnToolDetectionDataAvailableEvent);
            mInfo?.EventManager.GetEvent<Events.ToolDetectionDataProcessingCompleteEvent>().Unsubscribe(OnToolDetectionProcessingCompleteEvent);
        }
    }
}
