/*
 * Checks a work order white list. A missing list, or one over 10000 entries, returns a single
 * error at once. Otherwise each entry is cleaned in place and checked for being empty or too long,
 * and then duplicate entries are reported, ignoring case.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Database.Update;
using Common;

namespace Database.Validators
{
    /// <summary>
    /// Static logic-free class to validate WhiteListUpdate objects
    /// </summary>
    public static class WcfWhiteListUpdateValidator
    {
        /// <summary>
        /// Validate a WhiteListUpdate object
        /// </summary>
        /// <returns>A collection of validation errors - empty if the object is valid</returns>
        public static List<ValidationError> Validate(this WcfWorkOrderWhiteListUpdate item)
        {
            List<ValidationError> Errors = new List<ValidationError>();

            if (item.WhiteList == null)
            {
                Errors.Add(new ValidationError(-1, ValidationErrorTypes.ItemNotFound, FieldTypes.Manual, "WhiteList"));
                // Returning here keeps the loops below from reading a null array.
                return Errors;
            }
            if (item.WhiteList.Length > 10000)
            {
                Errors.Add(new ValidationError(-1, ValidationErrorTypes.MaxSizeExceeded, FieldTypes.Manual, "Num entries (" + item.WhiteList.Length + ") exceeds max value of " + 10000));
                return Errors;
            }

            // Errors in this loop carry the entry's index; errors about the whole list use -1.
            for (int i = 0; i < item.WhiteList.Length; i++)
            {
                // The cleaned value is written back into the array, so the caller's list is
                // changed and the duplicate check compares cleaned values.
                item.WhiteList[i] = item.WhiteList[i]?.CleanUpString();

                if (string.IsNullOrEmpty(item.WhiteList[i]))
                {
                    Errors.Add(new ValidationError(i, ValidationErrorTypes.RequiredValueMissing, FieldTypes.VerificationName, string.Empty));
                }
                else if (item.WhiteList[i].Length > EventLogDb.WORK_ORDER_MAX_LENGTH)
                {
                    Errors.Add(new ValidationError(i, ValidationErrorTypes.StringTooLong, FieldTypes.VerificationName, item.WhiteList[i]));
                }
            }

            // Because case is ignored, "ab1" and "AB1" form one group of two and give one
            // duplicate error.
            foreach (var workOrder in item.WhiteList.GroupBy(carId => carId, System.StringComparer.InvariantCultureIgnoreCase))
            {
                if (workOrder.Count() > 1)
                {
                    Errors.Add(new ValidationError(-1, ValidationErrorTypes.DuplicateSourceValue, FieldTypes.VerificationName, workOrder.Key));
                }
            }

            return Errors;
        }
    }
}
