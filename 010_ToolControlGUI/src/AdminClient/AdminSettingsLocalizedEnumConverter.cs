using Common;
using ToolControlSystem.LocalizedEnums;

namespace ToolControlGUI.AdminClient
{
    /// <summary>In the Edit System window, the title of the overlay window shows up using
    /// a TextBox that doesn't convert normal enums to localized strings. This class is provided as a
    /// way to instantiate an XamlLocalizedEnumConverter that does convert the enum values, and can
    /// therefore be listed in the XAML instead of the normal one. (Another approach would be to
    /// use an instance here to provide the existing HeaderDropdownMenu with a converter from
    /// enum to string but unfortunately that existing class doesn't use such a style.)
    /// </summary>
    public class AdminSettingsLocalizedEnumConverter : ResourceEnumConverter
    {
        /// <summary>
        /// This uses the AdminSettings type together with the EnumStrings resources, so enum values
        /// bound in the XAML resolve to their localized text.
        /// </summary>
        public AdminSettingsLocalizedEnumConverter() : base(typeof(AdminSettings), EnumStrings.ResourceManager) { }
    }
}
