/*
 * Holds shared counts and thresholds for battery slots and charger circuits.
 * NUMBER_ALL_CHARGER_CIRCUITS is derived as 3 external plus 1 UPS circuit, which gives 4.
 */
namespace ToolControlHardware.Batteries
{
    public static class BatteryConstants
    {
        public const int
            NUMBER_OF_EXTERNAL_BATTERY_SLOTS = 6;

        public const int NUMBER_EXTERNAL_CHARGER_CIRCUITS = 3;

        public const int NUMBER_OF_UPS_SLOTS = 2;
        public const int NUMBER_UPS_CHARGER_CIRCUITS = 1;
        public const int NUMBER_ALL_CHARGER_CIRCUITS = NUMBER_EXTERNAL_CHARGER_CIRCUITS + NUMBER_UPS_CHARGER_CIRCUITS;

        public const int MINIMUM_CHARGE_LEVEL_FOR_OPERATION = 800;

        public const int
            REGULAR_DISCHARGE_TARGET_PERCENTAGE = 85;
    }
}
