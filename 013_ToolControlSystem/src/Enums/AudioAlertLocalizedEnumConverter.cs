/*
 * Supplies localized display text for AudioAlertLevel values by binding that enum to the shared
 * EnumStrings resource table.
 */
using Common;
using ToolControlSystem.LocalizedEnums;

namespace ToolControlSystem.Enums
{
    internal class AudioAlertLocalizedEnumConverter : ResourceEnumConverter
    {
        public AudioAlertLocalizedEnumConverter()
            : base(typeof(AudioAlertLevel), EnumStrings.ResourceManager) { }
    }
}
