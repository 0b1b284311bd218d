/*
 * Checks a master tool before it is saved and collects all errors into one list. Deactivation is
 * refused while tool instances still reference the master tool. The Kit issue behavior is refused
 * for a new record, and the issue behavior of an existing record must not change. A stored kit
 * keeps its part number. Part number and description must be present and within the length limits
 * in WcfDefaultToolValidator, and the tolerance, tag and user-defined fields are passed to their
 * own validators. The bool helpers stop at their first failed rule, so each of them adds at most
 * one error.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using Database.Getters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    public static class WcfMasterToolValidator
    {
        public static List<ValidationError> Validate(this WcfMasterTool item, WcfMasterTool previous, DbConnection dbConnection, int[] userDefinedFieldIndeces, IUserDefinedFieldCacheProvider udfCache)
        {
            item.CleanUpStringProperties();

            List<ValidationError> errors = new List<ValidationError>();

            if (item.Deactivated)
            {
                errors.AddRange(ValidateDeactivatingTool(item, dbConnection));
            }

            // A null previous means a new master tool, and a new master tool cannot have the Kit
            // behavior here; only a stored one can.
            if (item.IssueBehavior == IssueBehavior.Kit && previous == null)
            {
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.StateInvariant, FieldTypes.Behavior, item.IssueBehavior.ToString(), $"{nameof(WcfMasterTool.IssueBehavior)} != {IssueBehavior.Kit}"));
            }

            if (previous != null)
            {
                // Any change to the issue behavior of a stored master tool is an error, and the
                // message shows the previous value.
                if (previous.IssueBehavior != item.IssueBehavior)
                {
                    errors.Add(new ValidationError(item.Id, ValidationErrorTypes.StateInvariant, FieldTypes.Behavior, item.IssueBehavior.ToString(), $"{GUIStrings.Previous}: {previous.IssueBehavior}"));
                }
            }

            if (!ValidatePartNumber(item.Id, item.PartNumber, previous, out ValidationError partNumberError))
            {
                errors.Add(partNumberError);
            }

            if (!ValidateDescription(item.Id, item.Description, out ValidationError descriptionError))
            {
                errors.Add(descriptionError);
            }

            if (!WcfPocketValidator.ValidateTolerance(item.DefaultTolerance, item.Id, out ValidationError toleranceError))
            {
                errors.Add(toleranceError);
            }

            if (!ValidateTag(item.Tag, item.Id, dbConnection, out ValidationError tagError))
            {
                errors.Add(tagError);
            }

            if (item.UserDefinedFields != null)
            {
                // The user-defined field values are checked against the given field indexes, with
                // MasterTool as the target.
                errors.AddRange(UserDefinedFieldInstanceValidator.Validate(item.UserDefinedFields, userDefinedFieldIndeces, item.Id, udfCache, dbConnection, UserDefinedFieldTargets.MasterTool));
            }

            return errors;
        }

        public static List<ValidationError> ValidateDeactivatingTool(WcfMasterTool item, DbConnection dbConnection)
        {
            var errors = new List<ValidationError>();

            // Any tool returned for this master tool id blocks deactivation with one InUse error,
            // however many tools there are.
            var usages = new WcfToolGetter(dbConnection).FilterByMasterToolId(item.Id, false);
            if (usages.Any())
            {
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.InUse, FieldTypes.Reference, GUIStrings.Instances, $"{GUIStrings.ToolInstances}: {GUIStrings.MustBeEmpty}"));
            }

            return errors;
        }

        public static bool ValidatePartNumber(int id, string partNumber, WcfMasterTool previous, out ValidationError error)
        {
            // When the stored version is a kit, its part number is locked; this check runs before
            // the absence and length checks, so it alone is reported.
            if (previous != null && previous.IssueBehavior == IssueBehavior.Kit)
            {
                if (previous.PartNumber != partNumber)
                {
                    error = new ValidationError(id, ValidationErrorTypes.StateInvariant, FieldTypes.PartNumber, partNumber, $"{nameof(WcfMasterTool.IssueBehavior)}: {IssueBehavior.Kit}");
                    return false;
                }
            }

            // A whitespace-only part number counts as absent.
            if (string.IsNullOrWhiteSpace(partNumber))
            {
                error = new ValidationError(id, ValidationErrorTypes.Absence, FieldTypes.PartNumber, partNumber, null);
                return false;
            }

            // Uses the part number limit from WcfDefaultToolValidator, and the message shows the
            // rejected value next to the limit.
            if (partNumber.Length > WcfDefaultToolValidator.TOOL_PART_NUMBER_MAX_LENGTH)
            {
                error = new ValidationError(id, ValidationErrorTypes.Maximum, FieldTypes.PartNumber, partNumber, $"{partNumber} (ACTUAL LENGTH) > {WcfDefaultToolValidator.TOOL_PART_NUMBER_MAX_LENGTH} (MAX LENGTH)");
                return false;
            }

            error = null;
            return true;
        }

        public static bool ValidateDescription(int id, string description, out ValidationError error)
        {
            // A whitespace-only description counts as absent, and the length check below uses
            // WcfDefaultToolValidator's limit.
            if (string.IsNullOrWhiteSpace(description))
            {
                error = new ValidationError(id, ValidationErrorTypes.Absence, FieldTypes.Description, description, null);
                return false;
            }

            if (description.Length > WcfDefaultToolValidator.TOOL_DESCRIPTION_MAX_LENGTH)
            {
                error = new ValidationError(id, ValidationErrorTypes.Maximum, FieldTypes.Description, description, $"{description} (ACTUAL LENGTH) > {WcfDefaultToolValidator.TOOL_DESCRIPTION_MAX_LENGTH} (MAX LENGTH)");
                return false;
            }

            error = null;
            return true;
        }

        public static bool ValidateTag(string newTag, int masterToolId, DbConnection dbConnection, out ValidationError error)
        {
            // An existing tag is a conflict only when it belongs to a different master tool, so
            // the tool can keep its own tag.
            return TagValidator.ValidateTag(newTag, masterToolId, dbConnection, existingTag => existingTag.MasterToolID != masterToolId, out error);
        }
    }
}
