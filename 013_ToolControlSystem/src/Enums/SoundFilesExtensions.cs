/*
 * Converts a SoundFiles value to text for a chosen culture through a TypeConverter. When no
 * converter is given, it uses the one TypeDescriptor registers for SoundFiles.
 */
using System.ComponentModel;
using System.Globalization;

namespace ToolControlSystem.Enums
{
    public static class SoundFilesExtensions
    {
        public static string GetLocalizedText(this SoundFiles soundFile, CultureInfo cultureInfo, TypeConverter typeConverter)
        {
            if (typeConverter == null)
            {
                typeConverter = TypeDescriptor.GetConverter(typeof(SoundFiles));
            }

            return typeConverter.ConvertToString(null, cultureInfo, soundFile);
        }

        public static string GetLocalizedText(this SoundFiles soundFile, Languages cultureInfo, TypeConverter typeConverter = null)
        {
            // Builds the culture from the language's culture string; an unknown culture name makes
            // the CultureInfo constructor throw CultureNotFoundException.
            return soundFile.GetLocalizedText(new CultureInfo(cultureInfo.ToCultureString()), typeConverter);
        }
    }
}
