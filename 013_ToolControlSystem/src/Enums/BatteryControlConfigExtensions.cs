/*
 * Maps each BatteryControlConfig value to the hardware it includes: a UPS, external batteries, or
 * a second UPS slot. Each method is a switch expression with one arm per known value. Any other
 * value, such as a new enum member or an undefined integer cast to the enum, throws
 * NotImplementedException carrying the value's name. Adding a config therefore means updating
 * every switch here.
 */
using System;

namespace ToolControlSystem.Enums
{
    public static class BatteryControlConfigExtensions
    {
        /// <summary>
        /// True for UPS_Only, ExternalBatteriesAndUPS and Double_UPS_Only, so a double-UPS config
        /// also counts as having a UPS.
        /// </summary>
        public static bool HasUPS(this BatteryControlConfig config) => config switch
        {
            BatteryControlConfig.NoBatteriesOrUPS => false,
            BatteryControlConfig.ExternalBatteriesOnly => false,
            BatteryControlConfig.UPS_Only => true,
            BatteryControlConfig.ExternalBatteriesAndUPS => true,
            BatteryControlConfig.Double_UPS_Only => true,
            _ => throw new NotImplementedException(config.ToString())
        };

        /// <summary>
        /// True only for ExternalBatteriesOnly and ExternalBatteriesAndUPS.
        /// </summary>
        public static bool HasExternalBatteries(this BatteryControlConfig config) => config switch
        {
            BatteryControlConfig.NoBatteriesOrUPS => false,
            BatteryControlConfig.ExternalBatteriesOnly => true,
            BatteryControlConfig.UPS_Only => false,
            BatteryControlConfig.ExternalBatteriesAndUPS => true,
            BatteryControlConfig.Double_UPS_Only => false,
            _ => throw new NotImplementedException(config.ToString())
        };

        /// <summary>
        /// Returns true if the battery config includes support for a second UPS slot.
        /// </summary>
        public static bool HasSecondUpsSlot(this BatteryControlConfig config) => config switch
        {
            BatteryControlConfig.NoBatteriesOrUPS => false,
            BatteryControlConfig.ExternalBatteriesOnly => false,
            BatteryControlConfig.UPS_Only => false,
            BatteryControlConfig.ExternalBatteriesAndUPS => false,
            BatteryControlConfig.Double_UPS_Only => true,
            _ => throw new NotImplementedException(config.ToString())
        };

    }
}
