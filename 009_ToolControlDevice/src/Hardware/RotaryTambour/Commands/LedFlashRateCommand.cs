/*
 * Sets the LED flash rate with "CLTF" followed by the decimal rate; for example, 250 sends "CLTF
 * 250".
 */
using System;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlDevice.Hardware.RotaryTambour.Configuration;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.RotaryTambour.Commands
{
    class LedFlashRateCommand : AbstractRotaryTambourCommand
	{
		public int FlashRate { get; }

		public LedFlashRateCommand(Action<ConditionCodes, string> callback, int flashRate) : base(callback)
		{
			// Rejects rates outside 0–9999 before any payload is built.
			if (flashRate < 0 || flashRate > 9999)
                throw new ArgumentOutOfRangeException($"Invalid flashRate value of {flashRate}, allowed is 0-9999");
            FlashRate = flashRate;
			Payload = $"CLTF {flashRate}";
		}
	}
}
