/*
 * Supplies localized display text for AuditToolTypes values by binding that enum to the shared
 * EnumStrings resource table.
 */
using Common;
using ToolControlSystem.LocalizedEnums;

namespace ToolControlSystem.Enums
{
    internal class AuditToolTypesLocalizedEnumConverter : ResourceEnumConverter
    {
        public AuditToolTypesLocalizedEnumConverter()
            : base(typeof(AuditToolTypes), EnumStrings.ResourceManager) { }
    }
}
