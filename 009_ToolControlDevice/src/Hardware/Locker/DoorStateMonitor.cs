using System;
using Common;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.DoorStatus;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Locker
{
    /// <summary>
    /// The locker door's lock and door sensors as last reported by the hardware, for display and
    /// for screens that wait on the door. Until the hardware reports, the door reads as locked and
    /// closed.
    /// </summary>
    public class DoorStateMonitor : NotifyPropertyChangedBase, IDisposable
    {
        private readonly IDeviceInfo mInfo;
        private IDoorStatusProvider mDoorStatusProvider;
        private bool mIsLocked = true;
        private bool mIsClosed = true;

        public DoorStateMonitor(IDeviceInfo info)
        {
            mInfo = info;
        }

        public bool IsLocked
        {
            get { return mIsLocked; }
            private set
            {
                mIsLocked = value;
                OnPropertyChanged(nameof(IsLocked));
            }
        }

        public bool IsClosed
        {
            get { return mIsClosed; }
            private set
            {
                mIsClosed = value;
                OnPropertyChanged(nameof(IsClosed));
            }
        }

        /// <summary>
        /// Starts following the door sensors of a successfully initialized hardware layer.
        /// </summary>
        public void HardwareLayerInitialized(ILockerHAL hardwareLayer)
        {
            mDoorStatusProvider = hardwareLayer.DoorStatusInterface;
            if (mDoorStatusProvider != null)
                mDoorStatusProvider.DoorStatusUpdated += OnDoorStatusUpdated;
        }

        private void OnDoorStatusUpdated(DoorStatusData status)
        {
            try
            {
                IsLocked = status.IsLocked;
                IsClosed = status.IsClosed;
            }
            catch (Exception ex)
            {
                Log.Write(Log.Type.Error, $"{ConditionLocations.DoorStateMonitor_OnDoorStatusUpdatedEvent}: {ex}");
            }
        }

        public void Dispose()
        {
            if (mDoorStatusProvider != null)
            {
                mDoorStatusProvider.DoorStatusUpdated -= OnDoorStatusUpdated;
                mDoorStatusProvider = null;
            }
        }
    }
}
