/*
 * Checks that a WcfRoi has non-negative X and Y and positive Width and Height, returning one
 * OutOfRange error if any of these fails.
 */
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlSystem.LocalizedText;

namespace Database.Validators
{
    /// <summary>
    /// Static class to handle validation of WcfRoi item.
    /// </summary>
    public static class WcfRoiValidator
    {
        public static List<ValidationError> Validate(this WcfRoi item)
        {
            List<ValidationError> result = new List<ValidationError>();

            if (item.X < 0 || item.Y < 0 || item.Width <= 0 || item.Height <= 0)
            {
                // Zero is accepted for X and Y but not for Width or Height. The error carries
                // item.LogInfo() as its value rather than naming which member failed.
                result.Add(new ValidationError(item.ID, ValidationErrorTypes.OutOfRange, FieldTypes.Unknown, item.LogInfo()));
            }

            return result;
        }
    }
}
