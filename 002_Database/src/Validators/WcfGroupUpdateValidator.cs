/*
 * Validates a group update by trimming its strings and requiring a Group. A missing Group is
 * reported against id -1 with the label "Group"; otherwise all errors come from WcfGroupValidator.
 */
using Common;
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    public static class WcfGroupUpdateValidator
    {
        public static List<ValidationError> Validate(this WcfGroupUpdate groupUpdate, System.Data.Common.DbConnection dbConnection, bool isServiceDb)
        {
            // Take care of any leaing or trailing spaces in
            // all of the string properties
            groupUpdate.CleanUpStringProperties();
            var errors = new List<ValidationError>();

            if (groupUpdate.Group == null)
            {
                errors.Add(new ValidationError(-1, ValidationErrorTypes.MissingRequiredField, FieldTypes.Undefined, string.Empty, "Group"));
            }
            else
            {
                // The group's own Validate trims the group's strings again and performs the name
                // and home-location checks.
                errors.AddRange(groupUpdate.Group.Validate(dbConnection, isServiceDb));
            }
            return errors;
        }
    }
}
