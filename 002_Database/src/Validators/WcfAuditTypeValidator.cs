/*
 * Validates an audit type, collecting every failing check rather than stopping at the first. The
 * name must be non-blank, at most 255 characters and not used by another stored audit type. Custom
 * text is required and is validated with the same length limit. A tool type other than None needs
 * a confirmation type.
 */
using Common;
using Database.Getters;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlTypes;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    public static class WcfAuditTypeValidator
    {
        public const int AUDIT_TYPE_MAX_NAME_LENGTH = 255;

        public static List<ValidationError> Validate(this WcfAuditType item,
            DbConnection dbConnection, bool isServiceDb)
        {
            List<ValidationError> errors = new List<ValidationError>();

            item.CleanUpStringProperties();

            if (string.IsNullOrWhiteSpace(item.Name))
            {
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.NonNullableField,
                    FieldTypes.Name, item.Name));
            }
            else
            {
                if (item.Name.Length > AUDIT_TYPE_MAX_NAME_LENGTH)
                {
                    errors.Add(new ValidationError(item.Id, ValidationErrorTypes.OutOfRange,
                        FieldTypes.Name, item.Name));
                }

                // The database lookup runs only when the name is non-blank, so a blank name never
                // reaches the uniqueness check.
                WcfAuditTypeGetter getter = new WcfAuditTypeGetter(dbConnection);

                WcfAuditType match = getter.GetByName(item.Name);

                // A match with the item's own Id is the record being updated, so only a different
                // record counts as a duplicate. Example: item 4 named "X" and stored record 7
                // named "X" give an error that carries 7.
                if (match != null && match.Id != item.Id)
                {
                    errors.Add(new ValidationError(item.Id, FieldTypes.Name, match.Id, item.Name));
                }
            }
            if (item.CustomText == null)
            {
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.NonNullableField,
                    FieldTypes.CustomText, string.Empty));
            }
            else
            {
                // The custom text reuses the name length limit, so more than 255 characters fails.
                errors.AddRange(item.CustomText.Validate(FieldTypes.CustomText, item.Id, AUDIT_TYPE_MAX_NAME_LENGTH));
            }

            // The enum's default value is taken to mean no confirmation type was given.
            if (item.ToolType != AuditToolTypes.None && item.ConfirmationType == default(AuditConfirmationTypes))
            {
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.InvalidFormat,
                    FieldTypes.Id, string.Empty, "Must specify confirmation type with non-none tool type"));
            }

            return errors;
        }
    }
}
