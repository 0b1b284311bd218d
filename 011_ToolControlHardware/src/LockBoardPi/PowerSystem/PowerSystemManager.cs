/*
 * Owns the power hardware: a TCA9544 bus switch, one LTC1760 and one battery device. These are
 * shared by four charger managers (UPS on switch channel 0, external chargers on 1-3) and eight
 * battery managers, which reach their slot by selecting a charger's battery channel. Connect
 * builds everything in order. The timer, SMBus interrupts, eject-mode changes and
 * HealthSendUpdatesStart all run the same locked poll. A poll reads and displays all healths,
 * powers external chargers on or off, re-reads if anything changed, and, once a sender is set,
 * reports to the PC.
 */
using System;
using Common;
using System.Linq;
using System.Text;
using System.Timers;
using System.Threading.Tasks;
using ToolControlHardware.Batteries;
using ToolControlHardware.LockBoardPi.PowerSystem;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.LockBoardPi.BoardHardware;
using static ToolControlHardware.Communication.Commands.BatteryControlStatusFlags;

namespace ToolControlHardware.LockBoardPi.PowerSystem
{
	public class PowerSystemManager
	{
		/// <summary>
		/// Passed to the charger decision; changing it through UpdateBatteryEjectMode triggers a
		/// poll at once.
		/// </summary>
		private bool mBatteryEjectMode;
		private const string LOG_PREFIX = "PWR";

		//Hardware
		private TCA9544 mSmbusSwitch;
		private LTC1760 mCharger;
		private ATC_Batt_2_04850A mBattery;
		/// <summary>
		/// Indexes 0-2 use switch channels 1-3 and own external battery slots 1-2, 3-4 and 5-6
		/// respectively.
		/// </summary>
		private LTC1760_Manager[] ChargersExternal;
		private LTC1760_Manager ChargerUPS;
		/// <summary>
		/// Six external batteries, two per external charger in charger order; BatteriesUPS holds
		/// the UPS charger's two batteries.
		/// </summary>
		private ATC_Batt_Manager[] BatteriesExternal;
		private ATC_Batt_Manager[] BatteriesUPS;

		// Health Monitoring
		private Func<bool> mIsHealthUpdatePending;
		private readonly Func<II2cProvider> mGetI2cProvider;
		private const int HEALTH_POLLING_INTERVAL_DEFAULT = 15_000;
		private Timer mHealthPollingTimer;
		private Action<string> mUpdateDisplay;
		private Action<HardwareCommands, byte[]> mSendCommand;
		private string mFirmwareVersionDisplay;

		/// <summary>
		/// Logs and stores the mode, then polls on the caller's thread; any exception escaping the
		/// poll is logged and rethrown.
		/// </summary>
		public void UpdateBatteryEjectMode(bool activate)
		{
			DisplayLogHelper.Add(LOG_PREFIX, $"BATTERY EJECT MODE {nameof(activate)}={activate}", "-");
			mBatteryEjectMode = activate;
			try
			{
				HealthPollingKick();
			}
			catch (Exception ex)
			{
				DisplayLogHelper.Add(LOG_PREFIX, ex.Message, "-");
				throw;
			}
		}

		/// <summary>
		/// Determines which external battery chargers should be on/off, then clears the charging inhibit
		/// on all chargers (UPS + External)
		/// </summary>
		/// <returns>true when external chargers were changed</returns>
		private bool UpdateChargeController()
		{
			// The decision uses UPS power-good, only the first UPS battery, each external
			// charger's power-good, the external batteries, AC presence and eject mode.
			var newChargerDisables = ProcessBatteryStatus.DetermineExternalChargerDisables(
				ChargerUPS.PowerNotGood,
				BatteriesUPS[0],
				ChargersExternal.Select(c => c.PowerNotGood).ToArray(),
				BatteriesExternal.Cast<IBattery>().ToList(),
				ChargerUPS.AC_Present,
				mBatteryEjectMode);

			var wasChanged = false;
			// Applies the decision to charger s as charger number s + 1, touching only chargers
			// whose wanted state the flags allow; wasChanged records any write.
			void UpdateChargerPoweredOff(bool allowEnables, bool allowDisables)
			{
				for (var s = 0; s < ChargersExternal.Length; s++)
				{
					var disableCharger = newChargerDisables.IsChargerDisabled(s + 1);
					if ((disableCharger && !allowDisables) || (!disableCharger && !allowEnables))
						continue;

					var charger = ChargersExternal[s];
					if (charger.ChargerPoweredOff != disableCharger)
					{
						// Since the two differed, toggling sets the charger to disableCharger.
						charger.ChargerPoweredOff = !charger.ChargerPoweredOff;
						wasChanged = true;
					}
				}
			}
			// Enables run first, and disables run only in a poll that enabled nothing, so one poll
			// changes one direction. For example, if charger 1 should turn on and charger 2 off,
			// this poll turns on 1 and a later poll turns off 2.
			UpdateChargerPoweredOff(true, false);
			if (!wasChanged)
			{
				UpdateChargerPoweredOff(false, true);
			}

			// Inhibit is cleared on all chargers each poll; each setter writes only when its
			// cached word shows inhibit set.
			ChargerUPS.ChargingInhibit = false;
			foreach (var charger in ChargersExternal)
			{
				charger.ChargingInhibit = false;
			}
			return wasChanged;
		}

		private readonly object mLockObject = new object();

		/// <summary>
		/// Creates the display text and the timer without starting it, then registers the interrupt
		/// handler; the hardware itself is built later by Connect.
		/// </summary>
		public PowerSystemManager(Action<string> updateDisplay, Action<Action<bool>> addSmbInterruptCallback, Func<bool> isHealthUpdatePending, Func<II2cProvider> getI2cOpsProvider)
		{
			mGetI2cProvider = getI2cOpsProvider;
			InitHealth(updateDisplay);
			addSmbInterruptCallback.Invoke(OnSmbInterrupt);
			mIsHealthUpdatePending = isHealthUpdatePending;
		}

		/// <summary>
		/// The timer is stopped and released before the devices are disposed.
		/// </summary>
		public void Dispose()
		{
			DisposeHealth();
			if (mBattery != null)
			{
				mBattery.Dispose();
				mBattery = null;
			}
			if (mCharger != null)
			{
				mCharger.Dispose();
				mCharger = null;
			}
			if (mSmbusSwitch != null)
			{
				mSmbusSwitch.Dispose();
				mSmbusSwitch = null;
			}
		}

		/// <summary>
		/// Builds devices in dependency order: switch, then charger and its managers, then battery
		/// and its managers, then a first poll. A failure is rethrown as a new exception whose
		/// message adds the stage, so message X becomes "X (CHARGERS)"; the inner exception is not
		/// kept.
		/// </summary>
		public async Task Connect(Action<bool> smbusSwitchResetPinAction)
		{
			var currentTask = string.Empty;
			try
			{
				currentTask = "SMBUS SWITCH";
				// 0x70 is the switch's bus address; each device gets the result of its own call to
				// the provider factory.
				mSmbusSwitch = new TCA9544(0x70, smbusSwitchResetPinAction, mGetI2cProvider?.Invoke());
				await mSmbusSwitch.Connect();

				currentTask = "CHARGERS";
				mCharger = new LTC1760(mGetI2cProvider?.Invoke());
				await mCharger.Connect();
				// All charger managers share mCharger; each one's callback selects its switch
				// channel, and the switch skips the write when that channel is already current.
				ChargerUPS = new LTC1760_Manager(mCharger, () => mSmbusSwitch.Switch(0), "ChargerUPS");
				ChargersExternal = new[]
				{
					new LTC1760_Manager(mCharger, () => mSmbusSwitch.Switch(1), "Charger01"),
					new LTC1760_Manager(mCharger, () => mSmbusSwitch.Switch(2), "Charger02"),
					new LTC1760_Manager(mCharger, () => mSmbusSwitch.Switch(3), "Charger03")
				};

				currentTask = "BATTERIES";
				mBattery = new ATC_Batt_2_04850A(0x0B, mGetI2cProvider?.Invoke());
				await mBattery.Connect();
				// Battery managers share mBattery; each callback selects the battery channel on
				// the owning charger, which first switches the bus to that charger.
				BatteriesUPS = new[]
				{
					new ATC_Batt_Manager(mBattery,
						() =>
						{
							ChargerUPS.SelectBatteryChannel(1);
						}, PeripheralIds.BatteryUPS01),
					new ATC_Batt_Manager(mBattery,
						() =>
						{
							ChargerUPS.SelectBatteryChannel(2);
						}, PeripheralIds.BatteryUPS02)
				};
				BatteriesExternal = new[]
				{
					new ATC_Batt_Manager(mBattery,
						() =>
						{
							ChargersExternal[0].SelectBatteryChannel(1);
						}, PeripheralIds.Battery01),
					new ATC_Batt_Manager(mBattery,
						() =>
						{
							ChargersExternal[0].SelectBatteryChannel(2);
						}, PeripheralIds.Battery02),
					new ATC_Batt_Manager(mBattery,
						() =>
						{
							ChargersExternal[1].SelectBatteryChannel(1);
						}, PeripheralIds.Battery03),
					new ATC_Batt_Manager(mBattery,
						() =>
						{
							ChargersExternal[1].SelectBatteryChannel(2);
						}, PeripheralIds.Battery04),
					new ATC_Batt_Manager(mBattery,
						() =>
						{
							ChargersExternal[2].SelectBatteryChannel(1);
						}, PeripheralIds.Battery05),
					new ATC_Batt_Manager(mBattery,
						() =>
						{
							ChargersExternal[2].SelectBatteryChannel(2);
						}, PeripheralIds.Battery06)
				};

				currentTask = "HEALTH POLLING";
				// Runs the first poll synchronously; the Start at the end of the poll begins
				// periodic polling.
				HealthPollingKick();
			}
			catch (Exception ex)
			{
				throw new Exception($"{ex.Message} ({currentTask})");
			}
		}

		/// <summary>
		/// Only the active edge of the interrupt triggers an immediate poll.
		/// </summary>
		private void OnSmbInterrupt(bool isActive)
		{
			if (isActive)
			{
				HealthPollingKick();
			}
		}

		/// <summary>
		/// chargerNum 0 selects the UPS charger and 1-3 the external ones; other values throw from
		/// the array index.
		/// </summary>
		public int ChargerRead(int chargerNum, byte command)
		{
			var sourceCharger = chargerNum == 0 ? ChargerUPS : ChargersExternal[chargerNum - 1];
			return sourceCharger.ReadWord(command);
		}

		/// <summary>
		/// For external chargers the index is (chargerNum - 1) * 2 + batterySlot - 1, so charger 3
		/// slot 2 gives 5, the last external battery.
		/// </summary>
		public int BatteryRead(int chargerNum, int batterySlot, byte command)
		{
			var sourceBattery = chargerNum == 0
				? BatteriesUPS[batterySlot - 1]
				: BatteriesExternal[((chargerNum - 1) * 2) + batterySlot - 1];
			return sourceBattery.ReadWord(command);
		}

		private void InitHealth(Action<string> updateDisplay)
		{
			try
			{
				// The version shown depends on the OS; if reading it throws, both values are shown
				// behind an ERR prefix.
				if (Environment.OSVersion.Platform == PlatformID.Unix)
				{
					mFirmwareVersionDisplay = ToolControlHardware.FirmwareConsts.LockBoardPiLinuxVersion.ToString("X");
				}
				else
				{
					mFirmwareVersionDisplay = ToolControlHardware.FirmwareConsts.LockBoardPiVersion.ToString("X");
				}
			}
			catch
			{
				mFirmwareVersionDisplay = $"ERR: {ToolControlHardware.FirmwareConsts.LockBoardPiVersion:X}/{ToolControlHardware.FirmwareConsts.LockBoardPiLinuxVersion:X}";
			}
			mUpdateDisplay = updateDisplay;
			mUpdateDisplay($"POWER SYSTEM - INITIALIZING... {mFirmwareVersionDisplay}");
			// The timer is created but not started here; the first poll starts it.
			mHealthPollingTimer = new Timer { Interval = HEALTH_POLLING_INTERVAL_DEFAULT };
			mHealthPollingTimer.Elapsed += OnHealthPollingTimer_Elapsed;
		}

		public void HealthPollingKick()
		{
			// Runs the poll on the caller's thread with null sender and arguments.
			OnHealthPollingTimer_Elapsed(null, null);
		}

		private void DisposeHealth()
		{
			if (mHealthPollingTimer != null)
			{
				mHealthPollingTimer.Stop();
				mHealthPollingTimer.Elapsed -= OnHealthPollingTimer_Elapsed;
				mHealthPollingTimer.Dispose();
				mHealthPollingTimer = null;
			}
		}

		/// <summary>
		/// Stores the sender and polls at once, so the PC gets data without waiting for the next
		/// timer tick.
		/// </summary>
		public void HealthSendUpdatesStart(Action<HardwareCommands, byte[]> sendCommand)
		{
			mSendCommand = sendCommand;
			HealthPollingKick();
			DisplayLogHelper.Add(LOG_PREFIX, nameof(HealthSendUpdatesStart), "-");
		}

		/// <summary>
		/// The lock serializes timer ticks with kicks from interrupts and callers. Stopping the
		/// timer first makes the next interval count from the end of this poll.
		/// </summary>
		private void OnHealthPollingTimer_Elapsed(object sender, ElapsedEventArgs e)
		{
			lock (mLockObject)
			{
				mHealthPollingTimer.Stop();
				try
				{
					// Do poll for health
					UpdateAndDisplayHealths();

					// Determine whether charger power states need updating based on health data that came back
					var wasChanged = UpdateChargeController();

					// If update was needed, forcibly refresh the health and re-run to sense new charging state
					if (wasChanged)
					{
						// The re-read after a charger power change makes the report show the new
						// charging state.
						UpdateAndDisplayHealths();
					}
					ReportHealths();
				}
				catch (Exception ex)
				{
					DisplayLogHelper.Add(LOG_PREFIX, "Health Update Failed: " + ex.Message, "-");
				}
				// Checked even after a failed poll: while it returns true, polls repeat every 500
				// ms, otherwise every 15 s.
				if (mIsHealthUpdatePending())
				{
					mHealthPollingTimer.Interval = 500;
					DisplayLogHelper.Add(LOG_PREFIX, "Health update still pending after refresh. Rerun in 500ms.", "-");
				}
				else
				{
					mHealthPollingTimer.Interval = HEALTH_POLLING_INTERVAL_DEFAULT;
				}
				mHealthPollingTimer.Start();
			}
		}

		public void HealthSendUpdatesStop()
		{
			// Clearing the sender stops reports only; polling and display updates go on.
			mSendCommand = null;
			DisplayLogHelper.Add(LOG_PREFIX, nameof(HealthSendUpdatesStop), "-");
		}

		/// <summary>
		/// For each charger, the charger's health is updated before its batteries. Presence is
		/// therefore read from a freshly refreshed state word, and absent batteries have their
		/// health cleared.
		/// </summary>
		private void UpdateAndDisplayHealths()
		{
			var statusMessage = new StringBuilder();
			statusMessage.AppendLine($"POWER SYSTEM UPDATED: {DateTime.Now:MM/dd/yyyy hh:mm:ss.fff tt} {mFirmwareVersionDisplay}");
			statusMessage.AppendLine();
			statusMessage.Append(DoForAll((charger) =>
			 {
				 charger.UpdateHealth();
				 return charger.LogInfo();
			 }, (isPresent, battery) =>
			 {
				 if (isPresent)
				 {
					 battery.UpdateHealth();
					 return $"   {battery.Health.LogInfo()}";
				 }
				 else
				 {
					 battery.Health.Clear();
					 return $"   {battery.Peripheral}: NOT PRESENT";
				 }
			 })
			 .ToString());
			mUpdateDisplay(statusMessage.ToString());
		}

		/// <summary>
		/// Charger flags here come from the words cached by the last update, with no new charger
		/// reads.
		/// </summary>
		private void ReportHealths()
		{
			if (mSendCommand == null)
				return;

			DoForAll(null, (isPresent, battery) =>
			{
				if (isPresent)
				{
					battery.SendToPC(mSendCommand);
				}
				return null;
			});

			// Low word: bits 0-7 show battery present and bits 8-15 show powered by battery, in
			// the order external charger 1 slots 1 and 2, charger 2, charger 3, then UPS. For
			// example, UPS slot 1 present and powering gives 0x4040.
			var batteryControlStatusLowFlags =
				(BatteryControlStatusLowFlags)((ChargersExternal[0].IsBatteryPresent(1) ? 0x0001 : 0x0000) |
				(ChargersExternal[0].IsBatteryPresent(2) ? 0x0002 : 0x0000) |
				(ChargersExternal[1].IsBatteryPresent(1) ? 0x0004 : 0x0000) |
				(ChargersExternal[1].IsBatteryPresent(2) ? 0x0008 : 0x0000) |
				(ChargersExternal[2].IsBatteryPresent(1) ? 0x0010 : 0x0000) |
				(ChargersExternal[2].IsBatteryPresent(2) ? 0x0020 : 0x0000) |
				(ChargerUPS.IsBatteryPresent(1) ? 0x0040 : 0x0000) |
				(ChargerUPS.IsBatteryPresent(2) ? 0x0080 : 0x0000) |

				(ChargersExternal[0].IsPoweredByBattery(1) ? 0x0100 : 0x0000) |
				(ChargersExternal[0].IsPoweredByBattery(2) ? 0x0200 : 0x0000) |
				(ChargersExternal[1].IsPoweredByBattery(1) ? 0x0400 : 0x0000) |
				(ChargersExternal[1].IsPoweredByBattery(2) ? 0x0800 : 0x0000) |
				(ChargersExternal[2].IsPoweredByBattery(1) ? 0x1000 : 0x0000) |
				(ChargersExternal[2].IsPoweredByBattery(2) ? 0x2000 : 0x0000) |
				(ChargerUPS.IsPoweredByBattery(1) ? 0x4000 : 0x0000) |
				(ChargerUPS.IsPoweredByBattery(2) ? 0x8000 : 0x0000));

			// High word: bits 0-7 show charging in the same order. Bit 8 is AC present, bits 9-11
			// are external chargers powered off, bits 12-14 are power-not-good only for external
			// chargers still on, and bit 15 is UPS power-not-good.
			var batteryControlStatusHighFlags =
				(BatteryControlStatusHighFlags)((ChargersExternal[0].IsBatteryCharging(1) ? 0x0001 : 0x0000) |
				(ChargersExternal[0].IsBatteryCharging(2) ? 0x0002 : 0x0000) |
				(ChargersExternal[1].IsBatteryCharging(1) ? 0x0004 : 0x0000) |
				(ChargersExternal[1].IsBatteryCharging(2) ? 0x0008 : 0x0000) |
				(ChargersExternal[2].IsBatteryCharging(1) ? 0x0010 : 0x0000) |
				(ChargersExternal[2].IsBatteryCharging(2) ? 0x0020 : 0x0000) |
				(ChargerUPS.IsBatteryCharging(1) ? 0x0040 : 0x0000) |
				(ChargerUPS.IsBatteryCharging(2) ? 0x0080 : 0x0000) |

				(ChargerUPS.AC_Present ? 0x0100 : 0x0000) |

				(ChargersExternal[0].ChargerPoweredOff ? 0x0200 : 0x0000) |
				(ChargersExternal[1].ChargerPoweredOff ? 0x0400 : 0x0000) |
				(ChargersExternal[2].ChargerPoweredOff ? 0x0800 : 0x0000) |

				(ChargerUPS.PowerNotGood ? 0x8000 : 0x0000) |
				((ChargersExternal[0].PowerNotGood && !ChargersExternal[0].ChargerPoweredOff) ? 0x1000 : 0x0000) |
				((ChargersExternal[1].PowerNotGood && !ChargersExternal[1].ChargerPoweredOff) ? 0x2000 : 0x0000) |
				((ChargersExternal[2].PowerNotGood && !ChargersExternal[2].ChargerPoweredOff) ? 0x4000 : 0x0000));

			// Payload is seven bytes: two 0x20 bytes, the low word's two bytes, 0x21, then the
			// high word's two bytes.
			mSendCommand?.Invoke(HardwareCommands.BatteryControlStatusResponse, new byte[] { 0x20, 0x20, ((int)batteryControlStatusLowFlags).GetByte(0), ((int)batteryControlStatusLowFlags).GetByte(1), 0x21, ((int)batteryControlStatusHighFlags).GetByte(0), ((int)batteryControlStatusHighFlags).GetByte(1) });
		}

		/// <summary>
		/// Visits the UPS charger and then external chargers 1-3, each with its two batteries, and
		/// joins the text. Null-conditional access lets this run before Connect has built the
		/// managers.
		/// </summary>
		private string DoForAll(Func<LTC1760_Manager, string> chargerAction, Func<bool, ATC_Batt_Manager, string> batteryAction)
		{
			var message = new StringBuilder();
			message.AppendLine(DoForOne(ChargerUPS, BatteriesUPS, chargerAction, batteryAction));
			message.AppendLine(DoForOne(ChargersExternal?[0], BatteriesExternal?.Skip(0).Take(2).ToArray(), chargerAction, batteryAction));
			message.AppendLine(DoForOne(ChargersExternal?[1], BatteriesExternal?.Skip(2).Take(2).ToArray(), chargerAction, batteryAction));
			message.AppendLine(DoForOne(ChargersExternal?[2], BatteriesExternal?.Skip(4).Take(2).ToArray(), chargerAction, batteryAction));
			return message.ToString();
		}

		/// <summary>
		/// Returns a fixed message when the charger or batteries are missing. Otherwise it runs the
		/// charger action, then each battery action with presence for slot b + 1. An exception ends
		/// this charger's work but is appended as text, so the remaining chargers still run and the
		/// caller never sees it.
		/// </summary>
		private string DoForOne(LTC1760_Manager charger, ATC_Batt_Manager[] batteries, Func<LTC1760_Manager, string> chargerAction, Func<bool, ATC_Batt_Manager, string> batteryAction)
		{
			if (charger == null)
			{
				return "CHARGER NOT INITIALIZED";
			}
			if ((batteries == null) || (batteries.Count() == 0) || batteries.Any(b => b == null))
			{
				return "BATTERIES NOT INITIALIZED";
			}

			var message = new StringBuilder();
			try
			{
				message.AppendLine(chargerAction?.Invoke(charger));
				for (var b = 0; b < batteries.Count(); b++)
				{
					var isPresent = charger.IsBatteryPresent(b + 1);
					message.AppendLine(batteryAction?.Invoke(isPresent, batteries[b]));
				}
			}
			catch (Exception ex)
			{
				message.AppendLine(ex.Message);
			}

			return message.ToString();
		}
	}
}
