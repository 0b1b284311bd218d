/*
 * Names the bits of two 16-bit battery-control status words and turns the charger-disabled bits of
 * the high word into BatteryChargerDisabledFlags. The low word holds presence and discharge bits
 * for six batteries and two UPS units. The high word holds charging bits, one AC power bit, three
 * charger-disabled bits and four power-not-good bits, plus masks that group the last two sets.
 */
using System;
using ToolControlHardware.Batteries;

namespace ToolControlHardware.Communication.Commands
{
    public static class BatteryControlStatusFlags
    {
        /// <summary>
        /// Bits 0 to 7 mark each battery or UPS as present, and bits 8 to 15 mark the same units,
        /// in the same order, as discharging.
        /// </summary>
        [Flags]
        public enum BatteryControlStatusLowFlags
        {
            BatteryPresent01 = 0x0001,
            BatteryPresent02 = 0x0002,
            BatteryPresent03 = 0x0004,
            BatteryPresent04 = 0x0008,
            BatteryPresent05 = 0x0010,
            BatteryPresent06 = 0x0020,
            BatteryPresentUPS01 = 0x0040,
            BatteryPresentUPS02 = 0x0080,
            BatteryDischarge01 = 0x0100,
            BatteryDischarge02 = 0x0200,
            BatteryDischarge03 = 0x0400,
            BatteryDischarge04 = 0x0800,
            BatteryDischarge05 = 0x1000,
            BatteryDischarge06 = 0x2000,
            BatteryDischargeUPS01 = 0x4000,
            BatteryDischargeUPS02 = 0x8000,
        }
        [Flags]
        public enum BatteryControlStatusHighFlags
        {
            BatteryCharging01 = 0x0001,
            BatteryCharging02 = 0x0002,
            BatteryCharging03 = 0x0004,
            BatteryCharging04 = 0x0008,
            BatteryCharging05 = 0x0010,
            BatteryCharging06 = 0x0020,
            BatteryChargingUPS01 = 0x0040,
            BatteryChargingUPS02 = 0x0080,
            AC_PowerPresent = 0x0100,   // universal indicator
            ChargerDisabled01 = 0x0200,
            ChargerDisabled02 = 0x0400,
            ChargerDisabled03 = 0x0800,
            PowerNotGood01 = 0x1000,
            PowerNotGood02 = 0x2000,
            PowerNotGood03 = 0x4000,
            PowerNotGoodUPS = 0x8000,

            /// <summary>
            /// The masks test whole groups at once; for example, status &amp; ChargerDisabledMask
            /// is nonzero when any of bits 9 to 11 is set.
            /// </summary>
            ChargerDisabledMask = ChargerDisabled01 | ChargerDisabled02 | ChargerDisabled03,
            PowerNotGoodMask = PowerNotGood01 | PowerNotGood02 | PowerNotGood03 | PowerNotGoodUPS,
        }

        /// <summary>
        /// Each of the three single-bit checks adds one external charger flag. For example, 0x0A00
        /// (ChargerDisabled01 and ChargerDisabled03) gives ExternalCharger01 | ExternalCharger03.
        /// All other bits are ignored, and a word with none of the three set gives None.
        /// </summary>
        public static BatteryChargerDisabledFlags ToBatteryChargerDisabledFlags(this BatteryControlStatusHighFlags status)
        {
            BatteryChargerDisabledFlags flags = BatteryChargerDisabledFlags.None;
            if (status.HasFlag(BatteryControlStatusHighFlags.ChargerDisabled01))
            {
                flags |= BatteryChargerDisabledFlags.ExternalCharger01;
            }
            if (status.HasFlag(BatteryControlStatusHighFlags.ChargerDisabled02))
            {
                flags |= BatteryChargerDisabledFlags.ExternalCharger02;
            }
            if (status.HasFlag(BatteryControlStatusHighFlags.ChargerDisabled03))
            {
                flags |= BatteryChargerDisabledFlags.ExternalCharger03;
            }

            return flags;
        }
    }
}
