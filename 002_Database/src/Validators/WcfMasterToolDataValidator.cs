/*
 * Checks that master tool data points at the expected master tool, returning a Match error when
 * the ids differ.
 */
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    public static class WcfMasterToolDataValidator
    {
        public static List<ValidationError> Validate(this WcfMasterToolData item, int? masterToolId)
        {
            var errors = new List<ValidationError>();

            // With no expected id, the check is skipped; for example, expected 7 against
            // item.MasterToolId 9 adds an error keyed on 7 with value "9".
            if (masterToolId.HasValue && item.MasterToolId != masterToolId)
                errors.Add(new ValidationError(masterToolId.Value, ValidationErrorTypes.Match, FieldTypes.MasterToolId, item.MasterToolId.ToString(), $"{nameof(WcfMasterToolData)}.{nameof(WcfMasterToolData.MasterToolId)} != {nameof(WcfMasterTool)}.{nameof(WcfMasterTool.Id)}"));

            return errors;
        }
    }
}
