/*
 * Checks a badge scanner format only when it is active. The config file timestamp is trimmed to
 * whole seconds on the item itself and must then fall within the SQL datetime range. Inactive
 * formats always pass.
 */
using System.Collections.Generic;
using System.Data.SqlTypes;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    public static class WcfBadgeScannerFormatValidator
    {
        public static List<ValidationError> Validate(this WcfBadgeScannerFormat item)
        {
            List<ValidationError> errors = new List<ValidationError>();

            if (item.Active)
            {
                // The trimmed value stays on the item whether or not validation passes.
                item.ConfigFileTimeStamp = item.ConfigFileTimeStamp.TrimToSeconds();
                if (item.ConfigFileTimeStamp < SqlDateTime.MinValue.Value || item.ConfigFileTimeStamp > SqlDateTime.MaxValue.Value)
                {
                    // -1 serves as the object ID, and the timestamp text is passed as the value.
                    errors.Add(new ValidationError(-1, ValidationErrorTypes.InvalidFormat, FieldTypes.Id,
                        item.ConfigFileTimeStamp.ToString("MM/dd/yyyy hh:mm"), "WcfBadgeScannerFormat.ConfigFileTimeStamp"));
                }
            }

            return errors;
        }
    }
}
