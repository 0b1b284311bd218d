/*
 * Validates a category update. A null update or null Category gives one error. A delete needs only
 * a positive Id. Any other update requires a non-blank name of at most 255 characters. Strings on
 * the category are cleaned before any check.
 */
using Common;
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    public static class WcfCategoryUpdateValidator
    {
        public const int CATEGORY_NAME_MAX_LENGTH = 255;

        public static List<ValidationError> Validate(this WcfCategoryUpdate update)
        {
            List<ValidationError> errors = new List<ValidationError>();

            // The null-conditional handles a null update and a null Category the same way.
            if (update?.Category == null)
            {
                errors.Add(new ValidationError(-1, ValidationErrorTypes.NonNullableField,
                    FieldTypes.IdTarget, "null", "No category object to update"));
            }
            else
            {
                update.Category.CleanUpStringProperties();

                // Returns early, so a delete with a bad name is still valid if its Id is positive.
                if (update.Delete)
                {
                    if (update.Category.Id <= 0)
                    {
                        errors.Add(new ValidationError(update.Category.Id, ValidationErrorTypes.InvalidFormat,
                            FieldTypes.IdTarget, update.Category.Id.ToString(), "Invalid Id for deletion"));
                    }
                    return errors;
                }

                if (string.IsNullOrWhiteSpace(update.Category.Name))
                {
                    errors.Add(new ValidationError(update.Category.Id, ValidationErrorTypes.NonNullableField,
                        FieldTypes.Name, string.Empty));
                }
                // A null name compares as false here, so it yields only the NonNullableField error
                // above.
                if (update.Category.Name?.Length > CATEGORY_NAME_MAX_LENGTH)
                {
                    errors.Add(new ValidationError(update.Category.Id, ValidationErrorTypes.OutOfRange,
                        FieldTypes.Name, update.Category.Name));
                }
            }

            return errors;
        }
    }
}
