/*
 * Checks a WcfGroup before saving. The name must be non-blank, at most 50 characters and unique by
 * name, and the home location must exist, be active and be a valid general home. Errors are
 * collected in a list rather than stopping at the first failure.
 */
using System;
using System.Collections.Generic;
using Common;
using Database.Getters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    public static class WcfGroupValidator
    {
        public const int GROUP_NAME_MAX_LENGTH = 50;
        public static List<ValidationError> Validate(this WcfGroup item, System.Data.Common.DbConnection dbConnection, bool isServiceDb)
        {
            // Take care of any leaing or trailing spaces in
            // all of the string properties
            item.CleanUpStringProperties();
            var errors = new List<ValidationError>();
            // name can't be empty
            if (string.IsNullOrWhiteSpace(item.Name))
            {
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.MissingRequiredField, FieldTypes.String, item.Name));
            }
            else
            {
                // name can't be longer than the lengh in the database
                if (item.Name.Length > GROUP_NAME_MAX_LENGTH)
                {
                    // The detail text pairs the localized "Max" label with the limit, for example
                    // "Max = 50".
                    errors.Add(new ValidationError(item.Id, ValidationErrorTypes.MaxLengthExceeded, FieldTypes.String, item.Name, $"{ToolControlSystem.LocalizedText.GUIStrings.Max} = {GROUP_NAME_MAX_LENGTH}"));
                }
                // name has to be unique
                var group = new WcfGroupGetter(dbConnection, null, null).GetByName(item.Name);
                if (group != null && group.Id != item.Id)
                {
                    errors.Add(new ValidationError(item.Id, FieldTypes.String, group.Id, item.Name));
                }
            }

            var homeLocation = new WcfLocationGetter(dbConnection, null, null)
                        .GetByPrimaryKey(item.HomeLocationId);
            // This is the same home-location rule used for employees: the location must be found,
            // active and of a valid general home type.
            if (homeLocation == null || homeLocation.Deactivated || !homeLocation.LocationType.IsValidGeneralHomeLocation())
            {
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.InvalidValue, FieldTypes.HomeLocation, homeLocation?.DisplayName));
            }
            return errors;
        }
    }
}
