/*
 * Turns IBattery readings into error checks by testing bits of the nullable status words against
 * the ATC_Batt_2_04850A flag enums, and a null status counts as no error. HasFailedError needs
 * both a safety error and a charge error. CanClearChargeErrorByDischarging needs a charge error
 * with no safety error, and also a charger that can discharge.
 */
using System;

namespace ToolControlHardware.Batteries
{
    public interface IBattery
    {
        int ChargeLevel { get; }
        int ChargePercentage { get; }
        Int32? ChargingStatus { get; }
        Int32? SafetyStatus { get; }
    }

    public static class IBatteryExtensions
    {
        public static bool HasChargeError(this IBattery battery)
        {
            return HasChargeError(battery.ChargingStatus);
        }

        public static bool HasChargeError(this int? chargingStatus)
        {
            // Only bit 0x10 is tested. Example: status 0x0012 has 0x10 set and gives true, while
            // 0x0002 gives false.
            if (chargingStatus.HasValue)
                return (chargingStatus.Value & (int) ATC_Batt_2_04850A.ChargingStatusFlags.FastChargeTimeoutFault) != 0;

            return false;
        }

        public static bool HasSafetyError(this IBattery battery)
        {
            return HasSafetyError(battery.SafetyStatus);
        }

        public static bool HasSafetyError(this int? safetyStatus)
        {
            if (safetyStatus.HasValue)
            {
                var PACK_UVC = (int) ATC_Batt_2_04850A.SafetyStatusFlags.PackUndervoltageCondition; // 0x00000200
                var CUV = (int) ATC_Batt_2_04850A.SafetyStatusFlags.CellUndervoltageCondition; // 0x00000080
                // The combined mask is 0x280. Example: status 0x0100 gives false, and 0x0280 or
                // 0x0080 give true.
                var safetyErrorMask = PACK_UVC | CUV;

                return (safetyStatus.Value & safetyErrorMask) != 0;
            }

            return false;
        }

        public static bool HasFailedError(this IBattery battery)
        {
            return battery.HasSafetyError() && battery.HasChargeError(); // Use safety and charge error to determine failed
        }

        public static bool CanClearChargeErrorByDischarging(this IBattery battery, bool chargerCanDischarge)
        {
            // A safety error blocks the discharge attempt even when a charge error is present, so
            // the failed case from HasFailedError always returns false here.
            var hasChargeErrorToClear = battery.HasChargeError() && !battery.HasSafetyError();
            var shouldAttemptToBurn = hasChargeErrorToClear && chargerCanDischarge;
            return shouldAttemptToBurn;
        }
    }
}
