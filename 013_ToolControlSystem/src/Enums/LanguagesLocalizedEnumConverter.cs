using Common;
using ToolControlSystem.LocalizedEnums;

namespace ToolControlSystem.Enums
{
    /// <summary>
    /// Supplies localized display names for Languages from the shared enum string resources.
    /// </summary>
    internal class LanguagesLocalizedEnumConverter : ResourceEnumConverter
    {
        public LanguagesLocalizedEnumConverter()
            : base(typeof(Languages), EnumStrings.ResourceManager)
        {
        }
    }
}
