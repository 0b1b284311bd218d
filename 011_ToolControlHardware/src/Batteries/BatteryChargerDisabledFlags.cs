/*
 * Keeps a bit mask of which of three external charger circuits are disabled, and maps a one-based
 * charger number or a one-based external battery slot number to that circuit's bit before testing
 * it. Battery slots map to circuits in pairs: slots 1–2 to circuit 1, 3–4 to circuit 2 and 5–6 to
 * circuit 3. Numbers outside the handled range throw NotImplementedException instead of returning
 * false.
 */
using System;

namespace ToolControlHardware.Batteries
{
    [Flags]
    public enum BatteryChargerDisabledFlags
    {
        ExternalCharger01 = 0x01,
        ExternalCharger02 = 0x02,
        ExternalCharger03 = 0x04,

        None = 0x00,
        All = ExternalCharger01 | ExternalCharger02 | ExternalCharger03
    }

    public static class BatteryChargerDisabledFlagsExtensions
    {
        /// <summary>
        /// The lookup throws for numbers other than 1, 2 and 3, so an out-of-range charger is an
        /// exception, not "enabled". Example: flags 0x05 with charger 3 gives bit 0x04, which is
        /// set, so the result is true.
        /// </summary>
        public static bool IsChargerDisabled(this BatteryChargerDisabledFlags disabledFlags, int chargerNumberOneIndexed)
        {
            var disableFlag = GetFlagForChargerIndex(chargerNumberOneIndexed);
            return disabledFlags.HasFlag(disableFlag);
        }

        /// <summary>
        /// Never returns None, so HasFlag in the callers always tests exactly one bit.
        /// </summary>
        public static BatteryChargerDisabledFlags GetFlagForChargerIndex(this int chargerNumberOneIndexed)
        {
            switch (chargerNumberOneIndexed)
            {
                case 1:
                    return BatteryChargerDisabledFlags.ExternalCharger01;
                case 2:
                    return BatteryChargerDisabledFlags.ExternalCharger02;
                case 3:
                    return BatteryChargerDisabledFlags.ExternalCharger03;
                default:
                    throw new NotImplementedException(string.Format("INVALID CHARGER INDEX: {0}", chargerNumberOneIndexed));
            }
        }

        /// <summary>
        /// Example: battery 4 maps to ExternalCharger02 (0x02); with flags All (0x07) that bit is
        /// set, so the result is true, while flags 0x05 give false.
        /// </summary>
        public static bool IsExternalBatteryDisabled(this BatteryChargerDisabledFlags disabledFlags, int externalBatteryNumberOneIndexed)
        {
            BatteryChargerDisabledFlags disableFlag;
            switch (externalBatteryNumberOneIndexed)
            {
                case 1:
                case 2:
                    disableFlag = BatteryChargerDisabledFlags.ExternalCharger01;
                    break;
                case 3:
                case 4:
                    disableFlag = BatteryChargerDisabledFlags.ExternalCharger02;
                    break;
                case 5:
                case 6:
                    disableFlag = BatteryChargerDisabledFlags.ExternalCharger03;
                    break;
                default:
                    throw new NotImplementedException(string.Format("INVALID BATTERY INDEX: {0}", externalBatteryNumberOneIndexed));
            }

            return disabledFlags.HasFlag(disableFlag);
        }
    }
}
