/*
 * Checks a unit before it is saved: its custom text must be present and pass the custom text
 * rules, and once a unit is stored, that text cannot change. Every failure is collected into the
 * returned list rather than stopping at the first.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Database.Getters;
using Common;

namespace Database.Validators
{
    /// <summary>
    /// Static logic-free class to validate Wcf unit objects
    /// </summary>
    public static class WcfUnitValidator
    {
        /// <summary>
        /// Validate a unit object
        /// </summary>
        /// <returns>A collection of validation errors - empty if the object is valid</returns>
        public static List<ValidationError> Validate(this WcfUnit item, DbConnection dbConnection, bool isServiceDb)
        {
            // Cleaned first, so the null test and the comparison with the stored unit both see the
            // cleaned text.
            item.CleanUpStringProperties();
            List<ValidationError> Errors = new List<ValidationError>();
            if (item.CustomText == null)
            {
                Errors.Add(new ValidationError(item.Id, ValidationErrorTypes.RequiredValueMissing, FieldTypes.Manual, "", "CustomText"));
            }
            else
            {
                Errors.AddRange(WcfCustomTextValidator.Validate(item.CustomText, FieldTypes.VerificationName, item.Id, WcfCustomText.MAXIMUM_TEXT_LENGTH_DEFAULT));
            }

            var unitGetter = new WcfUnitGetter(dbConnection, null, null);
            // A null result means the unit is new, so the rule against changing the text applies
            // only to units already stored.
            WcfUnit oldItem = unitGetter.GetByPrimaryKey(item.Id);
            if (oldItem != null)
            {
                if (item.CustomText != null && !item.CustomText.TextEqual(oldItem.CustomText))
                {
                    Errors.Add(new ValidationError(item.Id, ValidationErrorTypes.ValueCannotBeChanged, FieldTypes.VerificationName, "", null));
                }
            }
            return Errors;
        }
    }
}
