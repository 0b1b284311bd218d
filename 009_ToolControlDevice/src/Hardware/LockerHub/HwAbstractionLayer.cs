using System;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.LockerHub.DropChute;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.LockerHub
{
    public class HwAbstractionLayer : ILockerHubHAL
    {
        private Action<ConditionCodes> mDisposeCallback;

        public IHardwareCommandExecuter DoorControlInterface { get; set; }
        public IDropChuteDoors DropChuteDoorInterface { get; set; }
        public IDropChuteScanner DropChuteScannerInterface { get; set; }

        public event Action<int, bool> DoorStateChangedEvent;
        public IFxDoorStateChangeProvider DoorStateChangeInterface { get; set; }
        public IHardwareInitializer GetInitializer(IDeviceInfo deviceInfo, ILockerHubMainHw hw)
        {
            return new Initializer(deviceInfo, hw, null);
        }

        public IHardwareInitializer GetDoorControlRecoveryInitializer(Configuration.FxSetupDisplay setupInfo, bool bypassOpenDoorCheck)
        {
            return new CbiBoard.Initializer(this, setupInfo, CbiBoard.Initializer.RECOVERY_MODE_CONNECTION_TIMEOUT_SECONDS, bypassOpenDoorCheck);
        }

        public void Shutdown(Action<ConditionCodes> callback)
        {
            // The callback is invoked synchronously once all interfaces are disposed and cleared.
            mDisposeCallback = callback;
            if (DoorControlInterface != null)
            {
                DoorControlInterface.Dispose();
                DoorControlInterface = null;
            }
            if(DropChuteDoorInterface != null)
            {
                DropChuteDoorInterface.Dispose();
                DropChuteDoorInterface = null;
            }
            if (DropChuteScannerInterface != null)
            {
                DropChuteScannerInterface.Dispose();
                DropChuteScannerInterface = null;
            }
            mDisposeCallback?.Invoke(ConditionCodes.Success);
        }

        public string CbiVersion { get; set; }
    }
}
