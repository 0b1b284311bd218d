using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Common;

namespace Database.Validators
{
    /// <summary>
    /// Static logic-free class to validate Wcf verification update objects
    /// </summary>
    public static class WcfVerificationUpdateValidator
    {
        /// <summary>
        /// Validate a Wcf verification object
        /// </summary>
        /// <returns>A collection of validation errors - empty if the object is valid</returns>
        public static List<ValidationError> Validate(this WcfVerificationUpdate update, DbConnection dbConnection, bool isServiceDb)
        {
            // Cleaning happens before the null check, so CleanUpStringProperties must handle a
            // null Verification.
            update.CleanUpStringProperties();
            List<ValidationError> Errors = new List<ValidationError>();
            if (update.Verification == null)
            {
                // There is no item id to report, so -1 stands for the whole update.
                Errors.Add(new ValidationError(-1, ValidationErrorTypes.RequiredValueMissing, FieldTypes.Manual, "", "Verification"));
            }
            else
            {
                Errors.AddRange(update.Verification.Validate(dbConnection, isServiceDb));
            }

            return Errors;
        }
    }
}
