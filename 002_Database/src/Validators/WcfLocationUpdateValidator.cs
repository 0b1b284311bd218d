/*
 * Validates a location update. It combines the location's own checks, its configuration and its
 * tool quantity monitors with rules that need the stored state. The stored record, loaded with its
 * relationship info, separates a new location from an existing one; it decides whether favorites
 * are allowed and whether the parent has changed. The isSubUpdateOfDeviceDeactivation flag shows
 * that this update is part of a device being deactivated, and it changes which deactivation rules
 * apply.
 */
using Common;
using Database.DataObjects;
using Database.Getters;
using Database.Update;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    public static class WcfLocationUpdateValidator
    {
        /// <summary>
        /// Validate a location update
        /// </summary>
        public static List<ValidationError> Validate(this WcfLocationUpdate update, DbConnection dbConnection, bool isSubUpdateOfDeviceDeactivation = false)
        {
            update.CleanUpStringProperties();
            // The stored record is looked up only when a Location is supplied. A null result is
            // treated as a new location by the favorites and parent checks below.
            var locWithInfo = update.Location == null ? null : new LocationWithRelationshipInfoGetter(dbConnection)
                        .GetByPrimaryKey(update.Location.Id);
            var errors = new List<ValidationError>();
            if (update.Location == null)
            {
                errors.Add(new ValidationError(-1, ValidationErrorTypes.MissingRequiredField, FieldTypes.Undefined, string.Empty, "Location"));
            }
            else
            {
                // The stored version of the location is passed in so that the location's validator
                // can compare the incoming values with the saved ones.
                errors.AddRange(update.Location.Validate(locWithInfo?.Location, dbConnection));
            }

            if (update.Configuration != null)
            {
                errors.AddRange(update.Configuration.Validate(dbConnection));
            }
            if (update.Location?.Deactivated == true)
            {
                // A device may be deactivated directly, but not as part of another device's
                // deactivation; the sub-device must be moved out first.
                if (update.Location.LocationType.IsDevice())
                {
                    if (isSubUpdateOfDeviceDeactivation)
                    {
                        errors.Add(new ValidationError(
                            -1, ValidationErrorTypes.InvalidDatabaseOperation, FieldTypes.Undefined,
                            $"{update.Location.Name} ({update.Location.Id})",
                            "Cannot deactivate device inside of another device ... move sub-device to org location first"));
                    }
                }
                else if (!isSubUpdateOfDeviceDeactivation)
                {
                    if (update.DeactivateToolsOfDeactivatedDevice)
                    {
                        errors.Add(new ValidationError(
                            -1, ValidationErrorTypes.InvalidValue, FieldTypes.Undefined,
                            string.Empty,
                            "Cannot deactivate tools of device on non-device"));
                    }
                    else if (update.Location.LocationType.IsValidToolHome())
                    {
                        // Any tool homed here blocks the deactivation; the error reports the
                        // count, for example "Tools: 3".
                        var tools = new WcfToolGetter(dbConnection, null, null).FilterByHomeLocationId(update.Location.Id, true);
                        if (tools.Count > 0)
                        {
                            errors.Add(new ValidationError(
                                -1, ValidationErrorTypes.InvalidValue, FieldTypes.Undefined,
                                $"{ToolControlSystem.LocalizedText.GUIStrings.Tools}: {tools.Count}",
                                "Cannot deactivate location that is the home for any tools (including deactivated)"));
                        }
                    }
                }
            }
            if (update.ToolQuantityMonitors != null)
            {
                errors.AddRange(update.ToolQuantityMonitors.Validate());
            }
            if (update.LocationFavoriteIds != null)
            {
                // Favorites can be set only on a location that already exists in the database.
                if (locWithInfo == null)
                {
                    errors.Add(new ValidationError(-1, ValidationErrorTypes.CategoryIsInvalid,
                    FieldTypes.Favorites, $"{ToolControlSystem.LocalizedText.GUIStrings.Favorites}", "Cannot add favorites to a new location"));
                }
                else
                {
                    // The valid ids are the child ids of every link in the location tree, plus the
                    // root location id. Except also removes duplicates: for valid ids {1, 5, 7}
                    // and favorites {5, 9, 9}, it yields {9}, so one error is added.
                    var locationIds = new LocationTreeDb(dbConnection).GetParentChildList().Select(link => link.Id2).ToList();
                    locationIds.AddRange(new List<int> { ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID });
                    errors.AddRange(update.LocationFavoriteIds.Except(locationIds).Select((id) =>
                    new ValidationError(update.Location.Id, ValidationErrorTypes.InvalidReference, FieldTypes.Favorites, id.ToString(), "Favorite Location does not exist")));
                }
            }
            // The parent is checked only when one is given and it differs from the stored parent.
            // For a new location the stored parent is null, so any given parent is checked.
            if (update.ParentId != null && (locWithInfo?.ParentId != update.ParentId))
            {
                var parentLocation = new WcfLocationGetter(dbConnection, null, null).GetByPrimaryKey(update.ParentId.Value);
                if (parentLocation == null)
                {
                    errors.Add(new ValidationError(update.Location.Id, ValidationErrorTypes.InvalidOperation, FieldTypes.Parent, update.ParentId.Value.ToString(), $"Parent Location ID {update.ParentId.Value} was not found."));
                }
                else
                {
                    if (parentLocation.Deactivated)
                    {
                        errors.Add(new ValidationError(update.Location.Id, ValidationErrorTypes.InvalidValue, FieldTypes.Parent, update.ParentId.Value.ToString(), $"Parent Location ID {update.ParentId.Value} is not active."));
                    }
                    // This rule runs even when the parent is deactivated, so both errors can be
                    // reported for the same parent.
                    if (!update.Location.LocationType.IsParentTypeValid(parentLocation.LocationType))
                    {
                        errors.Add(new ValidationError(update.Location.Id, ValidationErrorTypes.InvalidOperation, FieldTypes.Parent, string.Empty, $"Cannot set location of type {update.Location.LocationType} as a child of type {parentLocation.LocationType}."));
                    }
                }
            }
            return errors;
        }

    }

}
