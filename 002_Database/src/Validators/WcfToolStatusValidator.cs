using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    /// <summary>
    /// Static logic-free class to validate Wcf tool status objects
    /// </summary>
    public static class WcfToolStatusValidator
    {
        /// <summary>
        /// Maximum length of the user notes field.  Note that this must match
        /// the value in ToolsDb.cs, UpdateToolStatus and UpdateToolLoad.
        /// </summary>
        public const int USER_NOTES_MAX_LENGTH = 256;

        /// <summary>
        /// Validate a tool status object
        /// </summary>
        /// <returns>A collection of validation errors - empty if the object is valid</returns>
        public static List<ValidationError> Validate(this WcfToolStatus update)
        {
            List<ValidationError> Errors = new List<ValidationError>();
            // Null Data or null UserNotes is not an error; only a notes string longer than 256
            // characters is rejected, so a 256-character note passes.
            if (update.Data != null && update.Data.UserNotes != null && update.Data.UserNotes.Length > USER_NOTES_MAX_LENGTH)
            {
                // The message carries the limit so the caller can show it; Data is known non-null
                // here, the null-conditional is only defensive.
                Errors.Add(new ValidationError(update.ToolID, ValidationErrorTypes.StringTooLong, FieldTypes.Manual, update.Data?.UserNotes, "User Notes: " + ToolControlSystem.LocalizedText.GUIStrings.Max + " = " + USER_NOTES_MAX_LENGTH));
            }
            return Errors;
        }
    }
}
