/*
 * Ties ImageStorageOptions to the shared EnumStrings resource manager through the
 * ResourceEnumConverter base class.
 */
using Common;
using ToolControlSystem.LocalizedEnums;

namespace ToolControlSystem.Enums
{
    internal class ImageStorageOptionsLocalizedEnumConverter : ResourceEnumConverter
    {
        public ImageStorageOptionsLocalizedEnumConverter()
            : base(typeof(ImageStorageOptions), EnumStrings.ResourceManager)
        {
        }
    }
}
