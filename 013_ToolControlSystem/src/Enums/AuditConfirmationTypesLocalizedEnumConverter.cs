/*
 * Supplies localized display text for AuditConfirmationTypes values by binding that enum to the
 * shared EnumStrings resource table.
 */
using Common;
using ToolControlSystem.LocalizedEnums;

namespace ToolControlSystem.Enums
{
    internal class AuditConfirmationTypesLocalizedEnumConverter : ResourceEnumConverter
    {
        public AuditConfirmationTypesLocalizedEnumConverter()
            : base(typeof(AuditConfirmationTypes), EnumStrings.ResourceManager) { }
    }
}
