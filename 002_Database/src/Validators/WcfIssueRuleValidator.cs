using System.Collections.Generic;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    public static class WcfIssueRuleValidator
    {
        public const int ISSUERULE_NAME_MAX_LENGTH = 255;
        /// <summary>
        /// Validate wcf issue rule
        /// </summary>
        /// <param name="update"></param>
        /// <returns></returns>
        public static List<ValidationError> Validate(this WcfIssueRule update)
        {
            // Take care of any leaing or trailing spaces in
            // all of the string properties
            update.CleanUpStringProperties();
            // Create the list of errors
            var errors = new List<ValidationError>();
            // Internal method to add a format error to the
            // collection of errors
            void AddError() => errors.Add(new ValidationError(update.CategoryId, ValidationErrorTypes.InvalidValue, FieldTypes.Undefined, string.Empty, "RuleSerialized: Invalid format"));
            // If the update is meant to delete the rule
            if (update.Delete)
            {
                // Check the category ID (there can't be an
                // issue rule with a SerialNumber and the
                // category therefore can't have a negative ID)
                if (update.CategoryId <= 0)
                {
                    errors.Add(new ValidationError(
                        update.CategoryId
                        , ValidationErrorTypes.InvalidValue
                        , FieldTypes.CategoryId
                        , update.CategoryId.ToString()
                        , "Invalid CategoryId for deletion"));
                }
                // A delete request skips the name and rule checks; only the category ID matters.
                return errors;
            }
            // The name of the issue rules must be populated
            if (string.IsNullOrWhiteSpace(update.Name))
            {
                errors.Add(new ValidationError(update.CategoryId, ValidationErrorTypes.MissingRequiredField, FieldTypes.String, string.Empty));
            }
            // The name cannot be longer than the limit
            // defined by the database
            if (update.Name?.Length > ISSUERULE_NAME_MAX_LENGTH)
            {
                errors.Add(new ValidationError(update.CategoryId, ValidationErrorTypes.MaxLengthExceeded, FieldTypes.String, update.Name));
            }
            // Track down any syntax errors in the
            // serialized issue rule
            if (!string.IsNullOrWhiteSpace(update.RuleSerialized))
            {
                try
                {
                    // Reading Rule deserializes RuleSerialized, so a parse exception is caught and
                    // reported as a format error instead of escaping.
                    if (update.Rule == null)
                    {
                        AddError();
                    }
                }
                catch
                {
                    AddError();
                }
            }
            return errors;
        }
    }
}
