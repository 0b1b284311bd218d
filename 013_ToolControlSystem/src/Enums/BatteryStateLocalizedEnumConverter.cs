/*
 * Supplies localized display text for BatteryState values by binding that enum to the shared
 * EnumStrings resource table.
 */
using Common;
using ToolControlSystem.LocalizedEnums;

namespace ToolControlSystem.Enums
{
    internal class BatteryStateLocalizedEnumConverter : ResourceEnumConverter
    {
        public BatteryStateLocalizedEnumConverter()
            : base(typeof(BatteryState),  EnumStrings.ResourceManager) { }
    }
}
