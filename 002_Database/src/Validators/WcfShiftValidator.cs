/*
 * Checks a WcfShift's name before saving and returns the errors found. After string cleanup the
 * name must be non-blank and at most 255 characters. A lookup through WcfShiftGetter by that name
 * reports any other shift that already holds it.
 */
using Database.Getters;
using Database.Update;
using System.Collections.Generic;
using System.Data.Common;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    /// <summary>
    /// Static class to handle validation of WcfShift item.
    /// </summary>
    public static class WcfShiftValidator
    {
        public const int SHIFT_NAME_MAX_LENGTH = 255;

        public static List<ValidationError> Validate(this WcfShift item, DbConnection dbConnection, bool isServiceDb)
        {
            item.CleanUpStringProperties();
            List<ValidationError> result = new List<ValidationError>();

            var shiftsDb = new ShiftsDb(dbConnection, isServiceDb);

            if (string.IsNullOrWhiteSpace(item.Name))
            {
                result.Add(new ValidationError(item.Id, ValidationErrorTypes.MissingRequired, FieldTypes.ToolName, item.Name));
            }
            else
            {
                if (item.Name.Length > SHIFT_NAME_MAX_LENGTH)
                {
                    result.Add(new ValidationError(item.Id, ValidationErrorTypes.LengthCheck, FieldTypes.ToolName, item.Name, string.Format("{0} = {1}", GUIStrings.Max, SHIFT_NAME_MAX_LENGTH)));
                }

                // The lookup also runs for an over-long name, so one name can yield both a length
                // error and a duplicate error.
                var existing = new WcfShiftGetter(dbConnection).GetByName(item.Name);
                // A shift found with the item's own Id is the item itself, so only a different Id
                // counts as a duplicate. The error records that other shift's Id.
                if (existing != null && existing.Id != item.Id)
                {
                    result.Add(new ValidationError(item.Id, FieldTypes.ToolName, existing.Id, item.Name));
                }
            }

            return result;
        }
    }
}
