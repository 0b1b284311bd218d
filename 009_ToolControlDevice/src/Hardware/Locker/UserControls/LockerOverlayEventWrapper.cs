/*
 * Wraps an overlay so it can also be cancelled when a door status provider reports the door
 * closed, on top of the base class's cancel rules. The constructor subscribes to the provider's
 * DoorStatusUpdated event. HandleOverlayFinished unsubscribes and drops the reference, so the
 * provider no longer holds this wrapper. Asking for cancel-on-close without a provider throws
 * during construction.
 */
using System;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.DoorStatus;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Locker.UserControls
{
    public class LockerOverlayEventWrapper : AbstractOverlayEventWrapper {
        private IDoorStatusProvider mDoorStatusProvider;
        private readonly Boolean mCancelOnDoorClosed;

        public LockerOverlayEventWrapper(AbstractOverlayBaseVM overlay, IDeviceInfo info, IDoorStatusProvider doorStatusProvider, Action cancelCallback, Boolean publishOverlay, Boolean cancelOnDoorClosed = false, Boolean cancelOnCurrentEmployeeChanged = true) 
            : base(overlay, info, cancelCallback, publishOverlay, cancelOnCurrentEmployeeChanged) {
            mDoorStatusProvider = doorStatusProvider;
            mCancelOnDoorClosed = cancelOnDoorClosed;
            // Without a provider no close event can arrive, so cancelOnDoorClosed would never take
            // effect; that combination throws instead.
            if (mDoorStatusProvider != null) {
                mDoorStatusProvider.DoorStatusUpdated += OnDoorStatusUpdatedEvent;
            }
            else if (cancelOnDoorClosed) {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.InternalEx, ConditionLocations.AddMouldWithoutLocker));
            }
        }

        private void OnDoorStatusUpdatedEvent(DoorStatusData doorStatusData) {
            // Open reports are ignored, and so is every report when mCancelOnDoorClosed is false,
            // even though the subscription is still in place.
            if (doorStatusData.IsClosed && mCancelOnDoorClosed) {
                CancelOverlay();
            }
        }

        protected override void HandleOverlayFinished() {
            if (mDoorStatusProvider != null) {
                mDoorStatusProvider.DoorStatusUpdated -= OnDoorStatusUpdatedEvent;
                // Nulling the field makes later calls skip the unsubscribe.
                mDoorStatusProvider = null;
            }
        }
    }
}
