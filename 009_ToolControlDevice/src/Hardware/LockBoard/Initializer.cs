/*
 * Brings the lock board up in stages and hands its interfaces to the HAL. Start creates the socket
 * wrapper and bootloader, then begins connecting. The bootloader result arrives in
 * OnBootloaderResult, which on success builds LockBoardHW and sends the lock delay settings; the
 * reply goes to OnLockSetupResult. Every ending, including failures, exceptions and Dispose, goes
 * through FinishProcess, which reports to the callback at most once per Start.
 */
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;
using Common;
using ToolControlSystem.Enums;
using GuiShared.ViewModels;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Commands;
using System;
using ToolControlDevice.Hardware.LockBoard;

namespace ToolControlDevice.Hardware.LockBoard
{
    public class Initializer : IHardwareInitializer
    {
        private LockBoardHW mInitializedInterface;
        private Action<ToolControlSystem.ConditionInfo> mCallback;
        private HardwareInterface mHardwareInterface;
        private IHalLockBoard mHal;
        private FirmwareVersions mFirmwareVersions;
        private WcfDeviceParameters mDeviceParameters;
        private LockBoardBootloader mBootloader;
        /// <summary>
        /// Guards mResultsSent so that competing completions, such as Dispose racing the lock setup
        /// reply, produce a single callback.
        /// </summary>
        private object mResultsLock = new object();
        private bool mResultsSent;
        public event Action<string> StatusUpdated;

        public Initializer(IHalLockBoard hal, FirmwareVersions versionInfo, WcfDeviceParameters deviceParameters)
        {
            mHal = hal;
            mFirmwareVersions = versionInfo;
            mDeviceParameters = deviceParameters;
        }

        /// <summary>
        /// If a result was already sent, the FinishProcess call does nothing; otherwise the caller
        /// receives ProcessCancelled.
        /// </summary>
        public void Dispose()
        {
            // In case Dispose called before normal finish
            FinishProcess(new ToolControlSystem.ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.HalLockBoard, null));
            mHardwareInterface = null;
        }

        public void Start(Action<ToolControlSystem.ConditionInfo> callback)
        {
            // Cleared so that a fresh Start can report again after an earlier run has finished.
            mResultsSent = false;
            mCallback = callback;

            try
            {
                mHardwareInterface = new HardwareInterface();

                mBootloader = new LockBoardBootloader(mHardwareInterface, mFirmwareVersions);
                mBootloader.StatusUpdated += OnBootloaderStatusUpdated;
                // The bootloader starts before connecting begins, so its timer is already running
                // when the connection comes up after the 4-second delay.
                mBootloader.Start(OnBootloaderResult);
                mHardwareInterface.StartConnecting();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                FinishProcess(new ToolControlSystem.ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.HalLockBoard, null));
            }
        }

        private void OnBootloaderStatusUpdated(string status)
        {
            StatusUpdated?.Invoke($"{ToolControlSystem.LocalizedText.GUIStrings.LockBoard}: {status}");
        }

        private void FinishProcess(ToolControlSystem.ConditionInfo result)
        {
            lock (mResultsLock)
            {
                if (!mResultsSent)
                {
                    mResultsSent = true;
                    // Unsubscribing and disposing stops further status and timer activity once the
                    // result is decided; nulling the field makes later calls skip this block.
                    if (mBootloader != null)
                    {
                        mBootloader.StatusUpdated -= OnBootloaderStatusUpdated;
                        mBootloader.Dispose();
                        mBootloader = null;
                    }

                    // Publish interface to eventual hal owner
                    if (result.Condition == ConditionCodes.Success)
                    {
                        // mInitializedInterface is set only when a Success result arrives here,
                        // because OnBootloaderResult creates it before sending the lock setup
                        // command whose reply reports Success.
                        mHal.CameraPowerControllerInterface = mInitializedInterface;
                        mHal.SetSystemModeInterface = mInitializedInterface;
                        mHal.DrawerStateChangeProvider = mInitializedInterface.DrawerStateChangeEventProvider;
                        mHal.LockStatusInterface = mInitializedInterface.LockStatusProvider;
                    }
                    mCallback?.Invoke(result);
                }
            }
        }

        private void OnBootloaderResult(ToolControlSystem.ConditionInfo result)
        {
            Log.Write(result);
            if (result.Condition == ConditionCodes.Success)
            {
                mInitializedInterface = new LockBoardHW(mHardwareInterface);
                // The lock delay counts come from the device parameters, and the board must accept
                // them before initialization is reported as successful.
                var cmd = new GuiShared.Device.Hardware.Commands.SetLockDelayCommand(
                     mDeviceParameters.UnlockDelayCount, mDeviceParameters.LockDelayCount, OnLockSetupResult);
                mInitializedInterface.SendCommandToDevice(cmd);
            }
            else
            {
                FinishProcess(result);
            }
        }

        private void OnLockSetupResult(CommandResults result)
        {
            ConditionCodes resultCode = ConditionCodes.Success;
            // Any command result other than Success is reported as ProcessCancelled, so the kind
            // of failure is not passed on.
            if (result != CommandResults.Success)
            {
                resultCode = ConditionCodes.ProcessCancelled;
            }
            FinishProcess(new ToolControlSystem.ConditionInfo(resultCode, ConditionLocations.HalLockBoard, null));
        }
    }
}
