using System;
using System.Collections.Generic;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;

namespace Database.ChangeLogging
{
    /// <summary>
    /// An object to use to pass in a list to the AELogger to hold values of changing custom text.
    /// </summary>
    public class CustomTextChangeInfo
    {
        /// <summary>
        /// 2 char lowercase string specifying the language code applicable to this set of sample text.
        /// If string IsNullOrWhiteSpace, Language is not to be logged.
        /// </summary>
        public string Language;
        /// <summary>
        /// The newly applied text. If string IsNullOrWhiteSpace, field is not to be logged.
        /// </summary>
        public string NewText;
        /// <summary>
        /// The previous text. If string IsNullOrWhiteSpace, field is not to be logged.
        /// </summary>
        public string OldText;

        /// <summary>
        /// Ctor to quickly provide all 3 properties.
        /// </summary>
        /// <param name="language">2 char lowercase string specifying the language code applicable to this set of sample text.
        /// If string IsNullOrWhiteSpace, Language is not to be logged.</param>
        /// <param name="newText">The newly applied text. If string IsNullOrWhiteSpace, field is not to be logged.</param>
        /// <param name="oldText">The previous text. If string IsNullOrWhiteSpace, field is not to be logged.</param>
        public CustomTextChangeInfo(string language, string newText, string oldText)
        {
            Language = language;
            NewText = newText;
            OldText = oldText;
        }
    }

    /// <summary>
    /// Provides extension methods for the WcfCustomText class to generate event log entries with the
    /// changes between the passed WcfCustomText object and the old one.
    /// </summary>
    public static class CustomTextChangeLogger
    {
        /// <summary>
        /// Gets a list for logging the contents of a change to custom text (used in GUI strings
        /// and other customization features). Work similarly to the LogInfo struct for ConfigChangeLogger.
        /// </summary>
        /// <param name="update">The new custom text data.</param>
        /// <param name="old">The old custom text data.</param>
        /// <returns>A list with the information provided for logging the changes to the passed
        /// string.</returns>
        public static List<CustomTextChangeInfo> LogChanges(this WcfCustomText update, WcfCustomText old)
        {
            List<CustomTextChangeInfo> info = new List<CustomTextChangeInfo>();

            // With no old text, this returns an empty list. New text is logged through
            // LogActiveStrings.
            if (old != null)
            {
                // If either side is localized, every language field is compared. This covers
                // switching into or out of localized mode.
                if (update.Localized || old.Localized)
                {
                    // The comparison uses ordinal string equality, so a change from null to an
                    // empty string counts as a change.
                    if (update.de != old.de)
                        info.Add(new CustomTextChangeInfo("de", update.de, old.de));

                    if (update.en != old.en)
                        info.Add(new CustomTextChangeInfo("en", update.en, old.en));

                    if (update.es != old.es)
                        info.Add(new CustomTextChangeInfo("es", update.es, old.es));

                    if (update.fr != old.fr)
                        info.Add(new CustomTextChangeInfo("fr", update.fr, old.fr));

                    if (update.it != old.it)
                        info.Add(new CustomTextChangeInfo("it", update.it, old.it));

                    if (update.ja != old.ja)
                        info.Add(new CustomTextChangeInfo("ja", update.ja, old.ja));

                    if (update.ko != old.ko)
                        info.Add(new CustomTextChangeInfo("ko", update.ko, old.ko));

                    if (update.pt != old.pt)
                        info.Add(new CustomTextChangeInfo("pt", update.pt, old.pt));

                    if (update.zh != old.zh)
                        info.Add(new CustomTextChangeInfo("zh", update.zh, old.zh));
                }
                else if (update.en != old.en)
                {
                    // An empty language code means the entry is not tied to any language.
                    info.Add(new CustomTextChangeInfo(String.Empty, update.en, old.en));
                }
            }

            return info;
        }

        /// <summary>
        /// Gets a list for logging the contents of a newly created/added WcfCustomText.
        /// Work similarly to the LogInfo struct for ConfigChangeLogger.
        /// </summary>
        /// <param name="item">The new custom text data.</param>
        /// <returns>A list with the information provided for logging the changes to the passed
        /// string.</returns>
        public static List<CustomTextChangeInfo> LogActiveStrings(this WcfCustomText item)
        {
            List<CustomTextChangeInfo> info = new List<CustomTextChangeInfo>();

            // Only languages whose text is not blank are logged. An item with every field blank
            // yields an empty list.
            if (item.Localized)
            {
                if (!String.IsNullOrWhiteSpace(item.de))
                    info.Add(new CustomTextChangeInfo("de", item.de, null));

                if (!String.IsNullOrWhiteSpace(item.en))
                    info.Add(new CustomTextChangeInfo("en", item.en, null));

                if (!String.IsNullOrWhiteSpace(item.es))
                    info.Add(new CustomTextChangeInfo("es", item.es, null));

                if (!String.IsNullOrWhiteSpace(item.fr))
                    info.Add(new CustomTextChangeInfo("fr", item.fr, null));

                if (!String.IsNullOrWhiteSpace(item.it))
                    info.Add(new CustomTextChangeInfo("it", item.it, null));

                if (!String.IsNullOrWhiteSpace(item.ja))
                    info.Add(new CustomTextChangeInfo("ja", item.ja, null));

                if (!String.IsNullOrWhiteSpace(item.ko))
                    info.Add(new CustomTextChangeInfo("ko", item.ko, null));

                if (!String.IsNullOrWhiteSpace(item.pt))
                    info.Add(new CustomTextChangeInfo("pt", item.pt, null));

                if (!String.IsNullOrWhiteSpace(item.zh))
                    info.Add(new CustomTextChangeInfo("zh", item.zh, null));
            }
            else if (!String.IsNullOrWhiteSpace(item.en))
            {
                // OldText is null for a newly added item, so only the new text is logged.
                info.Add(new CustomTextChangeInfo(String.Empty, item.en, null));
            }

            return info;
        }
    }
}
