/*
 * Checks a location before it is saved and returns every problem it finds as a list, not stopping
 * at the first one. The checks cover deactivation against protected status and against a
 * deactivated location found by GetByChildLocationId, a location type that must not change, name
 * and notes length, customer id length and uniqueness, and the tag. Some checks query the database
 * through WcfLocationGetter and TagValidator. Validate also changes the item: it cleans up its
 * strings, and a whitespace-only customer id is stored back as null.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using Database.Getters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    public static class WcfLocationValidator
    {
        /// <summary>
        /// Length limits in characters, checked by Validate and quoted in its error messages.
        /// </summary>
        public const int LOCATION_NAME_MAX_LENGTH = 255;
        public const int LOCATION_CUSTOMERID_MAX_LENGTH = 255;
        public const int LOCATION_NOTES_MAX_LENGTH = 255;

        public static List<ValidationError> Validate(this WcfLocation item, WcfLocation oldItem, DbConnection dbConnection)
        {
            // Runs before any check, so every check below sees the cleaned-up string values.
            item.CleanUpStringProperties();

            List<ValidationError> errors = new List<ValidationError>();

            if (item.Deactivated)
            {
                if (item.IsProtectedLocation())
                {
                    errors.Add(new ValidationError(item.Id, ValidationErrorTypes.StateInvariant, FieldTypes.Unknown, string.Empty, "Cannot deactivate protected location."));
                }
            }
            else
            {
                // A null lookup result becomes false through the null-conditional and ??
                // operators, so the check passes when no location is found.
                if (new WcfLocationGetter(dbConnection).GetByChildLocationId(item.Id)?.Deactivated ?? false)
                {
                    errors.Add(new ValidationError(item.Id, ValidationErrorTypes.StateInvariant, FieldTypes.Unknown, string.Empty, "Cannot change child of deactivated location."));
                }
            }

            // With no previous version, as for a new location, the location type check is skipped.
            if (oldItem != null)
            {
                if (item.LocationType != oldItem.LocationType)
                {
                    errors.Add(new ValidationError(item.Id, ValidationErrorTypes.StateInvariant, FieldTypes.LocationType, string.Empty, $"Cannot change the location type of a location: from {oldItem.LocationType} to {item.LocationType}"));
                }
            }

            if (string.IsNullOrWhiteSpace(item.Name))
            {
                // A whitespace-only name counts as absent, so it gets an Absence error and is
                // never length-checked.
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.Absence, FieldTypes.Name, item.Name, null));
            }
            else if (item.Name.Length > LOCATION_NAME_MAX_LENGTH)
            {
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.Maximum, FieldTypes.Name, item.Name, $"{GUIStrings.Max} = {LOCATION_NAME_MAX_LENGTH}"));
            }

            if (item.CustomerId != null)
            {
                if (string.IsNullOrWhiteSpace(item.CustomerId))
                {
                    // Writes back to the item, so a whitespace-only customer id is stored as null
                    // and skips the length and uniqueness checks.
                    item.CustomerId = null;
                }
                else
                {
                    // The length check and the uniqueness check below can both add an error for
                    // the same customer id.
                    if (item.CustomerId.Length > LOCATION_CUSTOMERID_MAX_LENGTH)
                    {
                        errors.Add(new ValidationError(item.Id, ValidationErrorTypes.Maximum, FieldTypes.CustomerId, item.CustomerId, $"{GUIStrings.Max} = {LOCATION_CUSTOMERID_MAX_LENGTH}"));
                    }

                    WcfLocation match = new WcfLocationGetter(dbConnection).GetByCustomerId(item.CustomerId);
                    // A match with the same Id is this location itself, so saving it again with
                    // its own customer id is not a conflict.
                    if (match != null && match.Id != item.Id)
                    {
                        errors.Add(new ValidationError(item.Id, FieldTypes.CustomerId, match.Id, item.CustomerId, null));
                    }
                }
            }

            if (!ValidateTag(item.Tag, item.Id, dbConnection, out ValidationError tagError))
            {
                errors.Add(tagError);
            }

            // If Notes is null, the comparison is null > 255, which is false, so no error is
            // added.
            if (item.Notes?.Length > LOCATION_NOTES_MAX_LENGTH)
            {
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.Maximum, FieldTypes.Unknown, item.Notes, $"{GUIStrings.Notes}: {GUIStrings.Max} = {LOCATION_NOTES_MAX_LENGTH}"));
            }

            return errors;
        }

        public static bool ValidateTag(string tag, int locationId, DbConnection dbConnection, out ValidationError error)
        {
            // The lambda marks an existing tag as a conflict only when it belongs to a different
            // location, so a location can keep its own tag.
            return TagValidator.ValidateTag(tag, locationId, dbConnection, existingTag => existingTag.LocationId != locationId, out error);
        }
    }
}
