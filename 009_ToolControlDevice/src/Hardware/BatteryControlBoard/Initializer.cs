/*
 * Start builds a hardware interface and a bootloader on it, forwards the bootloader's status text
 * with the localized board name in front, and routes the bootloader's result, a startup exception
 * or Dispose into FinishProcess. Under a lock and a sent flag, FinishProcess detaches and disposes
 * the bootloader. It then either wraps the interface in a BatteryControlHW for the HAL or disposes
 * the interface, and finally invokes the callback.
 */
using System;
using Common;
using GuiShared.Device.Hardware.BatteryControlBoard;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.BatteryControlBoard
{
    /// <summary>
    /// Brings up the battery control board: runs the bootloader, then hands the power, battery and
    /// (for a locker) door status interfaces to the HAL. The callback gets exactly one result.
    /// </summary>
    public class Initializer : IHardwareInitializer
    {
        private readonly IToolboxHalBatteryControlBoard mHal;
        private readonly FirmwareVersions mFirmwareVersions;
        private readonly BatteryControlConfig mBatteryConfig;
        /// <summary>
        /// Null until Start runs, so a Dispose before Start tears down nothing and calls no one.
        /// </summary>
        private Action<ConditionInfo> mCallback;
        /// <summary>
        /// Kept after a successful finish because BatteryControlHW is built on it; disposed and
        /// nulled on any other result.
        /// </summary>
        private HardwareInterface mHardwareInterface;
        private BatteryControlBootloader mBootloader;
        private readonly object mResultsLock = new object();
        /// <summary>
        /// Once set, later FinishProcess calls return at once, so a Dispose after success leaves
        /// the interface the HAL now uses intact.
        /// </summary>
        private bool mResultsSent;

        public event Action<string> StatusUpdated;

        public Initializer(IToolboxHalBatteryControlBoard hal, FirmwareVersions versionInfo, BatteryControlConfig batteryConfig)
        {
            mHal = hal;
            mFirmwareVersions = versionInfo;
            mBatteryConfig = batteryConfig;
        }

        /// <summary>
        /// Reports Aborted unless a result was already sent.
        /// </summary>
        public void Dispose()
        {
            FinishProcess(new ConditionInfo(ConditionCodes.Aborted, ConditionLocations.BatteryControlInitializer, null));
        }

        public void Start(Action<ConditionInfo> callback)
        {
            // Clearing the flag lets this run deliver its own result even if an earlier run
            // already sent one.
            mResultsSent = false;
            mCallback = callback;
            try
            {
                mHardwareInterface = new HardwareInterface();
                mBootloader = new BatteryControlBootloader(mHardwareInterface, mFirmwareVersions);
                mBootloader.StatusUpdated += OnBootloaderStatusUpdated;
                // Started before connecting so no boot status reply is missed.
                mBootloader.Start(OnBootloaderResult);
                mHardwareInterface.StartConnecting();
            }
            catch (Exception ex)
            {
                // A throw from either constructor or from starting ends the run as Aborted with
                // the exception message, and FinishProcess disposes whatever was created.
                Log.Write(ex);
                FinishProcess(new ConditionInfo(ConditionCodes.Aborted, ConditionLocations.BatteryControlInitializer, ex.Message));
            }
        }

        private void OnBootloaderStatusUpdated(string status)
        {
            // Example: a bootloader status "X" is raised as the localized board name, a colon, a
            // space and then "X".
            StatusUpdated?.Invoke($"{GUIStrings.BatteryControlBoard}: {status}");
        }

        private void OnBootloaderResult(ConditionInfo result)
        {
            Log.Write(result);
            FinishProcess(result);
        }

        private void FinishProcess(ConditionInfo result)
        {
            // The lock makes the check and set of mResultsSent plus the teardown one step, so the
            // bootloader result and Dispose cannot both get through.
            lock (mResultsLock)
            {
                if (mResultsSent)
                {
                    return;
                }
                mResultsSent = true;

                if (mBootloader != null)
                {
                    // The handler is unsubscribed before disposing, so no status text reaches
                    // StatusUpdated after the result.
                    mBootloader.StatusUpdated -= OnBootloaderStatusUpdated;
                    mBootloader.Dispose();
                    mBootloader = null;
                }

                if (result.Condition == ConditionCodes.Success)
                {
                    var board = new BatteryControlHW(mHardwareInterface, mBatteryConfig);
                    mHal.SystemPowerControllerInterface = board;
                    mHal.BatteryStatusInterface = board.BatteryStatusProvider;
                    // Only a HAL that also implements the locker interface gets door status;
                    // others get power and battery alone.
                    if (mHal is ILockerHalBatteryControlBoard lockerHal)
                    {
                        lockerHal.DoorStatusInterface = board.DoorStatusProvider;
                    }
                }
                else
                {
                    mHardwareInterface?.Dispose();
                    mHardwareInterface = null;
                }

                // The callback runs inside the lock after the HAL is populated, so a success
                // receiver finds the interfaces already set.
                mCallback?.Invoke(result);
            }
        }
    }
}
