/*
 * Battery states with a localized converter; Connected is default value 0, PowerFaultDisconnected
 * is 6.
 */
using System.ComponentModel;

namespace ToolControlSystem.Enums
{
    [TypeConverter(typeof(BatteryStateLocalizedEnumConverter))]
    public enum BatteryState
    {
        Connected,
        Charging,
        Discharging,
        Disconnected,
        Idle,
        PowerFault,
        PowerFaultDisconnected
    }
}
