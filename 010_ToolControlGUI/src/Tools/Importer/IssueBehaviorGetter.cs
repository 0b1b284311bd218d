using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools.Importer
{
    /// <summary>
    /// Gets the issue behavior of a tool from its import row: the behavior's name (as shown, or as
    /// in the enum) or number. Durable when the column is not mapped or the cell is blank.
    /// </summary>
    internal class IssueBehaviorGetter : AbstractToolImporterGetter
    {
        private int mColumnIndex = -1;

        public IssueBehaviorGetter(IDisplayManagerInfo info) : base(info, false)
        {
        }

        public void Restart(NameId[] mappedColumns)
        {
            mColumnIndex = FindMappedColumn((int)ToolImportMappableFields.IssueBehavior, mappedColumns);
        }

        public IssueBehavior GetIssueBehaviorField(DataRow row)
        {
            string value = GetOptionalStringField(row, mColumnIndex);
            if (value == null)
                return IssueBehavior.Durable;

            TypeConverter converter = TypeDescriptor.GetConverter(typeof(IssueBehavior));
            foreach (IssueBehavior behavior in Enum.GetValues(typeof(IssueBehavior)))
            {
                if (string.Equals(converter.ConvertToString(null, CultureInfo.CurrentUICulture, behavior), value, StringComparison.CurrentCultureIgnoreCase))
                    return behavior;
            }
            if (Enum.TryParse(value, true, out IssueBehavior parsed) && Enum.IsDefined(typeof(IssueBehavior), parsed))
                return parsed;

            throw new ToolControlValidationException(ConditionLocations.ToolImporterGUI,
                new List<ValidationError> { new ValidationError(-1, ValidationErrorTypes.InvalidValue, FieldTypes.IssueBehavior, value) });
        }
    }
}
