/*
 * Checks a WcfReport update against field rules and existing reports, collecting every problem
 * rather than stopping at the first. Name and Description are trimmed, then each must be non-empty
 * and at most 255 characters. ReportType must be a defined ReportTypes value, and Data is required
 * unless the update is a delete. A WcfReportGetter lookup by name and owner finds conflicting
 * reports. Outside the service database, the name is also compared with the text form of each
 * standard report type.
 */
using Common;
using Database.Getters;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Globalization;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    public static class WcfReportUpdateValidator
    {
        public const int REPORT_NAME_MAX_LENGTH = 255;
        public const int REPORT_DESCRIPTION_MAX_LENGTH = 255;

        public static List<ValidationError> Validate(this WcfReport update, DbConnection dbConnection, bool isServiceDb)
        {
            update.CleanUpStringProperties();
            List<ValidationError> results = new List<ValidationError>();

            // A null report yields a single error with id -1 and the type name as its message.
            if (update == null)
            {
                // Break if report is missing.
                results.Add(new ValidationError(-1, ValidationErrorTypes.MissingRequired, FieldTypes.Unknown, string.Empty, nameof(WcfReport)));
                return results;
            }

            // Set trimmed values for the name lookup below.

            update.Name = update.Name?.Trim();
            // Name and Description may be null here; the required checks below report that.
            update.Description = update.Description?.Trim();

            // Check for required fields.

            if (string.IsNullOrEmpty(update.Name))
            {
                results.Add(new ValidationError(update.Id, ValidationErrorTypes.MissingRequired, FieldTypes.ToolName, update.Name));
            }
            // Because the name was trimmed above, surrounding spaces do not count toward the 255
            // limit. A null name fails the required check but not this one.
            if (update?.Name?.Length > REPORT_NAME_MAX_LENGTH)
            {
                results.Add(new ValidationError(update.Id, ValidationErrorTypes.LengthCheck, FieldTypes.ToolName, update.Name, string.Format("{0} = {1}", GUIStrings.Max, REPORT_NAME_MAX_LENGTH)));
            }

            if (string.IsNullOrEmpty(update.Description))
            {
                results.Add(new ValidationError(update.Id, ValidationErrorTypes.MissingRequired, FieldTypes.Description, update.Description));
            }
            if (update?.Description?.Length > REPORT_DESCRIPTION_MAX_LENGTH)
            {
                results.Add(new ValidationError(update.Id, ValidationErrorTypes.LengthCheck, FieldTypes.Description, update.Description, string.Format("{0} = {1}", GUIStrings.Max, REPORT_DESCRIPTION_MAX_LENGTH)));
            }

            // Check ReportTypes.

            if (!Enum.IsDefined(typeof(ReportTypes), update.ReportType))
            {
                // IsDefined tests the exact numeric value, so an integer cast to ReportTypes that
                // matches no named member is caught here.
                results.Add(new ValidationError(update.Id, ValidationErrorTypes.OutOfRange, FieldTypes.Unknown, update.ReportType.ToString(), nameof(update.ReportType)));
            }

            // Check Data on add.

            if (string.IsNullOrEmpty(update.Data) && !update.Delete)
            {
                // A delete may come without Data; any other update with null or empty Data is
                // reported.
                results.Add(new ValidationError(update.Id, ValidationErrorTypes.MissingRequired, FieldTypes.Unknown, string.Empty, nameof(update.Data)));
            }

            // Check for name conflicts.

            WcfReport existing = new WcfReportGetter(dbConnection).GetByNameForOwnerId(update.Name, update.Owner);

            // With no Owner, a report found under the same name conflicts unless it has the
            // update's own Id.
            if (update.Owner == null &&
                existing != null &&
                existing.Id != update.Id)
            {
                results.Add(new ValidationError(update.Id, FieldTypes.ToolName, existing.Id, update.Name));
            }

            // With an Owner, a conflict is reported only when the update's Id is -1 and the found
            // report has the same Owner.
            if (update.Owner != null &&
                existing != null &&
                update.Id == -1 &&
                existing.Owner == update.Owner)
            {
                results.Add(new ValidationError(update.Id, FieldTypes.ToolName, existing.Id, update.Name));
            }

            // Check for dupicate with a standard report name.

            if (isServiceDb == false) // Ignore on service
            {
                // The enum's TypeConverter turns each report type into text in the current UI
                // culture, so the comparison follows the culture in use at call time.
                TypeConverter converter = TypeDescriptor.GetConverter(typeof(ReportTypes));

                foreach (ReportTypes type in Enum.GetValues(typeof(ReportTypes)))
                {
                    // The comparison ignores case. Each type whose text equals the name adds its
                    // own error, with -1 passed as the conflicting id.
                    if (converter.ConvertToString(null, CultureInfo.CurrentUICulture, type).Equals(update.Name, StringComparison.OrdinalIgnoreCase))
                    {
                        results.Add(new ValidationError(update.Id, FieldTypes.ToolName, -1, update.Name));
                    }
                }
            }

            return results;
        }
    }

}
