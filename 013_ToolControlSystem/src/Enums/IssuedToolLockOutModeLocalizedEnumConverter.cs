/*
 * Ties IssuedToolLockOutMode to the shared EnumStrings resource manager through the
 * ResourceEnumConverter base class.
 */
using Common;
using ToolControlSystem.LocalizedEnums;

namespace ToolControlSystem.Enums
{
    internal class IssuedToolLockOutModeLocalizedEnumConverter : ResourceEnumConverter
    {
        public IssuedToolLockOutModeLocalizedEnumConverter()
            : base(typeof(IssuedToolLockOutMode), EnumStrings.ResourceManager)
        {
        }
    }
}
