/*
 * Checks a WcfPocket and returns the list of errors found, empty when it passes. Tolerance must be
 * null or lie between -10 and 10 inclusive, and FoamFilePartNumber may hold at most 255
 * characters. The tolerance rule is a separate public method that returns a bool and an out error,
 * so a single value can be checked without a whole pocket. Validate calls it and adds the error
 * when it fails.
 */
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlSystem.LocalizedText;
using Database.Getters;
using System.Data.Common;

namespace Database.Validators
{
    /// <summary>
    /// Static class to handle validation of WcfPocket item.
    /// </summary>
    public static class WcfPocketValidator
    {
        public const int MIN_POCKET_TOLERANCE = -10;
        public const int MAX_POCKET_TOLERANCE = 10;
        /// <summary>
        /// DEFAULT_POCKET_TOLERANCE of 0 lies inside the MIN/MAX range, so it passes
        /// ValidateTolerance.
        /// </summary>
        public const int DEFAULT_POCKET_TOLERANCE = 0;
        public const int POCKET_PARTNUMBER_MAX_LENGTH = 255;

        public static List<ValidationError> Validate(this WcfPocket item, DbConnection dbConnection, bool isServiceDb)
        {
            List<ValidationError> result = new List<ValidationError>();

            if (!ValidateTolerance(item.Tolerance, item.ID, out ValidationError validationError))
            {
                result.Add(validationError);
            }

            // A null FoamFilePartNumber makes this comparison false, so it is not an error.
            if (item.FoamFilePartNumber?.Length > POCKET_PARTNUMBER_MAX_LENGTH)
            {
                result.Add(new ValidationError(item.ID, ValidationErrorTypes.LengthCheck, FieldTypes.PersonalToolPartNumber, item.FoamFilePartNumber, $"{GUIStrings.Max} = {POCKET_PARTNUMBER_MAX_LENGTH}"));
            }

            return result;
        }

        /// <summary>
        /// Validates the given <see cref="WcfPocket.Tolerance"/> field.
        /// </summary>
        /// <param name="error">Returns the error with information about why the value is not valid.</param>
        public static bool ValidateTolerance(int? tolerance, int itemId, out ValidationError error)
        {
            error = null;

            // A null tolerance counts as valid and leaves error null.
            if (tolerance != null)
            {
                // Both bounds are inclusive: -10 and 10 pass, while -11 and 11 fail. The error
                // message shows the range as "-10 : 10".
                if (tolerance < MIN_POCKET_TOLERANCE || tolerance > MAX_POCKET_TOLERANCE) // can be -10 -> 10
                {
                    error = new ValidationError
                        (
                        itemId,
                        ValidationErrorTypes.OutOfRange,
                        FieldTypes.Tolerance,
                        tolerance.Value.ToString(),
                        $"{MIN_POCKET_TOLERANCE} : {MAX_POCKET_TOLERANCE}"
                        );
                    return false;
                }
            }

            return true;
        }
    }
}
