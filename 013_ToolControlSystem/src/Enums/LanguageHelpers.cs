/*
 * Turns the current UI culture into one of the nine two-letter language codes listed below, so
 * nothing outside that set reaches callers. Each listed code comes back unchanged. Any other
 * culture falls back to English.
 */
using System.Globalization;

namespace ToolControlSystem.Enums
{
    public static class LanguageHelpers
    {
        public static string GetCurrentUITwoLetterISOLanguageName_Safe()
        {
            // Specifically use two-letter ISO language name, not the English Name, because
            // we want the culture /regional context more than the language

            switch (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName)
            {
                case "fr":
                {
                    return "fr";
                }

                case "de":
                {
                    return "de";
                }

                case "it":
                {
                    return "it";
                }

                case "pt":
                {
                    return "pt";
                }

                case "es":
                {
                    return "es";
                }

                case "en":
                {
                    return "en";
                }

                case "ko":
                {
                    return "ko";
                }

                case "ja":
                {
                    return "ja";  
                }
            
                case "zh":
                {
                    return "zh";
                }

                // Every code not listed lands here, for example "nl", or "iv" from the invariant
                // culture, so callers always get a supported code and never an empty one.
                default:
                {
                    return "en";
                }
            }
        }
    }
}
