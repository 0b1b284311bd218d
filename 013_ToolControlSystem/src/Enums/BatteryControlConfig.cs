/*
 * Battery and UPS setups; Invalid gets implicit value 5, after five configurations.
 */
namespace ToolControlSystem.Enums
{
    public enum BatteryControlConfig
    {
        NoBatteriesOrUPS,
        UPS_Only,
        ExternalBatteriesOnly,
        ExternalBatteriesAndUPS,
        Double_UPS_Only,
        Invalid,
    }
}
