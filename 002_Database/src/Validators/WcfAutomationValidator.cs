/*
 * Validates an automation create, update or delete. A delete request needs only a positive Id and
 * skips all other checks. Otherwise the name must be non-blank and at most 255 characters. A
 * serialized conditional is optional, but if present it must deserialize to a non-null object. A
 * serialized action is required and must deserialize the same way. Errors accumulate across the
 * checks.
 */
using Common;
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    public static class WcfAutomationValidator
    {
        public const int AUTOMATION_NAME_MAX_LENGTH = 255;

        public static List<ValidationError> Validate(this WcfAutomation update)
        {
            update.CleanUpStringProperties();

            List<ValidationError> errors = new List<ValidationError>();

            // Returns early, so an invalid name or payload on a delete request is never reported.
            if (update.Delete)
            {
                if (update.Id <= 0)
                {
                    errors.Add(new ValidationError(update.Id, ValidationErrorTypes.InvalidFormat,
                        FieldTypes.IdTarget, update.Id.ToString(), "Invalid ID for deletion"));
                }
                return errors;
            }

            if (string.IsNullOrWhiteSpace(update.Name))
            {
                errors.Add(new ValidationError(update.Id, ValidationErrorTypes.NonNullableField,
                    FieldTypes.Name, string.Empty));
            }
            // With a null Name the comparison is against null and is false, so a missing name
            // gives only the NonNullableField error. A 300-character name gives OutOfRange, and
            // 300 spaces gives both errors.
            if (update.Name?.Length > AUTOMATION_NAME_MAX_LENGTH)
            {
                errors.Add(new ValidationError(update.Id, ValidationErrorTypes.OutOfRange,
                    FieldTypes.Name, update.Name));
            }

            if (!string.IsNullOrWhiteSpace(update.ConditionalSerialized))
            {
                try
                {
                    // Reading the property is what triggers parsing of ConditionalSerialized. A
                    // thrown exception and a null result are both reported as the same
                    // invalid-format error.
                    var _ = update.AutomationConditional;
                    if (_ == null)
                    {
                        errors.Add(new ValidationError(update.Id, ValidationErrorTypes.InvalidFormat,
                            FieldTypes.Id, string.Empty, "ConditionalSerialized: Invalid format"));
                    }
                }
                catch
                {
                    errors.Add(new ValidationError(update.Id, ValidationErrorTypes.InvalidFormat,
                            FieldTypes.Id, string.Empty, "ConditionalSerialized: Invalid format"));
                }
            }
            if (string.IsNullOrWhiteSpace(update.ActionSerialized))
            {
                errors.Add(new ValidationError(update.Id, ValidationErrorTypes.NonNullableField,
                    FieldTypes.Id, string.Empty, "ActionSerialized"));
            }
            else
            {
                try
                {
                    // As with the conditional, reading AutomationAction performs the parse, and
                    // both failure modes map to one error.
                    var _ = update.AutomationAction;
                    if (_ == null)
                    {
                        errors.Add(new ValidationError(update.Id, ValidationErrorTypes.InvalidFormat,
                            FieldTypes.Id, string.Empty, "AutomationAction: Invalid format"));
                    }
                }
                catch
                {
                    errors.Add(new ValidationError(update.Id, ValidationErrorTypes.InvalidFormat,
                            FieldTypes.Id, string.Empty, "AutomationAction: Invalid format"));
                }
            }

            return errors;
        }
    }
}
