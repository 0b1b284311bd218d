using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using Database.Getters;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Common;

namespace Database.Validators
{
    /// <summary>
    /// Static logic-free class to validate Wcf tool update objects
    /// </summary>
    public static class WcfToolUpdateValidator
    {
        /// <summary>
        /// Validate a tool update object
        /// </summary>
        /// <returns>A collection of validation errors - empty if the object is valid</returns>
        public static List<ValidationError> Validate(this List<WcfToolUpdate> updates, DbConnection dbConnection, bool isServiceDb, IUserDefinedFieldCacheProvider udfCache, int? updateSourceLocationId = null)
        {
            List<ValidationError> Errors = new List<ValidationError>();
            // One getter is shared across the whole batch; location getters are created per tool
            // that needs one.
            WcfToolGetter tGetter = new WcfToolGetter(dbConnection, null, null);
            foreach (WcfToolUpdate update in updates)
            {
                // Strings are cleaned before the tool is validated, so length checks run on the
                // cleaned values.
                update.CleanUpStringProperties();
                if (update.Tool != null)
                {
                    Errors.AddRange(WcfToolValidator.Validate(update.Tool, dbConnection, isServiceDb, udfCache));
                }

                // Ownership is only checked when the caller names the source location; without it
                // any device may update any tool.
                if (updateSourceLocationId != null)
                {
                    WcfTool tool = tGetter.GetByPrimaryKey(update.ToolID);
                    if (tool != null)
                    {
                        // GetByPrimaryKey on the location is dereferenced below without a null
                        // check, so the tool's DeviceLocationID is assumed to exist.
                        WcfLocation currentLocation = new WcfLocationGetter(dbConnection, null, null).GetByPrimaryKey(tool.DeviceLocationID);
                        // A tool at a deactivated location or at a tool crib may be
                        // updated by any source; otherwise only its own location may change it.
                        if (!currentLocation.Deactivated && currentLocation.Id != updateSourceLocationId && currentLocation.LocationType != LocationTypes.ToolCrib)
                        {
                            Errors.Add(new ValidationError(update.ToolID, ValidationErrorTypes.ValueCannotBeChanged, FieldTypes.ToolLocation, currentLocation.Id.ToString(), "The tool is the responsibility of another device. " + currentLocation.DisplayName));
                        }
                    }
                }

                // IssuedTool is only applied when UpdateIssuedTool is set, so a value without the
                // flag is reported instead of silently ignored.
                if ((update.IssuedTool != null) && (!update.UpdateIssuedTool))
                {
                    Errors.Add(new ValidationError(update.ToolID, ValidationErrorTypes.InvalidValue, FieldTypes.Manual, "", "Issued tool has value with no UpdateIssuedTool flag"));
                }
            }
            return Errors;
        }
    }
}
