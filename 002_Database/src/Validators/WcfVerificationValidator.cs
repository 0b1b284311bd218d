using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Database.Getters;
using Common;

namespace Database.Validators
{
    /// <summary>
    /// Static logic-free class to validate Wcf verification objects
    /// </summary>
    public static class WcfVerificationValidator
    {
        /// <summary>
        /// Maximum length of the verification name field.  Note that this must match
        /// the value in VerificationsDb.cs.
        /// </summary>
        public const int VERIFICATION_NAME_MAX_LENGTH = 255;

        /// <summary>
        /// Maximum length of the verification description field.  Note that this must match
        /// the value in VerificationsDb.cs.
        /// </summary>
        public const int VERIFICATION_DESCRIPTION_MAX_LENGTH = 255;

        /// <summary>
        /// Validate a verification object
        /// </summary>
        /// <returns>A collection of validation errors - empty if the object is valid</returns>
        public static List<ValidationError> Validate(this WcfVerification item, DbConnection dbConnection, bool isServiceDb)
        {
            List<ValidationError> Errors = new List<ValidationError>();

            item.CleanUpStringProperties();
            // Whitespace-only names count as missing; the name checks below only run for a real
            // name.
            if (string.IsNullOrWhiteSpace(item.Name))
            {
                Errors.Add(new ValidationError(item.Id, ValidationErrorTypes.RequiredValueMissing, FieldTypes.VerificationName, item.Name));
            }
            else
            {
                if (item.Name.Length > VERIFICATION_NAME_MAX_LENGTH)
                {
                    Errors.Add(new ValidationError(item.Id, ValidationErrorTypes.StringTooLong, FieldTypes.VerificationName, item.Name, ToolControlSystem.LocalizedText.GUIStrings.Max + " = " + VERIFICATION_NAME_MAX_LENGTH));
                }

                var verGetter = new WcfVerificationGetter(dbConnection, null, null);
                // The name lookup runs even when the name is too long, so one name can give both
                // errors.
                WcfVerification otherVerification = verGetter.GetByName(item.Name);
                if (otherVerification != null)
                {
                    // Finding itself by name is not a duplicate, which lets an update keep its
                    // name.
                    if (otherVerification.Id != item.Id)
                        Errors.Add(new ValidationError(item.Id, FieldTypes.VerificationName, otherVerification.Id, item.Name));
                }
            }

            if (string.IsNullOrWhiteSpace(item.Description))
            {
                Errors.Add(new ValidationError(item.Id, ValidationErrorTypes.RequiredValueMissing, FieldTypes.VerificationDescription, item.Description));
            }
            else if (item.Description.Length > VERIFICATION_DESCRIPTION_MAX_LENGTH)
            {
                Errors.Add(new ValidationError(item.Id, ValidationErrorTypes.StringTooLong, FieldTypes.VerificationDescription, item.Description, ToolControlSystem.LocalizedText.GUIStrings.Max + " = " + VERIFICATION_DESCRIPTION_MAX_LENGTH));
            }

            if (item.CustomText == null)
            {
                Errors.Add(new ValidationError(item.Id, ValidationErrorTypes.RequiredValueMissing, FieldTypes.Manual, "", "CustomText"));
            }
            else
            {
                // The custom text uses the name length limit, not the description limit.
                Errors.AddRange(WcfCustomTextValidator.Validate(item.CustomText, FieldTypes.VerificationCustomText, item.Id, VERIFICATION_NAME_MAX_LENGTH));
            }

            return Errors;
        }
    }
}
