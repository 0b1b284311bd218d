/*
 * Checks a WcfPersonalTool before it is saved and returns a list of ValidationError entries, empty
 * when the item passes. The item is changed in place: its strings are cleaned first, and a blank
 * Description is filled from PartNumber. PartNumber is required, and PartNumber, Description and
 * Notes are each limited to 255 characters.
 */
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlSystem.LocalizedText;
using System.Data.Common;
using Common;
using Database.Update;
using Database.Getters;

namespace Database.Validators
{
    /// <summary>
    /// Static class to handle validation of WcfPersonalTool item.
    /// </summary>
    public static class WcfPersonalToolValidator
    {
        public const int PERSONALTOOL_PARTNUMBER_MAX_LENGTH = 255;
        public const int PERSONALTOOL_DESCRIPTION_MAX_LENGTH = 255;
        public const int PERSONALTOOL_NOTES_MAX_LENGTH = 255;

        public static List<ValidationError> Validate(this WcfPersonalTool item, DbConnection dbConnection = null, bool isServiceDb = true)
        {
            item.CleanUpStringProperties();
            List<ValidationError> result = new List<ValidationError>();

            // Required
            if (string.IsNullOrWhiteSpace(item.PartNumber))
            {
                // The offending value is passed as the empty string, whether PartNumber was null,
                // empty or only whitespace.
                result.Add(new ValidationError(item.Id, ValidationErrorTypes.MissingRequired, FieldTypes.PersonalToolPartNumber, string.Empty));
            }
            else
            {
                if (string.IsNullOrWhiteSpace(item.Description))
                {
                    // The copy happens before the length checks, so a PartNumber over 255
                    // characters with a blank Description yields two length errors carrying the
                    // same text.
                    item.Description = item.PartNumber;
                }
            }

            // Length checks
            if (item.PartNumber?.Length > PERSONALTOOL_PARTNUMBER_MAX_LENGTH)
            {
                // The null-conditional comparison is false for a null PartNumber, so a missing
                // value is reported only by the required check above.
                result.Add(new ValidationError(item.Id, ValidationErrorTypes.LengthCheck, FieldTypes.PersonalToolPartNumber, item.PartNumber, $"{GUIStrings.Max} = {PERSONALTOOL_PARTNUMBER_MAX_LENGTH}"));
            }
            if (item.Description?.Length > PERSONALTOOL_DESCRIPTION_MAX_LENGTH)
            {
                result.Add(new ValidationError(item.Id, ValidationErrorTypes.LengthCheck, FieldTypes.Description, item.Description, $"{GUIStrings.Max} = {PERSONALTOOL_DESCRIPTION_MAX_LENGTH}"));
            }
            if (item.Notes?.Length > PERSONALTOOL_NOTES_MAX_LENGTH)
            {
                // Notes is reported with FieldTypes.Unknown, so the message text itself names the
                // field ahead of the 255 limit.
                result.Add(new ValidationError(item.Id, ValidationErrorTypes.LengthCheck, FieldTypes.Unknown, item.Notes, $"{GUIStrings.Notes}: {GUIStrings.Max} = {PERSONALTOOL_NOTES_MAX_LENGTH}"));
            }

            return result;
        }
    }
}
