/*
 * Starts the locker's hardware as a chain of two steps. The battery control board initializer runs
 * first, and the ThingMagic RFID reader initializer runs only if the board reports Success. The
 * final ConditionInfo is handed to the caller's callback. mCurrentInitializer holds whichever step
 * is running. Its StatusUpdated events are relayed through this class's own StatusUpdated while
 * that step runs, and are detached in the step's result handler.
 */
using Common;
using System;
using ThingMagic;
using ToolControlDevice.Hardware.BatteryControlBoard;
using ToolControlDevice.Hardware.Locker;
using ToolControlSystem;
using ToolControlSystem.Enums;
using Database.DisplayClasses;
using Database;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Locker
{
    public class Initializer : GuiShared.ViewModels.IHardwareInitializer
    {
        private HwAbstractionLayer mHardwareResult;
        private Action<ConditionInfo> mCallback;
        private FirmwareVersions mVersionInfo;
        /// <summary>
        /// Holds the running sub-initializer so its result handler can detach the status relay.
        /// FinishProcess clears it.
        /// </summary>
        private GuiShared.ViewModels.IHardwareInitializer mCurrentInitializer;
        private readonly WcfDeviceParameters mDeviceParameters;

        public event Action<string> StatusUpdated;

        public Initializer(HwAbstractionLayer buildTarget, WcfDeviceParameters deviceParameters)
        {
            mHardwareResult = buildTarget;
            mDeviceParameters = deviceParameters;
        }

        private void OnInitializerStatusUpdated(string status)
        {
            StatusUpdated?.Invoke(status);
        }

        public void Start(Action<ConditionInfo> callback)
        {
            mCallback = callback;
            // A new FirmwareVersions is created and logged on every Start, and then passed to the
            // board initializer.
            mVersionInfo = new FirmwareVersions();
            Common.Log.Write(mVersionInfo.LogInfo());
            StartBatteryControlBoardInitialization();
        }

        private void StartBatteryControlBoardInitialization()
        {
            mCurrentInitializer = new Hardware.BatteryControlBoard.Initializer(mHardwareResult, mVersionInfo, mDeviceParameters.RechargeableHardwareConfig);
            mCurrentInitializer.StatusUpdated += OnInitializerStatusUpdated;
            mCurrentInitializer.Start(OnBatteryControlBoardInitializationResult);
        }

        private void OnBatteryControlBoardInitializationResult(ConditionInfo result)
        {
            // The handler is detached before the next step is created, so a finished initializer
            // can no longer raise status through this class. If the board fails, the reader step
            // is skipped and the board's result becomes the overall result.
            mCurrentInitializer.StatusUpdated -= OnInitializerStatusUpdated;
            if (result.Condition == ConditionCodes.Success)
            {
                StartRFIDReaderInitialization();
            }
            else
            {
                FinishProcess(result);
            }
        }

        private void StartRFIDReaderInitialization()
        {
            mCurrentInitializer = new Hardware.RfidReaders.ThingMagicReader.Initializer(mHardwareResult, mDeviceParameters.RfidReadTimeMilliSecs, mDeviceParameters.RfidReaderConfig);
            mCurrentInitializer.StatusUpdated += OnInitializerStatusUpdated;
            mCurrentInitializer.Start(OnRFIDReaderInitializationResult);
        }

        private void OnRFIDReaderInitializationResult(ConditionInfo result)
        {
            // The reader's result, whether it succeeded or not, is the overall result.
            mCurrentInitializer.StatusUpdated -= OnInitializerStatusUpdated;
            FinishProcess(result);
        }

        private void InterrogateDoorState(ConditionInfo result)
        {

        }

        private void OnInterrogateDoorStateResult(ConditionInfo result)
        {

        }

        private void FinishProcess(ConditionInfo result)
        {
            // The reference is cleared before the callback runs, so a Start called from inside the
            // callback begins with no leftover step.
            mCurrentInitializer = null;
            mCallback?.Invoke(result);
        }
    }
}
