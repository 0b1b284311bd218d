/*
 * Checks a WcfScheduledReport and returns every rule it breaks. After string cleanup it requires
 * that the standard and custom report ids are not both set and that a Description of up to 255
 * characters is present. It also requires exactly one destination, an employee or a group, and
 * checks that the day and time fields fall in range.
 */
using System;
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlSystem.LocalizedText;
using System.Data.Common;
using Common;

namespace Database.Validators
{
    /// <summary>
    /// Static class to handle validation of WcfScheduledReport item.
    /// </summary>
    public static class WcfScheduledReportValidator
    {
        public const int SCHEDULEDREPORT_DESCRIPTION_MAX_LENGTH = 255;

        public static List<ValidationError> Validate(this WcfScheduledReport item, DbConnection dbConnection, bool isServiceDb)
        {
            item.CleanUpStringProperties();
            List<ValidationError> result = new List<ValidationError>();

            // Only 1 ReportTypeId

            if (item.ReportStandardId != null &&
                item.ReportCustomId != null)
            {
                // Setting both ids is reported; setting neither is not checked here.
                result.Add(new ValidationError(item.Id, ValidationErrorTypes.OutOfRange, FieldTypes.Unknown, item.ReportStandardId.ToString(), nameof(item.ReportStandardId)));
            }

            // Length Check

            if (string.IsNullOrEmpty(item.Description))
            {
                // Null and empty both take this branch, so the length check below runs only on a
                // non-empty Description.
                result.Add(new ValidationError(item.Id, ValidationErrorTypes.MissingRequired, FieldTypes.Description, item.Description));
            }
            else if (item.Description.Length > SCHEDULEDREPORT_DESCRIPTION_MAX_LENGTH)
            {
                result.Add(new ValidationError(item.Id, ValidationErrorTypes.LengthCheck, FieldTypes.Description, item.Description, $"{GUIStrings.Max} = {SCHEDULEDREPORT_DESCRIPTION_MAX_LENGTH}"));
            }

            // Either the employee or a group must be set.

            if (item.DestEmployeeId == null &&
                item.DestGroupId == null)
            {
                result.Add(new ValidationError(item.Id, ValidationErrorTypes.MissingRequired, FieldTypes.ScheduledReportDestination, string.Empty));
            }
            if (item.DestEmployeeId != null &&
                item.DestGroupId != null)
            {
                // Together with the check above, this requires exactly one destination. The
                // employee id is passed as the offending value.
                result.Add(new ValidationError(item.Id, ValidationErrorTypes.OutOfRange, FieldTypes.ScheduledReportDestination, item.DestEmployeeId.ToString()));
            }

            // Enforce Day/Time field ranges.

            if (item.DayOfWeek != null &&
                (item.DayOfWeek <= 0 || item.DayOfWeek >= 256))
            {
                // When set, DayOfWeek accepts 1 through 255; 0, negative values and 256 or more
                // are rejected, and null skips the check.
                result.Add(new ValidationError(item.Id, ValidationErrorTypes.OutOfRange, FieldTypes.ScheduledReportDayOfWeek, item.DayOfWeek.ToString()));
            }
            if (item.DayOfMonth != null &&
                ((item.DayOfMonth < 1 && item.DayOfMonth != -1) || item.DayOfMonth > 31))
            {
                // When set, DayOfMonth accepts 1 through 31 and also -1. For example, 0, -2 and 32
                // fail, and null skips the check.
                result.Add(new ValidationError(item.Id, ValidationErrorTypes.OutOfRange, FieldTypes.ScheduledReportDayOfMonth, item.DayOfMonth.ToString()));
            }
            if (item.TimeOfDayMinutes < 0 || item.TimeOfDayMinutes >= 1440)
            {
                // This check runs unconditionally. The accepted range of 0 to 1439 matches the 24
                // × 60 = 1440 minutes in a day, so 13:30 would be 810.
                result.Add(new ValidationError(item.Id, ValidationErrorTypes.OutOfRange, FieldTypes.ScheduledReportTimeOfDayMinutes, item.TimeOfDayMinutes.ToString()));
            }

            return result;
        }
    }

}
