/*
 * Checks a location template update before it is saved and returns the errors found as a list. A
 * blank name is reported on its own. A non-blank name is checked for length and then compared with
 * stored templates through LocationTemplateDb. A new template may not take another template's
 * name, and a stored template may not be renamed.
 */
using System.Collections.Generic;
using System.Data.Common;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Database.Update;

namespace Database.Validators
{
    public static class WcfTemplateUpdateValidator
    {
        // Shared constants
        public const int LOCATIONTEMPLATE_NAME_MAX_LENGTH = 255;

        public static List<ValidationError> Validate(this WcfTemplateUpdate item, DbConnection dbConnection, bool isServiceDb)
        {
            // Cleanup runs before the blank and length checks, so those checks see the cleaned
            // name.
            item.CleanUpStringProperties();
            var validationErrors = new List<ValidationError>();

            var templateUpdate = new LocationTemplateDb(dbConnection, isServiceDb);

            if (string.IsNullOrWhiteSpace(item.Name))
            {
                validationErrors.Add(new ValidationError(item.Id, ValidationErrorTypes.Blank, FieldTypes.Name, item.Name));
            }
            else
            {
                if (item.Name.Length > LOCATIONTEMPLATE_NAME_MAX_LENGTH)
                {
                    validationErrors.Add(new ValidationError(item.Id, ValidationErrorTypes.TooLong, FieldTypes.Name, item.Name, $"{GUIStrings.Max} = {LOCATIONTEMPLATE_NAME_MAX_LENGTH}"));
                }

                // A null result means the id is not stored yet, so the update is handled as a
                // create.
                var oldItem = templateUpdate.GetById(item.Id);       

                if (oldItem == null)
                {
                    // New name
                    var otherItem = templateUpdate.GetIdByName(item.Name);
                    // A result of -1 is taken as no template having this name. A match on the
                    // item's own id is the item itself, so neither case counts as a duplicate.
                    if (otherItem != -1 && otherItem != item.Id)
                    {
                        validationErrors.Add(new ValidationError(item.Id, FieldTypes.Name, otherItem, item.Name));
                    }
                }
                else if (oldItem.Name != item.Name)
                {
                    // No renaming
                    validationErrors.Add(new ValidationError(item.Id, ValidationErrorTypes.ValueShouldNotChange, FieldTypes.Name, item.Name));
                }
            }

            return validationErrors;
        }
    }
}
