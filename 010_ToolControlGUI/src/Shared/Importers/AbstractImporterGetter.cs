using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared.Importers
{
    /// <summary>
    /// Reads the fields of spreadsheet rows for the importers: finds the column mapped to a field
    /// and reads its cells, refusing a row whose required field is blank or malformed.
    /// </summary>
    public abstract class AbstractImporterGetter
    {
        protected readonly IDisplayManagerInfo mInfo;

        protected AbstractImporterGetter(IDisplayManagerInfo info)
        {
            mInfo = info;
        }

        #region Columns
        /// <summary>
        /// Index of the column mapped to the field; -1 when no column is.
        /// </summary>
        protected int FindMappedColumn(int fieldId, NameId[] mappedColumns)
        {
            return Array.FindIndex(mappedColumns, column => column != null && column.Id == fieldId);
        }
        #endregion

        #region Optional fields
        /// <summary>
        /// The trimmed cell text; defaultValue when the column is not mapped (negative) or the cell is blank.
        /// </summary>
        protected string GetOptionalStringField(DataRow row, int columnIndex, string defaultValue = null)
        {
            if (columnIndex < 0)
                return defaultValue;
            string value = row.GetString(columnIndex);
            return String.IsNullOrWhiteSpace(value) ? defaultValue : value;
        }

        protected string GetOptionalStringField(DataRow row, NameId[] mappedColumns, int fieldId, string defaultValue = null)
        {
            return GetOptionalStringField(row, FindMappedColumn(fieldId, mappedColumns), defaultValue);
        }

        /// <summary>
        /// Null when the column is not mapped or the cell is blank; a cell that is no date is refused.
        /// </summary>
        protected DateTime? GetOptionalDateTimeField(DataRow row, int columnIndex, FieldTypes field, ConditionLocations location)
        {
            if (columnIndex < 0 || Convert.IsDBNull(row[columnIndex]))
                return null;
            object cell = row[columnIndex];
            if (cell is DateTime date)
                return date;
            string text = cell.ToString().Trim();
            if (text.Length == 0)
                return null;
            if (DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out date))
                return date;
            if (Double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double oaDate))
                return DateTime.FromOADate(oaDate);
            throw CreateFieldException(ValidationErrorTypes.InvalidFormat, field, text, null, location);
        }
        #endregion

        #region Required fields
        /// <summary>
        /// The trimmed cell text. A blank cell or an unmapped column goes to alternateHandler when
        /// given, else the row is refused with errorMessage.
        /// </summary>
        protected string GetRequiredStringField(DataRow row, int columnIndex, FieldTypes field, ConditionLocations location,
            Func<DataRow, string> alternateHandler = null, string errorMessage = null)
        {
            string value = GetOptionalStringField(row, columnIndex);
            if (value == null)
            {
                if (alternateHandler != null)
                    return alternateHandler(row);
                throw CreateFieldException(ValidationErrorTypes.FieldCannotBeBlank, field, null, errorMessage, location);
            }
            return value;
        }

        protected int GetRequiredIntField(DataRow row, int columnIndex, FieldTypes field, ConditionLocations location, string errorMessage = null)
        {
            string value = GetRequiredStringField(row, columnIndex, field, location, null, errorMessage);
            // Spreadsheet numbers come as doubles ("12" or "12.0"); only whole numbers are accepted.
            if (Int32.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result))
                return result;
            if (Double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number)
                && number == Math.Floor(number) && number >= Int32.MinValue && number <= Int32.MaxValue)
                return (int)number;
            throw CreateFieldException(ValidationErrorTypes.MustBeIntegerValue, field, value, errorMessage, location);
        }

        /// <summary>
        /// The enum member named (or numbered) in the cell; defaultValue when the column is not
        /// mapped or the cell is blank.
        /// </summary>
        protected T GetRequiredEnumField<T>(DataRow row, int columnIndex, FieldTypes field, ConditionLocations location, T defaultValue) where T : struct
        {
            string value = GetOptionalStringField(row, columnIndex);
            if (value == null)
                return defaultValue;
            if (Enum.TryParse(value, true, out T result) && Enum.IsDefined(typeof(T), result))
                return result;
            throw CreateFieldException(ValidationErrorTypes.InvalidValue, field, value, null, location);
        }

        protected Uri GetRequiredUriField(DataRow row, int columnIndex, FieldTypes field, ConditionLocations location)
        {
            string value = GetRequiredStringField(row, columnIndex, field, location);
            if (Uri.TryCreate(value, UriKind.Absolute, out Uri uri))
                return uri;
            throw CreateFieldException(ValidationErrorTypes.InvalidFormat, field, value, null, location);
        }

        private static ToolControlValidationException CreateFieldException(ValidationErrorTypes type, FieldTypes field, string value, string details, ConditionLocations location)
        {
            return new ToolControlValidationException(location,
                new List<ValidationError> { new ValidationError(-1, type, field, value, details) });
        }
        #endregion

        #region Prompts
        /// <summary>
        /// Asks the user to pick one of the options and waits for the answer; the chosen option's
        /// action (if any) then runs on the calling thread, so it may throw to stop the import.
        /// Must not be called on the UI thread.
        /// </summary>
        protected void CreatePromptAndWaitForResult(string prompt, List<(string text, Action action)> options, ConditionLocations location)
        {
            Common.Log.Write($"{location}: {prompt}");
            Action chosen = null;
            using (var answered = new ManualResetEvent(false))
            {
                var choices = new List<ScreenObjectSelectorDisplay>();
                for (int i = 0; i < options.Count; ++i)
                {
                    var option = options[i];
                    choices.Add(new ScreenObjectSelectorDisplay(new NameId(i, option.text), x =>
                    {
                        chosen = option.action;
                        answered.Set();
                    }, mInfo));
                }
                new DialogMultiButtonVM(mInfo, prompt, choices, false).Launch();
                answered.WaitOne();
            }
            chosen?.Invoke();
        }
        #endregion
    }
}
