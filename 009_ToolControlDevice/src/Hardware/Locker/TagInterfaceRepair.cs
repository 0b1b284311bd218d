using System;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Locker
{
    /// <summary>
    /// Brings the RFID reader up again after a read failure by rerunning the reader initializer
    /// under the initialization overlay; the callback gets true when the reader came back.
    /// </summary>
    public class TagInterfaceRepair
    {
        private readonly IDeviceInfo mDeviceInfo;
        private readonly ILockerHAL mHal;
        private readonly Action<bool> mCallback;

        public TagInterfaceRepair(IDeviceInfo deviceInfo, ILockerHAL hal, Action<bool> callback)
        {
            mDeviceInfo = deviceInfo;
            mHal = hal;
            mCallback = callback;
        }

        public void Launch()
        {
            new HardwareInitializerOverlayVM(mHal.GetTagReaderInitializer(mDeviceInfo.DeviceParameters), OnReaderInitializeResult,
                $"{GUIStrings.Initializing}: {GUIStrings.RfidReader}", mDeviceInfo.Device.SerialNumber, mDeviceInfo).Launch();
        }

        private void OnReaderInitializeResult(ConditionInfo result)
        {
            Common.Log.Write(result);
            mCallback?.Invoke(result.Condition == ConditionCodes.Success);
        }
    }
}
