namespace ToolControlHardware.LockBoardPi.PowerSystem
{
	using System;
	using ToolControlHardware.LockBoardPi.BoardHardware;

	/// <summary>
	/// TI TCA9544 - Quad 2-Channel Bidirectional Translating Switches for I2C-Bus, SMBus and Power Management Bus (PMBus).
	/// A hardware reset forces the TCA9544 into its default condition and forces all channels to be deselected.
	///
	/// There are two ways to force a device reset:
	/// • The device may be reset by toggling the all-channel clock line, SCx, without toggling the data line SDAx.
	/// • The second method is to hold the SDAx bus line low for at least tREC # (IC Reset Recovery) while SCx is high. Then release the
	/// SDAx bus line and leave it high. Once the bus is free, the TCA9544 goes into the default state.
	/// This bus-freeing procedure is required before the I2C controller takes control of the bus.
	/// </summary>
	public class TCA9544 : AbstractI2cDeviceManager
	{
		/// <summary>
		/// When a stop condition is detected on the I2C bus, the channel switch is reset.
		/// </summary>
		protected override int ResetDuration_MS { get; } = 10;

		/// <summary>
		/// Minimum reset recovery duration, during which time the channel switch is inactive.
		/// </summary>
		protected override int ResetRecoveryDuration_MS { get; } = 10;

		/// <summary>
		/// Only the low three bits of the control register carry the selection. For example, 0x05
		/// means channel 1 is enabled.
		/// </summary>
		private const byte COMMAND_MASK = 0b_0000_0111;
		private int mCurrentChannel = -1;

		public TCA9544(byte address, Action<bool> resetPinAction, II2cProvider i2cHal)
			: base(address, i2cHal,
			() => resetPinAction.Invoke(false),
			() => resetPinAction.Invoke(true))
		{
		}

		private enum Commands
		{
			Channel0 = 0b_0000_0100,
			Channel1 = 0b_0000_0101,
			Channel2 = 0b_0000_0110,
			Channel3 = 0b_0000_0111,
		}

		public void Switch(int channel, bool retry = true, bool force = false, bool verify = true)
		{
			if ((!force) && (channel == mCurrentChannel))
			{
				return;
			}

			Commands command;
			switch (channel)
			{
				case 0:
					command = Commands.Channel0;
					break;
				case 1:
					command = Commands.Channel1;
					break;
				case 2:
					command = Commands.Channel2;
					break;
				case 3:
					command = Commands.Channel3;
					break;
				default:
					throw new ArgumentOutOfRangeException("Invalid channel");
			}

			// Set before the write, and reset to -1 on failure, so the next Switch call always
			// writes again.
			mCurrentChannel = channel;
			try
			{
				if (verify)
				{
					if (retry)
					{
						// The last argument is the retry count for both the write and the
						// read-back.
						InvokeWithVerification(() => DeviceWriteWithRetry((byte)command, 2), () => (ReadByte(2) & COMMAND_MASK) == (byte)command, 2);
					}
					else
					{
						InvokeWithVerification(() => DeviceWriteWithRetry((byte)command, 0), () => (ReadByte(0) & COMMAND_MASK) == (byte)command, 0);
					}
				}
				else
				{
					if (retry)
					{

						DeviceWriteWithRetry((byte)command, 2);
					}
					else
					{
						DeviceWriteWithRetry((byte)command, 0);
					}
				}
			}
			catch
			{
				mCurrentChannel = -1;
				throw;
			}
		}

		/// <summary>
		/// After a hardware reset deselects all channels, this restores the last channel by forcing
		/// the write and skipping the cached-channel check.
		/// </summary>
		public override void Reset()
		{
			base.Reset();
			// If the channel is -1, no channel is known, so there is nothing to restore.
			if (mCurrentChannel >= 0)
			{
				Switch(mCurrentChannel, false, true);
			}
		}
	}
}
