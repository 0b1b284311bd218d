/*
 * Checks a customization update before it is stored and returns every error found rather than
 * stopping early. A missing customization is reported on its own. Otherwise the name and
 * serialized data are required, and target fields are checked for combinations this path refuses.
 * Only when isServiceDb is set does it read the stored customization through
 * WcfCustomizationGetter, to forbid a change of its type; dbConnection is used only in that
 * branch.
 */
using System.Collections.Generic;
using System.Data.Common;

using ToolControlSystem;
using ToolControlSystem.Wcf;

using Common;

using Database.Getters;

using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace Database.Validators
{
    public static class WcfCustomizationUpdateValidator
    {
        /// <summary>
        /// Inclusive maximum name length: a name of 255 characters passes and one of 256 fails.
        /// </summary>
        public const int CUSTOMIZATION_NAME_MAX_LENGTH = 255;

        public static List<ValidationError> Validate(this WcfCustomizationUpdate update, DbConnection dbConnection, bool isServiceDb)
        {
            // Cleans the update's strings in place before any check, so the blank and length tests
            // see the cleaned values.
            update.CleanUpStringProperties();
            List<ValidationError> errorList = new List<ValidationError>();

            // With no customization there is no ID to report, so the error uses -1 and none of the
            // checks in the else branch run.
            if (update.Customization == null)
            {
                //don't return early, so that the caller gets a full ValidationErrorList
                errorList.Add(new ValidationError(
                                    -1,
                                    ToolControlSystem.Enums.ValidationErrorTypes.MissingDataElement,
                                    ToolControlSystem.Enums.FieldTypes.Undefined,
                                    string.Empty,
                                    nameof(WcfCustomization)));
            }
            else
            {
                // A blank name gives MissingDataElement and a too-long name gives InvalidFormat;
                // the else if keeps it to at most one name error.
                if (string.IsNullOrWhiteSpace(update.Customization.Name))
                {
                    errorList.Add(new ValidationError(
                                        update.Customization.ID,
                                        ValidationErrorTypes.MissingDataElement,
                                        FieldTypes.CustomizationName,
                                        string.Empty));
                }
                else if (update.Customization.Name.Length > CUSTOMIZATION_NAME_MAX_LENGTH)
                {
                    errorList.Add(new ValidationError(
                                            update.Customization.ID,
                                            ValidationErrorTypes.InvalidFormat,
                                            FieldTypes.CustomizationName,
                                            update.Customization.Name));
                }

                if (string.IsNullOrWhiteSpace(update.Customization.SerializedData))
                {
                    errorList.Add(new ValidationError(
                                        update.Customization.ID,
                                        ValidationErrorTypes.MissingDataElement,
                                        ToolControlSystem.Enums.FieldTypes.Undefined,
                                        string.Empty,
                                        nameof(WcfCustomization.SerializedData)));
                }


                // An update may name an employee or a location as its default target, but not
                // both; either one alone, or neither, passes.
                if (update.EmployeeId != null)
                {
                    if (update.LocationId != null)
                    {
                        errorList.Add(new ValidationError(
                                            update.Customization.ID,
                                            ValidationErrorTypes.LogicalError,
                                            FieldTypes.Undefined,
                                            GUIStrings.Invalid,
                                            $"multiple default targets"));
                    }
                }

                // Any non-null EmployeeIds is rejected, an empty list included, and the message
                // marks it as a device-only field.
                if (update.EmployeeIds != null)
                {
                        errorList.Add(new ValidationError(
                                            update.Customization.ID,
                                            ValidationErrorTypes.LogicalError,
                                            FieldTypes.Undefined,
                                            GUIStrings.Invalid,
                                            $"device only field (employeeIds)"));
                }

                // LocationIds follows the same rule: being present at all is an error.
                if (update.LocationIds != null)
                {
                    errorList.Add(new ValidationError(
                                        update.Customization.ID,
                                        ValidationErrorTypes.LogicalError,
                                        FieldTypes.Undefined,
                                        GUIStrings.Invalid,
                                        $"device only field (locationIds)"));
                }

                // The database lookup runs only for the service database, so when isServiceDb is
                // false dbConnection is never touched.
                if (isServiceDb)
                {
                    var swg = new WcfCustomizationGetter(dbConnection);
                    var existingCustomizationWithSameID = swg.GetByPrimaryKey(update.Customization.ID);

                    // When no stored row has this ID the type is not checked. For an existing row
                    // the type must match, and a mismatch is reported with the localized
                    // ChangeProhibited text as the value.
                    if (existingCustomizationWithSameID != null)
                    {
                        if (existingCustomizationWithSameID.CustomizationType != update.Customization.CustomizationType)
                        {
                            errorList.Add(new ValidationError(
                                                update.Customization.ID,
                                                ValidationErrorTypes.LogicalError,
                                                FieldTypes.Undefined,
                                                GUIStrings.ChangeProhibited,
                                                $"{nameof(WcfCustomization.CustomizationType)}"));
                        }
                    }
                }
            }

            return errorList;
        }
    }
}
