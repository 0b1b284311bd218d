/*
 * Checks a WcfStatusType and collects its errors. The Background colour must be present and begin
 * with '#' and six hex digits, and the Id must be a defined ToolStatuses value. The name and
 * abbreviation texts must both exist, and each is then passed to WcfCustomTextValidator with the
 * default maximum length. A type with the ManagedOutOfBox behaviour must also pass the item's own
 * AllowsManagedOutOfBoxBehavior check.
 */
using Database.Getters;
using Database.Update;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text.RegularExpressions;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    /// <summary>
    /// Static class to handle validation of WcfStatusType item.
    /// </summary>
    public static class WcfStatusTypeValidator
    {
        public static List<ValidationError> Validate(this WcfStatusType item, DbConnection dbConnection, bool isServiceDb)
        {
            item.CleanUpStringProperties();
            List<ValidationError> result = new List<ValidationError>();

            var statusTypeDb = new StatusTypeDb(dbConnection, isServiceDb);

            #region Required fields

            if (item.Background == null)
            {
                // A null colour is a missing field, and a non-null colour that fails the pattern
                // is out of range, so at most one error is added for Background.
                result.Add(new ValidationError(item.Id, ValidationErrorTypes.MissingRequired, FieldTypes.StatusTypeColor, String.Empty));
            }
            else if (!BackgroundIsValid(item.Background))
            {
                result.Add(new ValidationError(item.Id, ValidationErrorTypes.OutOfRange, FieldTypes.StatusTypeColor, item.Background));
            }

            // The Id is cast to ToolStatuses, so only ids equal to a member's numeric value are
            // accepted; any other number adds an error.
            if (!Enum.IsDefined(typeof(ToolStatuses), (ToolStatuses)item.Id))
            {
                result.Add(new ValidationError(item.Id, ValidationErrorTypes.OutOfRange, FieldTypes.Unknown, item.Id.ToString(), "ID not defined"));
            }

            if (item.NameText == null)
            {
                result.Add(new ValidationError(item.Id, ValidationErrorTypes.MissingRequired, FieldTypes.ToolName, String.Empty));
            }
            else
            {
                // Errors from the custom text validator are tagged with ToolName and this item's
                // Id. The abbreviation below is handled the same way under its own field type.
                result.AddRange(WcfCustomTextValidator.Validate(item.NameText, FieldTypes.ToolName, item.Id, WcfCustomText.MAXIMUM_TEXT_LENGTH_DEFAULT));
            }

            if (item.AbbrevText == null)
            {
                result.Add(new ValidationError(item.Id, ValidationErrorTypes.MissingRequired, FieldTypes.ToolStatusTextAbbreviation, String.Empty));
            }
            else
            {
                result.AddRange(WcfCustomTextValidator.Validate(item.AbbrevText, FieldTypes.ToolStatusTextAbbreviation, item.Id, WcfCustomText.MAXIMUM_TEXT_LENGTH_DEFAULT));
            }

            #endregion Required fields

            if (item.Behavior == StatusTypeBehaviors.ManagedOutOfBox)
            {
                // Other behaviours need no extra check. For ManagedOutOfBox the item itself
                // decides, and a refusal adds the localized protected-status message.
                if (!item.AllowsManagedOutOfBoxBehavior())
                {
                    result.Add(new ValidationError(item.Id, ValidationErrorTypes.OutOfRange, FieldTypes.Unknown, string.Empty, GUIStrings.StatusTypeProtected_ManagedOutOfBoxError));
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true when the text begins with '#' and six hex digits in either case: "#1A2b3C"
        /// matches, while "1A2B3C" and "#1A2B3" do not. The pattern is anchored only at the start,
        /// so characters after the sixth digit are not examined.
        /// </summary>
        private static bool BackgroundIsValid(string background)
        {
            var pattern = @"^#([0-9A-Fa-f]{6})";
            var regex = new Regex(pattern);
            return regex.IsMatch(background);
        }
    }
}
