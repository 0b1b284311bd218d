/*
 * Extension methods that report a negative struct value as a one-element error list, with a
 * nullable overload that passes its value through the plain one. An empty list means the value
 * passed.
 */
using System;
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace Database.Validators
{
    public static class ValidationHelper
    {
        public static List<ValidationError> CheckForNegative<T>(this T value, int itemId, FieldTypes fType, string details)
                where T : struct, IComparable
        {
            List<ValidationError> validationErrors = new List<ValidationError>();

            // Compares against default(T), which is zero for numeric types. For example, -1 gives
            // a NegativeValue error with "-1" as the value text, while 0 passes.
            if (Comparer<T>.Default.Compare(value, default(T)) < 0)
            {
                validationErrors.Add(new ValidationError(itemId, ValidationErrorTypes.NegativeValue,
                    fType, value.ToString(), details));
            }

            return validationErrors;
        }

        public static List<ValidationError> CheckForNegative<T>(this T? value, int itemId, FieldTypes fType, string details)
                where T : struct, IComparable
        {
            List<ValidationError> validationErrors = new List<ValidationError>();

            // A null value counts as valid and yields an empty list.
            if (value.HasValue)
            {
                validationErrors.AddRange(CheckForNegative(value.Value, itemId, fType, details));
            }

            return validationErrors;
        }
    }
}
