using System;

namespace ToolControlSystem.Enums
{
    public static class LanguagesExtensions
    {
        /// <summary>
        /// Maps a language to its two-letter ISO culture name, for example Japanese to "ja".
        /// </summary>
        public static string ToCultureString(this Languages language)
        {
            switch (language) 
            {
                case Languages.English:
	            {
		            return "en";
	            }

                case Languages.French:
                {
                    return "fr";
                }

                case Languages.German:
                {
                    return "de";
                }

                case Languages.Italian:
                {
                    return "it";
                }

                case Languages.Portuguese:
                {
                    return "pt";
                }

                case Languages.Spanish:
                {
                    return "es";
                }

                case Languages.Korean:
                {
                    return "ko";
                }

                case Languages.Japanese:
                {
                    return "ja";
                }

                case Languages.Chinese:
                {
                    // Chinese maps to the neutral "zh" with no script or region, so culture
                    // lookups pick the neutral resources.
                    return "zh";
                }  
            }

            // Any language without a case throws, so a new Languages member needs a code here too.
            throw new NotImplementedException(string.Format("Language {0} not implemented", language));
        }
    }
}
