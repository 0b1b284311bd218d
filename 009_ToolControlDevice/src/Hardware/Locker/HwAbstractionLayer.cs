using System;
using Common;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.BatteryStatus;
using GuiShared.Device.Hardware.Commands;
using GuiShared.Device.Hardware.DoorStatus;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Locker
{
    /// <summary>
    /// Hardware layer of a real RFID locker, filled in by the battery control board and RFID reader
    /// initializers. Shutdown releases what they built, and the interfaces are null afterwards.
    /// </summary>
    public class HwAbstractionLayer : ILockerHAL
    {
        private Action<ConditionCodes> mShutdownCallback;

        public IHardwareCommandExecuter SystemPowerControllerInterface { get; set; }
        public IBatteryStatusProvider BatteryStatusInterface { get; set; }
        public IDoorStatusProvider DoorStatusInterface { get; set; }
        public ITagReader TagReaderInterface { get; set; }

        public IHardwareInitializer GetInitializer(WcfDeviceParameters deviceParameters)
        {
            return new Initializer(this, deviceParameters);
        }

        public IHardwareInitializer GetTagReaderInitializer(WcfDeviceParameters deviceParameters)
        {
            return new RfidReaders.ThingMagicReader.Initializer(this, deviceParameters.RfidReadTimeMilliSecs, deviceParameters.RfidReaderConfig);
        }

        /// <summary>
        /// With removePowerSeconds above zero and a power controller, the board is told to cut power
        /// after that delay; the callback gets Success only when the board reports success.
        /// </summary>
        public void Shutdown(int removePowerSeconds, bool emergencyShutdown, Action<ConditionCodes> callback)
        {
            mShutdownCallback = callback;
            if (removePowerSeconds > 0 && SystemPowerControllerInterface != null)
            {
                Log.Write($"Telling system power controller to remove power in {removePowerSeconds} seconds{(emergencyShutdown ? " (emergency)" : "")}");
                SystemPowerControllerInterface.SendCommandToDevice(new PowerOffCommand(removePowerSeconds, FinishShutdown));
            }
            else
            {
                FinishShutdown(CommandResults.Success);
            }
        }

        private void FinishShutdown(CommandResults result)
        {
            (TagReaderInterface as IDisposable)?.Dispose();
            TagReaderInterface = null;
            SystemPowerControllerInterface?.Dispose();
            SystemPowerControllerInterface = null;
            BatteryStatusInterface = null;
            DoorStatusInterface = null;

            mShutdownCallback?.Invoke(result == CommandResults.Success ? ConditionCodes.Success : ConditionCodes.FailedCorrectable);
        }
    }
}
