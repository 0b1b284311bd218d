/*
 * Drives one LTC1760 charger through a device object that other managers also use. Every read and
 * write first invokes a callback that selects the bus path to this charger. UpdateHealth caches
 * three status words in Health. The flag properties, battery checks and LogInfo all decode that
 * cache, so they reflect the last UpdateHealth rather than live hardware. Setters and
 * SelectBatteryChannel write a register and pass the device a check that re-reads it.
 */
namespace ToolControlHardware.LockBoardPi.PowerSystem
{
	using System;
	using Common;
	using static ToolControlHardware.LockBoardPi.PowerSystem.LTC1760;

	public class LTC1760_Manager
	{
		private readonly LTC1760 mDevice;
		private readonly System.Action mRequestCommunication;
		public GenericHealth<Commands> Health;
		public string Label { get; }

		public LTC1760_Manager(LTC1760 device, System.Action requestCommunication, string label)
		{
			mDevice = device;
			mRequestCommunication = requestCommunication;
			Label = label;
			Health = new GenericHealth<Commands>();
		}

		public void UpdateHealth()
		{
			Health.Add(Commands.BatterySystemState, ReadWord(Commands.BatterySystemState));
			Health.Add(Commands.BatterySystemStateCont, ReadWord(Commands.BatterySystemStateCont));
			Health.Add(Commands.LTC, ReadWord(Commands.LTC));
		}

		public BatterySystemStateFlags BatterySystemState
		{
			get { return (BatterySystemStateFlags)Health.GetValue(Commands.BatterySystemState).Value; }
		}

		public BatterySystemStateContFlags BatterySystemStateCont
		{
			get { return (BatterySystemStateContFlags)Health.GetValue(Commands.BatterySystemStateCont).Value; }
		}

		public LTCFlags LTC
		{
			get { return (LTCFlags)Health.GetValue(Commands.LTC).Value; }
		}

		public string LogInfo()
		{
			return $"{Label}: {BatterySystemState} * {BatterySystemStateCont} * {LTC}";
		}

		/// <summary>
		/// Last channel written by SelectBatteryChannel; -1 means none yet, so the first valid call
		/// always writes.
		/// </summary>
		private int mCurrentBatteryChannel = -1;

		public void SelectBatteryChannel(int batteryChannel)
		{
			if ((batteryChannel < 1) || (batteryChannel > 2))
			{
				throw new ArgumentOutOfRangeException("Out of range battery channel");
			}

			if (batteryChannel != mCurrentBatteryChannel)
			{
				// The channel goes into the upper nibble of the second byte, so channel 2 gives
				// 0x20. The check then expects it in bits 12-13 of the re-read word: a read of
				// 0x2000 gives (0x2000 >> 12) & 0x3 = 2.
				var writeByte = (byte)(batteryChannel << 4);
				Write(Commands.BatterySystemState, new byte[] { 0x00, writeByte },
					() => batteryChannel == ((ReadWord(Commands.BatterySystemState) >> 12) & 0x3));
				// Recorded only after Write returns, so a write that throws leaves the old value
				// and the next call tries again.
				mCurrentBatteryChannel = batteryChannel;
			}
		}

		/// <summary>
		/// These battery checks accept only ids 1 or 2 and read the cached state word; any other id
		/// throws.
		/// </summary>
		public bool IsBatteryPresent(int batteryId)
		{
			switch (batteryId)
			{
				case (1):
					return BatterySystemState.HasFlag(BatterySystemStateFlags.PresentBat1);
				case (2):
					return BatterySystemState.HasFlag(BatterySystemStateFlags.PresentBat2);
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public bool IsBatteryCharging(int batteryId)
		{
			switch (batteryId)
			{
				case (1):
					return BatterySystemState.HasFlag(BatterySystemStateFlags.ChargeBat1);
				case (2):
					return BatterySystemState.HasFlag(BatterySystemStateFlags.ChargeBat2);
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public bool IsPoweredByBattery(int batteryId)
		{
			switch (batteryId)
			{
				case (1):
					return BatterySystemState.HasFlag(BatterySystemStateFlags.PowerByBat1);
				case (2):
					return BatterySystemState.HasFlag(BatterySystemStateFlags.PowerByBat2);
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public bool AC_Present
		{
			get { return BatterySystemStateCont.HasFlag(BatterySystemStateContFlags.AC_Present); }
		}

		public bool PowerNotGood
		{
			get { return BatterySystemStateCont.HasFlag(BatterySystemStateContFlags.PowerNotGood); }
		}

		public bool ChargingInhibit
		{
			get
			{
				var isInhibited = BatterySystemStateCont.HasFlag(BatterySystemStateContFlags.ChargingInhibit);
				return isInhibited;
			}
			set
			{
				// The comparison uses the cached word, so a write happens only when the last
				// UpdateHealth shows a different state. The verify masks the re-read word with
				// 0x0010 and compares it to 0x0010 or 0.
				if (ChargingInhibit != value)
				{
					var newValue = value ? 0x0010 : 0x0000;
					Write(Commands.BatterySystemStateCont, new byte[] { newValue.GetByte(0), newValue.GetByte(1) },
				() => newValue == (ReadWord(Commands.BatterySystemStateCont) & 0x0010));
				}
			}
		}


		public bool ChargerPoweredOff
		{
			get { return LTC.HasFlag(LTCFlags.PowerOff); }
			set
			{
				if (ChargerPoweredOff != value)
				{
					// The whole word is written, either 0x8000 or 0, so other bits in it are sent
					// as zero; the verify compares only bit 15 of the re-read word.
					var newValue = value ? 0x8000 : 0x0000;
					Write(Commands.LTC, new byte[] { newValue.GetByte(0), newValue.GetByte(1) },
						() => newValue == (ReadWord(Commands.LTC) & 0x8000));
				}
			}
		}

		/// <summary>
		/// Raw read by command byte for callers outside the class; it passes 2 to the device as a
		/// second argument, which the enum overload does not.
		/// </summary>
		public int ReadWord(byte command)
		{
			mRequestCommunication.Invoke();
			return mDevice.ReadWord(command, 2);
		}
		private int ReadWord(Commands command)
		{
			mRequestCommunication.Invoke();
			return mDevice.ReadWord(command);
		}
		private void Write(Commands command, byte[] writeBuffer, Func<bool> isVerified = null)
		{
			mRequestCommunication.Invoke();
			mDevice.Write(command, writeBuffer, isVerified);
		}
	}
}
