/*
 * Validates a batch of compartment updates. The entries that are not deleting are run through the
 * compartment list validator. ClearAllPreviousItems is accepted only as a single deleting update
 * with compartment number -2. When a connection is given, each referenced tool must exist and not
 * be deactivated. String cleanup on every update happens last.
 */
using Common;
using Database.Getters;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    public static class WcfCompartmentUpdateValidator
    {
        public static List<ValidationError> Validate(this List<WcfCompartmentUpdate> updates, DbConnection dbConnection)
        {
            return ValidateCommon(updates, dbConnection);
        }

        /// <summary>
        /// Passing null for the connection is what skips the tool lookups in ValidateCommon.
        /// </summary>
        public static List<ValidationError> ValidateWithoutToolCheck(this List<WcfCompartmentUpdate> updates)
        {
            return ValidateCommon(updates, null);
        }

        private static List<ValidationError> ValidateCommon(this List<WcfCompartmentUpdate> updates,
            DbConnection dbConnection)
        {
            // Deleting entries are left out of the compartment checks, though they still take part
            // in the flag and tool checks below.
            List<ValidationError> errors = updates.Where(u => !u.IsDeleting).Cast<WcfCompartment>().ToList().Validate();

            if (updates.Any(u => u.ClearAllPreviousItems))
            {
                // Example: two updates where one sets the flag give this error, reported against
                // the first update's ID and not necessarily the flagged one.
                if (!(updates.Count == 1 && updates[0].IsDeleting && updates[0].CompartmentNumber == -2))
                {
                    errors.Add(new ValidationError(updates[0].ID, ValidationErrorTypes.InvalidFormat, FieldTypes.Id,
                        "Invalid format for ClearAllPreviousItems true", $"count: {updates.Count}, update: {updates[0].LogInfo()}"));
                }
            }

            if (dbConnection != null)
            {
                WcfToolGetter toolGetter = new WcfToolGetter(dbConnection);
                // Each ToolID is looked up separately, and updates without a ToolID are skipped.
                foreach (var update in updates)
                {
                    if (update.ToolID.HasValue)
                    {
                        var tool = toolGetter.GetByPrimaryKey(update.ToolID.Value);
                        if (tool == null)
                        {
                            errors.Add(new ValidationError(update.ID,
                                ValidationErrorTypes.NotFoundInDatabase,
                                FieldTypes.ToolId, update.CompartmentNumber.ToString(),
                                "Tool not found in database"));
                        }
                        else if (tool.Deactivated)
                        {
                            errors.Add(new ValidationError(update.ID, ValidationErrorTypes.StillExists,
                                FieldTypes.ToolId, update.CompartmentNumber.ToString(),
                                "Cannot load deactivated tool in compartment"));
                        }
                    }
                }
            }

            foreach (var update in updates)
            {
                // Cleaning runs after all checks and covers deleting updates too.
                update.CleanUpStringProperties();
            }

            return errors;
        }
    }
}
