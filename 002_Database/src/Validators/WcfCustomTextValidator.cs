/*
 * Checks a multilingual text value holding nine language entries and returns errors tagged with
 * the caller's field type and item ID. Every entry must be non-blank. Non-localized text must
 * repeat one string in all nine entries. Length is capped by maximumTextLength, measured on the de
 * entry alone for non-localized text or on every entry otherwise.
 */
using Common;
using System.Collections.Generic;
using System.Data.Common;

using ToolControlSystem;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    public static class WcfCustomTextValidator
    {
        /// <summary>
        /// field and itemId are not read from the item; they only label the errors.
        /// maximumTextLength defaults to WcfCustomText.MAXIMUM_TEXT_LENGTH_DEFAULT.
        /// </summary>
        public static List<ValidationError> Validate(this WcfCustomText item, 
                                                            ToolControlSystem.Enums.FieldTypes field,
                                                            int itemId,
                                                            int maximumTextLength = WcfCustomText.MAXIMUM_TEXT_LENGTH_DEFAULT)
        {
            List<ValidationError> errorList = new List<ValidationError>();
            item.CleanUpStringProperties();
            // A single MissingDataElement error covers any number of blank entries, and
            // whitespace-only entries count as blank.
            if (string.IsNullOrWhiteSpace(item.de)
                || string.IsNullOrWhiteSpace(item.en)
                || string.IsNullOrWhiteSpace(item.es)
                || string.IsNullOrWhiteSpace(item.fr)
                || string.IsNullOrWhiteSpace(item.it)
                || string.IsNullOrWhiteSpace(item.ja)
                || string.IsNullOrWhiteSpace(item.ko)
                || string.IsNullOrWhiteSpace(item.pt)
                || string.IsNullOrWhiteSpace(item.zh))
            {
                errorList.Add(new ValidationError(itemId,
                                                    ToolControlSystem.Enums.ValidationErrorTypes.MissingDataElement,
                                                    field,
                                                    string.Empty));
            }

            // Length is read with a null guard. A missing language is already reported above,
            // so a null entry is skipped here rather than added to the list again.
            if (item.Localized == false)
            {
                // Non-localized text must be identical in all nine entries. The comparison is
                // ordinal string equality, so a difference only in letter case is still reported
                // as InconsistentData.
                if (item.de != item.en
                    || item.de != item.es
                    || item.de != item.fr
                    || item.de != item.it
                    || item.de != item.ja
                    || item.de != item.ko
                    || item.de != item.pt
                    || item.de != item.zh)
                {
                    errorList.Add(new ValidationError(itemId,
                                                        ToolControlSystem.Enums.ValidationErrorTypes.InconsistentData,
                                                        field,
                                                        string.Empty));
                }

                // Only de is measured here; under the equality rule above, every other entry
                // either equals it or has already been reported.
                if (item.de?.Length > maximumTextLength)
                {
                    errorList.Add(new ValidationError(itemId,
                                                        ToolControlSystem.Enums.ValidationErrorTypes.InvalidFormat,
                                                        field,
                                                        null,
                                                        $"({maximumTextLength})"));
                }
            }
            else if (item.en?.Length > maximumTextLength
                    || item.es?.Length > maximumTextLength
                    || item.fr?.Length > maximumTextLength
                    || item.it?.Length > maximumTextLength
                    || item.de?.Length > maximumTextLength
                    || item.pt?.Length > maximumTextLength
                    || item.ja?.Length > maximumTextLength
                    || item.ko?.Length > maximumTextLength
                    || item.zh?.Length > maximumTextLength)
            {
                // Localized text gets at most one length error even when several entries exceed
                // the limit; the message shows the limit inside parentheses.
                errorList.Add(new ValidationError(itemId,
                                                    ToolControlSystem.Enums.ValidationErrorTypes.InvalidFormat,
                                                    field,
                                                    null,
                                                    $"({maximumTextLength})"));
            }

            return errorList;
        }
    }
}
