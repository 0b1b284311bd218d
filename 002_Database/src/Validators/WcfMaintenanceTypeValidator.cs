/*
 * Checks a maintenance type before it is saved. Once a record exists, its custom text must not
 * change. Deleting an id that does not exist is reported. Custom text must be present and must
 * pass WcfCustomTextValidator with the default maximum length.
 */
using System.Collections.Generic;
using System.Data.Common;
using Common;
using Database.Getters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    public static class WcfMaintenanceTypeValidator
    {
        public static List<ValidationError> Validate(this WcfMaintenanceType item, DbConnection dbConnection, bool isServiceDb)
        {
            item.CleanUpStringProperties();

            List<ValidationError> errors = new List<ValidationError>();

            // Looks up the stored record by Id, which tells the code whether this is an update or
            // something new.
            var existingItem = new WcfMaintenanceTypeGetter(dbConnection).GetByPrimaryKey(item.Id);
            if (existingItem != null)
            {
                // A null CustomText is not compared here; the absence check below reports it.
                if (item.CustomText != null && !item.CustomText.TextEqual(existingItem.CustomText))
                    errors.Add(new ValidationError(item.Id, ValidationErrorTypes.StateInvariant, FieldTypes.Name, item.Id.ToString(), null));
            }
            else if (item.Delete)
            {
                // This branch runs only when no stored record exists, so a delete request has
                // nothing to remove.
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.DeletingNonexistent, FieldTypes.Unknown, item.Id.ToString(), null));
            }

            if (item.CustomText == null)
            {
                errors.Add(new ValidationError(item.Id, ValidationErrorTypes.Absence, FieldTypes.Name, string.Empty, null));
            }
            else
            {
                // Text rules are delegated to WcfCustomTextValidator, and any errors it returns
                // are reported against the Name field.
                errors.AddRange(WcfCustomTextValidator.Validate(item.CustomText, FieldTypes.Name, item.Id, WcfCustomText.MAXIMUM_TEXT_LENGTH_DEFAULT));
            }

            return errors;
        }
    }
}
