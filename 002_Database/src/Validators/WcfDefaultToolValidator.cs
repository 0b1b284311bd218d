/*
 * Checks a default tool entry for a required part number and description, each at most 255
 * characters after its strings are cleaned in place. It returns the errors found, each tagged with
 * the entry's Id and the rejected text.
 */
using System.Collections.Generic;
using System.Data.Common;

using Common;

using Database.Getters;

using ToolControlSystem;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    public static class WcfDefaultToolValidator
    {
        /// <summary>
        /// Inclusive limits: 255 characters pass and 256 fail.
        /// </summary>
        public const int TOOL_PART_NUMBER_MAX_LENGTH = 255;
        public const int TOOL_DESCRIPTION_MAX_LENGTH = 255;
        public static List<ValidationError> Validate(this WcfDefaultTool update, DbConnection dbConnection, bool isServiceDb)
        {
            update.CleanUpStringProperties();
            List<ValidationError> errorList = new List<ValidationError>();

            // A blank part number gives MissingDataElement and a too-long one gives InvalidFormat,
            // never both. The error value is the part number as given, which may be null or blank.
            if (string.IsNullOrWhiteSpace(update.PartNumber))
            {
                errorList.Add(new ValidationError(
                                    update.Id,
                                    ToolControlSystem.Enums.ValidationErrorTypes.MissingDataElement,
                                    ToolControlSystem.Enums.FieldTypes.PartNumber,
                                    update.PartNumber));
            }
            else if (update.PartNumber.Length > TOOL_PART_NUMBER_MAX_LENGTH)
            {
                errorList.Add(new ValidationError(
                                    update.Id,
                                    ToolControlSystem.Enums.ValidationErrorTypes.InvalidFormat,
                                    ToolControlSystem.Enums.FieldTypes.PartNumber,
                                    update.PartNumber));
            }

            // The description follows the same rule on its own, so one entry can yield up to two
            // errors.
            if (string.IsNullOrWhiteSpace(update.Description))
            {
                errorList.Add(new ValidationError(
                                    update.Id,
                                    ToolControlSystem.Enums.ValidationErrorTypes.MissingDataElement,
                                    ToolControlSystem.Enums.FieldTypes.ToolDescription,
                                    update.Description));
            }
            else if (update.Description.Length > TOOL_DESCRIPTION_MAX_LENGTH)
            {
                errorList.Add(new ValidationError(
                                    update.Id,
                                    ToolControlSystem.Enums.ValidationErrorTypes.InvalidFormat,
                                    ToolControlSystem.Enums.FieldTypes.ToolDescription,
                                    update.Description));
            }

            return errorList;
        }
    }
}
