/*
 * Checks a notification setting. It needs exactly one destination, either an employee or a group,
 * and at least one thing to notify about, either a status flag or a non-empty list of email or
 * text events. Errors use id -1.
 */
using System.Collections.Generic;
using System.Data.Common;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    public static class WcfNotificationUpdateValidator
    {
        public static List<ValidationError> Validate(this WcfNotificationUpdate item, DbConnection dbConnection, bool isServiceDb)
        {
            item.CleanUpStringProperties();

            List<ValidationError> errors = new List<ValidationError>();

            // Having no destination is reported as Absence, and having both destinations is
            // reported as Match, so exactly one must be set.
            if (!item.DestEmployeeId.HasValue && !item.DestGroupId.HasValue)
            {
                errors.Add(new ValidationError(-1, ValidationErrorTypes.Absence, FieldTypes.ForeignKey, string.Empty, null));
            }

            if (item.DestEmployeeId.HasValue && item.DestGroupId.HasValue)
            {
                errors.Add(new ValidationError(-1, ValidationErrorTypes.Match, FieldTypes.ForeignKey, string.Empty, null));
            }

            // Null event arrays count as empty, so leaving out all four flags and both arrays adds
            // one Absence error.
            if (!item.EmailAllStatuses && !item.EmailAlerts && !item.TextAllStatuses && !item.TextAlerts &&
                (item.EmailEvents?.Length ?? 0) == 0 && (item.TextEvents?.Length ?? 0) == 0)
            {
                errors.Add(new ValidationError(-1, ValidationErrorTypes.Absence, FieldTypes.Unknown, string.Empty, GUIStrings.Status));
            }

            return errors;
        }
    }
}
