using System.Globalization;
using ToolControlSystem.LocalizedEnums;

namespace ToolControlSystem.Enums
{
    /// <summary>
    /// The display text of a report attachment type, from the enum string resources
    /// ("ReportAttachmentTypes_Pdf", ...); the member name when no text is found.
    /// </summary>
    public static class ReportAttachmentLocalizer
    {
        public static string GetLocalized(ReportAttachmentTypes type)
        {
            return EnumStrings.ResourceManager.GetString($"{nameof(ReportAttachmentTypes)}_{type}", CultureInfo.CurrentUICulture)
                ?? type.ToString();
        }
    }
}
