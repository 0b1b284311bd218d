/*
 * Brings up the lock board PI in a fixed order. Start opens the socket interface and the
 * bootloader; the bootloader's result either ends the process or leads to sending the configured
 * unlock and lock delays, and that command's outcome finishes it. FinishProcess is the single
 * exit: under a lock it reports at most one result per Start, releases the bootloader, and on
 * success installs the board's providers into the HAL. Dispose reports Aborted, which is dropped
 * if a result was already sent.
 */
namespace ToolControlDevice.Hardware.LockBoard_PI
{
	using System;
	using Common;
	using GuiShared.Device.Hardware.Interfaces;
	using GuiShared.ViewModels;
	using ToolControlHardware.Communication.Commands;
	using ToolControlSystem;
	using System.Collections.Generic;
	using ToolControlSystem.Enums;
	using ToolControlSystem.LocalizedText;
	using ToolControlSystem.Wcf;

	public class Initializer : IHardwareInitializerExpanded
	{
		private GuiShared.Device.Hardware.LockBoard_PI.LockBoardPiHW mInitializedInterface;
		private Action<ConditionInfo> mCallback;
		private HardwareInterface mHardwareInterface;
		private IHalLockBoard_PI mHal;
		private FirmwareVersions mFirmwareVersions;
		private WcfDeviceParameters mDeviceParameters;
		private LockBoardPiBootloader mBootloader;
		/// <summary>
		/// Set once the callback has fired; any later result, including the Aborted from Dispose,
		/// is ignored.
		/// </summary>
		private bool mResultsSent;

		private object mResultsLock = new object();

		public event Action<string> StatusUpdated;

		/// <summary>
		/// Extra conditions reported alongside a successful result; this class never clears the
		/// list, so repeated Starts accumulate entries.
		/// </summary>
		public List<ConditionInfo> AdditionalConditions { get; } = new List<ConditionInfo>();

		public Initializer(IHalLockBoard_PI hal, FirmwareVersions versionInfo, WcfDeviceParameters deviceParameters)
		{
			this.mHal = hal;
			this.mFirmwareVersions = versionInfo;
			this.mDeviceParameters = deviceParameters;
		}

		public void Dispose ()
		{
			this.FinishProcess(new ConditionInfo(ConditionCodes.Aborted, ConditionLocations.LockBoard_PI_Initializer_Dispose, null));
			this.mHardwareInterface = null;
		}

		public void Start (Action<ConditionInfo> callback)
		{
			// Reset first so each Start can report one result.
			this.mResultsSent = false;
			this.mCallback = callback;
			try
			{
				this.mHardwareInterface = new HardwareInterface();

				// The bootloader's third argument is true when network setup is forced or the lock
				// delay still holds its 5000 default.
				this.mBootloader = new LockBoardPiBootloader(this.mHardwareInterface, this.mFirmwareVersions, mDeviceParameters.ForceWindowsPiNetworkSetup || mDeviceParameters.LockDelayCount == 5000 );
				this.mBootloader.StatusUpdated += this.OnBootloaderStatusUpdated;
				this.mBootloader.Start(this.OnBootloaderResult);
				// Connecting runs on a background task after a 4-second wait, so Start returns
				// without blocking.
				this.mHardwareInterface.StartConnecting();
			}
			catch (Exception e)
			{
				Log.Write(e);
				// Any construction or start failure is reported as Aborted through the same
				// single-result path.
				this.FinishProcess(new ConditionInfo(ConditionCodes.Aborted, ConditionLocations.LockBoard_PI_Initializer_Dispose, null));
			}
		}

		private void OnBootloaderStatusUpdated (string status)
		{
			// Prefixes bootloader messages with the lock board's localized name.
			this.StatusUpdated?.Invoke(GUIStrings.LockBoardPi + ": " + status);
		}

		private void FinishProcess (ConditionInfo result)
		{
			lock (this.mResultsLock)
			{
				if (!this.mResultsSent)
				{
					this.mResultsSent = true;

					if (this.mBootloader != null)
					{
						this.mBootloader.StatusUpdated -= this.OnBootloaderStatusUpdated;
						this.mBootloader.Dispose();
						this.mBootloader = null;
					}

					if (result.Condition == ConditionCodes.Success)
					{
						// mInitializedInterface is set here, since Success only arrives from the
						// delay command sent after a successful bootloader result.
						this.mHal.CameraPowerControllerInterface = this.mInitializedInterface;
						this.mHal.SetSystemModeInterface = this.mInitializedInterface;
						this.mHal.DrawerStateChangeProvider = this.mInitializedInterface.DrawerStateChangeEventProvider;
						this.mHal.LockStatusInterface = this.mInitializedInterface.LockStatusProvider;
						this.mHal.BatteryStatusInterface = this.mInitializedInterface.BatteryStatusProvider;
						this.mHal.SystemPowerControllerInterface = this.mInitializedInterface;
						// Both delays at 5000 (defaults) are reported as lock setup required, but initialisation
						// still succeeds.
						if(mDeviceParameters.UnlockDelayCount == 5000 && mDeviceParameters.LockDelayCount == 5000)
                        {
							AdditionalConditions.Add(new ConditionInfo(ConditionCodes.LockSetupRequired, ConditionLocations.LockBoard_PI_Initializer_Dispose, "Default settings detected"));
						}
					}
					else if (result.Condition == ConditionCodes.FirmwareUptodate)
					{
						// This is here for safety in shutting down the old lock board usb interface if no firmware update is required
						this.mHardwareInterface.Dispose();
						this.mHardwareInterface = null;
					}

					// The callback runs inside the lock and after the HAL wiring, so a successful
					// result is reported only once the interfaces are installed.
					this.mCallback?.Invoke(result);
				}
			}
		}
		private void OnBootloaderResult (ConditionInfo result)
		{
			Log.Write(result);

			if (result.Condition == ConditionCodes.Success)
			{
				// Bootloader success does not finish yet: the configured unlock and lock delays
				// are sent first, and OnLockSetupResult completes the process.
				this.mInitializedInterface = new GuiShared.Device.Hardware.LockBoard_PI.LockBoardPiHW(this.mHardwareInterface,mDeviceParameters.RechargeableHardwareConfig);
				this.mInitializedInterface.SendCommandToDevice(new GuiShared.Device.Hardware.Commands.SetLockDelayCommand(mDeviceParameters.UnlockDelayCount, mDeviceParameters.LockDelayCount, OnLockSetupResult));
			}
			else
			{
				this.FinishProcess(result);
			}
		}

		private void OnLockSetupResult(GuiShared.Device.Hardware.CommandResults result)
        {
			var responseCode = ConditionCodes.Success;
			// Any non-success command result is reported as a lost connection.
			if (result != GuiShared.Device.Hardware.CommandResults.Success)
			{
				responseCode = ConditionCodes.InterfaceConnectionLost;
			}
			FinishProcess(new ConditionInfo(responseCode, ConditionLocations.LockBoard_PI_Initializer_Dispose,null));
		}
	}
}
