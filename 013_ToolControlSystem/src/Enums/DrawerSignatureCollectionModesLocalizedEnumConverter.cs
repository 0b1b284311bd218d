/*
 * Binds DrawerSignatureCollectionModes to the EnumStrings resource manager through
 * ResourceEnumConverter, and adds no logic beyond passing both to the base constructor.
 */
using Common;

using ToolControlSystem.LocalizedEnums;

namespace ToolControlSystem.Enums
{
    internal class DrawerSignatureCollectionModesLocalizedEnumConverter : ResourceEnumConverter
    {
        public DrawerSignatureCollectionModesLocalizedEnumConverter() : base(typeof(DrawerSignatureCollectionModes), EnumStrings.ResourceManager)
        {
        }
    }
}
