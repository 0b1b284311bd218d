/*
 * Simulates a battery control system for the GUI. It builds eight simulated batteries: two UPS
 * slots, then six external slots. Each comes from a matching, valid database record or, failing
 * that, a generated dummy. To report status, it folds each battery's health packet and a
 * synthesized power-status packet into one BatteryControlStatus, validates it, and raises
 * BatteryStatusUpdated on a background task. A 15-second timer advances charge levels through the
 * hardware-specific abstract step, while setting AC or power-not-good flags updates and sends at
 * once. Battery reset and eject mode are simulated with delays on background tasks, and separate
 * locks serialize the update step and the send step.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using Common;
using Common.Timers;
using ToolControlHardware.Batteries;
using ToolControlSystem;
using ToolControlSystem.Enums;
using GuiShared.Device.Hardware.BatteryStatus;
using Database;
using Database.Getters;
using Database.Validators;
using ToolControlSystem.Wcf;

namespace GuiShared.Device.Hardware.Mocks
{
	public abstract class AbstractBatterySystemSimulatorVM : NotifyPropertyChangedBase, IBatteryStatusProvider, IDisposable
	{
		/// <summary>
		/// Supplies the database connection string, device serial number and location used when
		/// building the battery list.
		/// </summary>
		protected IDeviceInfoBase mInfo;
		private bool mAC_PluggedIn = true;
		private readonly bool mResetBatteriesAtHardwareConfigChange;
		private bool mBatteryResetActive;
		private bool mGenerateBatteryUpdates;
		// ReSharper disable once InconsistentNaming
		protected readonly bool[] mPwrNotGood = new bool[4];
		private BatteryControlConfig mRechargeableHardwareConfig;
		/// <summary>
		/// Accumulator that every battery packet and status packet is folded into; it is replaced
		/// with a fresh status whenever the hardware config changes.
		/// </summary>
		private BatteryControlStatus mBaseStatus;
		private bool mHasUpsBattery;
		private bool mHasExternalBatteries;

		private readonly int BATTERY_STATUS_TIMER_PERIOD_MSECS = 15000;
		private PeriodicTimer mBatteryStatusTimer;
		/// <summary>
		/// Serializes the hardware-specific update step, so timer ticks and property setters cannot
		/// run it concurrently.
		/// </summary>
		private readonly object mUpdateBatteryStatusLock = new object();
		private readonly object mSendStatusLock = new object();
		
		protected BatteryChargerDisabledFlags mBatteryChargerDisabledFlags;
		private string mAdditionalInfoDisplay;
		// ReSharper disable once InconsistentNaming
		protected bool mBatteryEjectModeActive;

		public AbstractBatterySystemSimulatorVM(IDeviceInfoBase info, BatteryControlConfig initialConfig, bool supportsBatterySystemReset = false)
		{
			mInfo = info;
			SupportsBatterySystemReset = supportsBatterySystemReset;
			InitBatteryCollections(initialConfig);
			RechargeableHardwareConfig = initialConfig;
			// Turning updates on sends a first status and starts the periodic timer.
			GenerateBatteryUpdates = true;
			// The setter runs even though the field already starts true, forcing an
			// update-and-send pass.
			AC_PluggedIn = true;

			mResetBatteriesAtHardwareConfigChange = true;
		}

		/// <summary>
		/// Stops the timer before detaching handlers, so no tick runs against batteries being torn
		/// down.
		/// </summary>
		public virtual void Dispose()
		{
			// Stop the timer
			if (mBatteryStatusTimer != null)
			{
				mBatteryStatusTimer.Stop();
				mBatteryStatusTimer.Dispose();
				mBatteryStatusTimer = null;
			}

			// Remove property change event handlers
			if (Batteries != null)
			{
				foreach (var b in Batteries)
				{
					RemovePropertyChangeHandler(b);
				}
			}
		}

		public void SimulateBatteryStatusUpdated(BatteryControlStatus status)
		{
			// Statuses are dropped while a simulated reset is in progress.
			if (BatteryResetActive) return;

			if (!status.AC_Present)
			{
				// A battery counts as usable only if it is not powered off and its charge level is
				// above zero.
				var presentUsableBatteries = status.BatteryStatuses.Where(b => !b.BatteryState.IsPoweredOff() && b.ChargeLevel > 0);
				// With mains gone, what still counts depends on the config. UPS configs need a
				// usable UPS battery, the external-batteries-only config needs a usable external
				// one, and the double-UPS config accepts any. Otherwise the plug is pulled.
				switch (status.Config)
				{
					case BatteryControlConfig.NoBatteriesOrUPS:
						PullThePlug();
						break;
					case BatteryControlConfig.UPS_Only:
					case BatteryControlConfig.ExternalBatteriesAndUPS:
						if (!presentUsableBatteries.Any(b => b.UpsSlot.Equals(true))) PullThePlug();
						break;
					case BatteryControlConfig.ExternalBatteriesOnly:
						if (!presentUsableBatteries.Any(b => !b.UpsSlot.Equals(true))) PullThePlug();
						break;
					case BatteryControlConfig.Double_UPS_Only:
						if (!presentUsableBatteries.Any()) PullThePlug();
						break;
					default:
						break;
				}
			}

		    // Subscribers run on a background task, not the caller's thread, and the event is
		    // still raised after PullThePlug.
		    BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() => { BatteryStatusUpdated?.Invoke(status); });
		}

		/// <summary>
		/// In the base class, losing all power only logs an error and flushes the log; derived
		/// simulators may override it.
		/// </summary>
		protected virtual void PullThePlug()
		{
			Log.Write(Log.Type.Error, "***** All power sources removed from emulator, this should shutdown application *****");
			Log.Flush();
		}

		public void ResetBatteryStatusInterface(Action<ConditionInfo> resultCallback)
		{
			// A second call made while a reset is active throws. If reset is unsupported, the call
			// returns without invoking the callback.
			if (BatteryResetActive) throw new Exception("Unexpected call to ResetBatteryStatusInterface before previous call completed");
			if (!SupportsBatterySystemReset) return;

			BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
			{
				Log.Write("Got request to simulate battery reset");
				// Stops the timer and flags the reset before the 5-second simulated delay. It then
				// clears the flag, reports success, and re-enables updates, which sends a status
				// and restarts the timer before one more send.
				GenerateBatteryUpdates = false;
				BatteryResetActive = true;
				Thread.Sleep(5000);
				Log.Write("Completed simulated battery reset");
				BatteryResetActive = false;
				resultCallback?.Invoke(new ConditionInfo(ConditionCodes.Success, ConditionLocations.Server));
				GenerateBatteryUpdates = true;
				SendBatteryStatus();
			});
		}

		public bool SupportsBatterySystemReset { get; }

		public event Action<BatteryControlStatus> BatteryStatusUpdated;

        public void SetBatteryEjectMode(bool isEjectMode, bool isUserRequest, Action<ConditionCodes> resultCallback)
		{
			// Ignored during a reset, and then the callback is never invoked.
			if (BatteryResetActive) return;

			BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
			{
				Thread.Sleep(10);
				// The flag changes only after the short delay, and the info text is refreshed
				// before success is reported.
				mBatteryEjectModeActive = isEjectMode;
				UpdateAdditionalInfoDisplay();
				resultCallback?.Invoke(ConditionCodes.Success);
			});
		}
		#region  AppConfig managed Properties

		public bool BatteryResetActive
		{
			get { return mBatteryResetActive; }
			set
			{
				// Raises PropertyChanged on every set, even when the value is unchanged.
				mBatteryResetActive = value; OnPropertyChanged(nameof(BatteryResetActive));
			}
		}

		public bool AC_PluggedIn
		{
			get { return mAC_PluggedIn; }
			set { mAC_PluggedIn = value; UpdateBatteryStatus(false); SendBatteryStatus(); OnPropertyChanged(nameof(AC_PluggedIn)); }
		}

		public bool GenerateBatteryUpdates
		{
			get { return mGenerateBatteryUpdates; }
			set
			{
				// Acts only on an actual change: enabling sends a status immediately and then
				// starts the timer, while disabling just stops the timer.
				if (mGenerateBatteryUpdates != value)
				{
					mGenerateBatteryUpdates = value;
					if (value)
					{
						SendBatteryStatus();
						mBatteryStatusTimer?.Start();
					}
					else
					{
						mBatteryStatusTimer?.Stop();
					}
					OnPropertyChanged(nameof(GenerateBatteryUpdates));
				}
			}
		}

		/// <summary>
		/// Each flag change re-runs the hardware step without advancing charge levels, then sends
		/// at once; the bits appear in the packet only when ReportPowerNotGoodBits is true.
		/// </summary>
		public bool PwrNotGoodUps { get { return mPwrNotGood[0]; } set { mPwrNotGood[0] = value; UpdateBatteryStatus(false); SendBatteryStatus(); OnPropertyChanged(nameof(PwrNotGoodUps)); } }
		public bool PwrNotGood01 { get { return mPwrNotGood[1]; } set { mPwrNotGood[1] = value; UpdateBatteryStatus(false); SendBatteryStatus(); OnPropertyChanged(nameof(PwrNotGood01)); } }
		public bool PwrNotGood02 { get { return mPwrNotGood[2]; } set { mPwrNotGood[2] = value; UpdateBatteryStatus(false); SendBatteryStatus(); OnPropertyChanged(nameof(PwrNotGood02)); } }
		public bool PwrNotGood03 { get { return mPwrNotGood[3]; } set { mPwrNotGood[3] = value; UpdateBatteryStatus(false); SendBatteryStatus(); OnPropertyChanged(nameof(PwrNotGood03)); } }

		protected bool GetPowerNotGoodBitForBattery(BatteryDisplay battery)
		{
			// A UPS battery maps to (0)/2 = 0. External slot s maps to (s+1)/2, so slots 1 and 2
			// give 1, 3 and 4 give 2, and 5 and 6 give 3. Any index outside 0 to 3 yields false.
			var index = (battery.UpsSlot ? 0 : battery.Slot + 1) / 2;
			return index >= 0 && index < mPwrNotGood.Length ? mPwrNotGood[index] : false;
		}

		public List<BatterySimulatorVM> Batteries { get; private set; }

		/// <summary>
		/// Lists every BatteryControlConfig value, for selecting a config.
		/// </summary>
		public IEnumerable<BatteryControlConfig> RechargeableHardwareConfigValues { get { return Enum.GetValues(typeof(BatteryControlConfig)).Cast<BatteryControlConfig>(); } }
		public BatteryControlConfig RechargeableHardwareConfig
		{
			get { return mRechargeableHardwareConfig; }
			set
			{
				mRechargeableHardwareConfig = value;
				// Recomputes the UPS and external flags and replaces the accumulated base status
				// with an empty one for the new config.
				HasUpsBattery = mRechargeableHardwareConfig.HasUPS();
				HasExternalBatteries = mRechargeableHardwareConfig.HasExternalBatteries();
				mBaseStatus = new BatteryControlStatus(mRechargeableHardwareConfig);
				if (mResetBatteriesAtHardwareConfigChange)
				{
					// Each battery's visibility follows the new config, and its stats are reset to
					// full or empty according to whether it is shown.
					Batteries.ForEach(b => { b.UpdateVisibilityForSystemConfig(mRechargeableHardwareConfig); InitBatteryStats(b.Battery, b.Battery.ShowInUserDisplay); });
				}
				OnPropertyChanged(nameof(RechargeableHardwareConfig));
			}
		}

		public bool HasUpsBattery
		{
			get { return mHasUpsBattery; }
			set
			{
				mHasUpsBattery = value;
				OnPropertyChanged(nameof(HasUpsBattery));
			}
		}

		public bool HasExternalBatteries
		{
			get { return mHasExternalBatteries; }
			set
			{
				mHasExternalBatteries = value;
				OnPropertyChanged(nameof(HasExternalBatteries));
			}
		}

		private void InitBatteryCollections(BatteryControlConfig initialHwConfig)
		{
			// Create list of batteries from DB
			List<BatteryDisplay> dbBatts;
			// With no connection string, the list stays empty and every slot gets a dummy battery.
			if (mInfo.DbConnectionString != null)
			{
				using (var ctx = DalFactory.GetDbConnection(mInfo.DbConnectionString))
				{
					ctx.Open();
					dbBatts = new WcfBatteryGetter(ctx).GetAll().Select(b => b.Clone<BatteryDisplay>()).ToList();
				}
			}
			else dbBatts = new List<BatteryDisplay>();
			Func<bool, int, BatteryDisplay> getEmulatorBattery = delegate(bool isUpsSlot, int targetSlot)
			{
				// Matches on both slot kind and slot number, since UPS and external slots share
				// numbers 1 and 2.
				BatteryDisplay emulatorBatt = dbBatts.FirstOrDefault(b => b.UpsSlot == isUpsSlot && b.Slot == targetSlot);
				// Records that are missing or fail validation are replaced by a generated dummy.
				if (emulatorBatt == null || WcfBatteryValidator.Validate(emulatorBatt).Any())
				{
					emulatorBatt = GenerateDummyBattery(targetSlot, isUpsSlot, initialHwConfig);
				}
				else
				{
					// Valid database records start with safety and charging status cleared and
					// their visibility recalculated for the initial config.
					emulatorBatt.SafetyStatus = 0;
					emulatorBatt.ChargingStatus = 0;
					emulatorBatt.UpdateShowInUserDisplay(initialHwConfig);
				}
				return emulatorBatt;
			};
            // Indexes 0 and 1 hold UPS slots 1 and 2, and indexes 2 to 7 hold external slots 1 to
            // 6. GetStatusPacket depends on this order.
            var batts = Enumerable.Range(1, 2)
		        .Select(targetSlot => getEmulatorBattery(true, targetSlot))
		        .Select(batt => new BatterySimulatorVM(mInfo, batt, AC_PluggedIn))
		        .Concat(Enumerable.Range(1, 6)
		            .Select(targetSlot => getEmulatorBattery(false, targetSlot))
		            .Select(batt => new BatterySimulatorVM(mInfo, batt, AC_PluggedIn))).ToList();
			// Inserting, removing or faulting a battery sends a status immediately rather than
			// waiting for the next tick.
			batts.ForEach(battSim => { AddPropertyChangeHandler(battSim, (s, e) => { if (e.PropertyName == "IsInserted" || e.PropertyName == "IsError") SendBatteryStatus(); }); });
			Batteries = new List<BatterySimulatorVM>(batts);
			// Create timer to run battery updates
			mBatteryStatusTimer = new PeriodicTimer(() =>
			{
				// Checked on every tick; a tick advances charge levels, unlike setter-driven
				// updates.
				if (GenerateBatteryUpdates)
				{
					UpdateBatteryStatus(true);
					SendBatteryStatus();
				}
			}
			, BATTERY_STATUS_TIMER_PERIOD_MSECS);
			// Enable battery updates
			GenerateBatteryUpdates = HasUpsBattery || HasExternalBatteries;
		}

		private void UpdateBatteryStatus(bool updateChargeLevels)
		{
			lock (mUpdateBatteryStatusLock)
			{
				UpdateBatteryStatus_SpecificHardware(updateChargeLevels);
			}
		}
		#endregion

		#region Battery View Model Methods

		protected abstract void UpdateBatteryStatus_SpecificHardware(bool updateChargeLevels);

		private string GenerateDummyBatterySerialNumber(int slot, bool isUps)
		{
			// Builds a fixed prefix, then 1 for UPS or 0 for external, the slot number, and seven
			// characters of the device serial starting at index 1. The device serial must
			// therefore have at least eight characters or Substring throws.
			return string.Format("202001{0}{1}{2}", (isUps ? 1 : 0), slot, mInfo.Device.SerialNumber.Substring(1, 7));
		}

		private BatteryDisplay GenerateDummyBattery(int slot, bool isUps, BatteryControlConfig initialHwConfig)
		{
			var battery = new BatteryDisplay(slot, isUps, initialHwConfig)
			{
				SerialNumber = GenerateDummyBatterySerialNumber(slot, isUps),
				LocationId = mInfo.DeviceLocation.Id,
				Slot = slot,
				UpsSlot = isUps,
			};

			// Dummy batteries get full or empty stats according to whether the initial config
			// shows them.
			InitBatteryStats(battery, battery.ShowInUserDisplay);
			return battery;
		}
		#endregion

		/// <summary>
		/// A battery shown for the config starts connected, with a 5000 charge level, 5000 capacity
		/// and 85°F. Any other battery is disconnected with zeros and DateTime(1,1,1).
		/// </summary>
		private void InitBatteryStats(BatteryDisplay battery, bool isValidBattery)
		{
			battery.ChargeLevel = isValidBattery ? 5000 : 0;
			battery.ChargeCapacity = isValidBattery ? 5000 : 0;
			battery.BatteryState = isValidBattery ? BatteryState.Connected : BatteryState.Disconnected;
			battery.TemperatureDegF = isValidBattery ? 85.0 : 0.0;
			if (isValidBattery)
			{
				// Reads the date back out of the serial number and takes its Value, so the serial
				// must contain a date that extraction can find.
				battery.ManufacturingDate = battery.ExtractManufacturingDateFromSerialNumber().Value;
			}
			else
			{
				battery.ManufacturingDate = new DateTime(1, 1, 1);
			}
		}

		private void SendBatteryStatus()
		{
			// Held for the whole build-validate-raise sequence, so two sends cannot interleave
			// their use of mBaseStatus.
			lock (mSendStatusLock)
			{
				var bs = GetBatteryTestData();
				// One timestamp is shared by all batteries in a send, and only present batteries
				// get it.
				var time = DateTime.UtcNow;
				foreach (var b in bs.BatteryStatuses)
				{
					if (b.BatteryState.IsBatteryPresent())
					{
						b.LastUpdatedTime = time;
					}
				}
				var newStat = new BatteryControlStatus(bs);
				string conditionText;
				var invalids = BatteryControlStatusValidator.Validate(newStat, out conditionText);
				// Only statuses that pass validation reach subscribers; a failing status is logged
				// with its condition text and dropped.
				if (invalids.Count == 0)
				{
					SimulateBatteryStatusUpdated(newStat);
				}
				else
				{
					Log.Write(Log.Type.Error, conditionText);
				}
			}
		}

		protected virtual BatteryControlStatus GetBatteryTestData()
		{
			foreach (var bat in Batteries)
			{
				// Add battery to response
				mBaseStatus.ExtractFromHealthPayload(bat.GenerateBatteryUpdateDataPacket());

				// Copies the simulated battery's serial number onto the status entry with the same
				// slot number and slot kind, if one exists.
				mBaseStatus.BatteryStatuses.FirstOrDefault(bs => bs.Slot == bat.Battery.Slot && bs.UpsSlot == bat.Battery.UpsSlot)?.UpdateSerialNumber(bat.Battery.SerialNumber);
			}
			// Add power and other bits to response
			mBaseStatus.ExtractFromHealthPayload(GetStatusPacket());

			// Returns a copy, so callers never share the accumulator.
			return new BatteryControlStatus(mBaseStatus);
		}

		private byte[] GetStatusPacket()
		{
			// Seven bytes: the insertion/error command byte with its two data bytes, then the
			// power command byte and its two data bytes.
			const int statusByteCount = 7;            // Size of packet
			byte[] highPowerStatus = new byte[statusByteCount];   // Power status packet
			const byte highStatusBitsCommand = 32;    // Command for insertion and error status bits
			const byte lowStatusBitsCommand = 33;     // Command for power status bits
			int highPowerStatusData;                 // Power status data packet to be loaded into packet
			int lowPowerStatusData;                 // Power status data packet to be loaded into packet

			int index = 0;    // Index for putting information into the payload

			// Put highStatusBitsCommand into the payload
			highPowerStatus[index] = highStatusBitsCommand;
			index++;

			// Set bits for insertion and error
			highPowerStatusData = ((Batteries[2].Battery.BatteryState.IsBatteryPresent()) ? 1 : 0) |
									((Batteries[3].Battery.BatteryState.IsBatteryPresent()) ? 2 : 0) |
									((Batteries[4].Battery.BatteryState.IsBatteryPresent()) ? 4 : 0) |
									((Batteries[5].Battery.BatteryState.IsBatteryPresent()) ? 8 : 0) |
									((Batteries[6].Battery.BatteryState.IsBatteryPresent()) ? 16 : 0) |
									((Batteries[7].Battery.BatteryState.IsBatteryPresent()) ? 32 : 0) |
									((Batteries[0].Battery.BatteryState.IsBatteryPresent()) ? 64 : 0) |
									((Batteries[1].Battery.BatteryState.IsBatteryPresent()) ? 128 : 0) |
									((Batteries[2].Battery.BatteryState == BatteryState.PowerFault) ? 256 : 0) |
									((Batteries[3].Battery.BatteryState == BatteryState.PowerFault) ? 512 : 0) |
									((Batteries[4].Battery.BatteryState == BatteryState.PowerFault) ? 1024 : 0) |
									((Batteries[5].Battery.BatteryState == BatteryState.PowerFault) ? 2048 : 0) |
									((Batteries[6].Battery.BatteryState == BatteryState.PowerFault) ? 4096 : 0) |
									((Batteries[7].Battery.BatteryState == BatteryState.PowerFault) ? 8192 : 0) |
									((Batteries[0].Battery.BatteryState == BatteryState.PowerFault) ? 16384 : 0) |
									((Batteries[1].Battery.BatteryState == BatteryState.PowerFault) ? 32768 : 0);
			highPowerStatus[index] = highStatusBitsCommand;
			index++;
			highPowerStatus[index] = Common.ExtensionMethods.GetByte(highPowerStatusData, 0);
			index++;
			highPowerStatus[index] = Common.ExtensionMethods.GetByte(highPowerStatusData, 1);
			index++;

			// Bits 0 to 7 mark discharging in the same battery order as above, and bit 8 marks AC
			// present. Bits 12 to 14 are power-not-good for external pairs 1 to 3 and bit 15 for
			// the UPS pair. For example, AC on with UPS slot 1 discharging gives 256 | 64 = 320.
			lowPowerStatusData = ((Batteries[2].Battery.BatteryState == BatteryState.Discharging) ? 1 : 0) |
									((Batteries[3].Battery.BatteryState == BatteryState.Discharging) ? 2 : 0) |
									((Batteries[4].Battery.BatteryState == BatteryState.Discharging) ? 4 : 0) |
									((Batteries[5].Battery.BatteryState == BatteryState.Discharging) ? 8 : 0) |
									((Batteries[6].Battery.BatteryState == BatteryState.Discharging) ? 16 : 0) |
									((Batteries[7].Battery.BatteryState == BatteryState.Discharging) ? 32 : 0) |
									((Batteries[0].Battery.BatteryState == BatteryState.Discharging) ? 64 : 0) |
									((Batteries[1].Battery.BatteryState == BatteryState.Discharging) ? 128 : 0) |
									(AC_PluggedIn ? 256 : 0) |
									(ReportPowerNotGoodBits && mPwrNotGood[0] ? 32768 : 0) |
									(ReportPowerNotGoodBits && mPwrNotGood[1] ? 4096 : 0) |
									(ReportPowerNotGoodBits && mPwrNotGood[2] ? 8192 : 0) |
									(ReportPowerNotGoodBits && mPwrNotGood[3] ? 16384 : 0);
			// Put power status data into the payload
			highPowerStatus[index] = lowStatusBitsCommand;
			index++;
			highPowerStatus[index] = Common.ExtensionMethods.GetByte(lowPowerStatusData, 0);
			index++;
			highPowerStatus[index] = Common.ExtensionMethods.GetByte(lowPowerStatusData, 1);
			index++;
			return highPowerStatus;
		}

		/// <summary>
		/// False in the base class, so power-not-good bits are left out unless a derived simulator
		/// overrides this.
		/// </summary>
		protected virtual bool ReportPowerNotGoodBits { get { return false; } }

		/// <summary>
		/// Raises PropertyChanged only when the text actually changes.
		/// </summary>
		public string AdditionalInfoDisplay { get { return mAdditionalInfoDisplay; } set { if (mAdditionalInfoDisplay != value) { mAdditionalInfoDisplay = value; OnPropertyChanged(nameof(AdditionalInfoDisplay)); } } }

		/// <summary>
		/// Derived classes can pass their own lines; the reset notice takes precedence over the
		/// eject notice, and with no lines the display is cleared to null.
		/// </summary>
		protected virtual void UpdateAdditionalInfoDisplay(List<string> infoLines = null)
		{
			infoLines = infoLines ?? new List<string>();
			if (mBatteryResetActive) infoLines.Add("BATTERY RESET ACTIVE");
			else if (mBatteryEjectModeActive) infoLines.Add("BATTERY EJECT ACTIVE");
			if (infoLines.Count > 0)
			{
				AdditionalInfoDisplay = string.Join(Environment.NewLine, infoLines);
			}
			else
			{
				AdditionalInfoDisplay = null;
			}
		}
		/// <summary>
		/// Does the same as the background part of SetBatteryEjectMode, but synchronously and
		/// without a callback.
		/// </summary>
		private void OnBatteryEjectModeUpdated(bool isActive)
		{
			mBatteryEjectModeActive = isActive;
			UpdateAdditionalInfoDisplay();
		}
	}
}
