using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace Database.DisplayClasses
{
    /// <summary>
    /// Builds the primary and details lines of a tool display from a formatting string such as
    /// "{PartNumber}\n{Description}": each {Reference} is replaced by that field of the tool and
    /// "\n" by a new line. User defined fields of master tools are referenced as {UDF1}, {UDF2}...
    /// in the order of the master tool's user defined fields.
    /// </summary>
    public class ToolDisplayFormatting
    {
        public const string PART_NUMBER = "PartNumber";
        public const string DESCRIPTION = "Description";
        public const string CUSTOMER_ID = "CustomerId";
        public const string LOCATION = "Location";
        public const string TAG = "Tag";
        private const string UDF_PREFIX = "UDF";
        private const string NEW_LINE = @"\n";

        private static readonly Regex FormatItemRegex = new Regex(@"\{([^{}]*)\}");

        /// <summary>
        /// One field that a formatting string may reference.
        /// </summary>
        public class FieldChoice
        {
            public FieldChoice(string reference, string displayName)
            {
                Reference = reference;
                DisplayName = displayName;
            }

            public string Reference { get; }
            public string DisplayName { get; }

            public override string ToString() => DisplayName;
        }

        private readonly IToolDisplayFormatted mTool;
        private readonly string mPrimaryStringFormat;
        private readonly string mDetailsStringFormat;

        /// <summary>
        /// The tool is read when a line is asked for, so it may be filled in after construction.
        /// </summary>
        public ToolDisplayFormatting(IToolDisplayFormatted tool, string primaryStringFormat, string detailsStringFormat)
        {
            mTool = tool;
            mPrimaryStringFormat = primaryStringFormat ?? GetPrimaryFormattingDefault();
            mDetailsStringFormat = detailsStringFormat ?? GetDetailsFormattingDefault();
        }

        public string PrimaryGridData => Format(mPrimaryStringFormat);

        public string DetailsData => Format(mDetailsStringFormat);

        public static string GetPrimaryFormattingDefault() => "{" + PART_NUMBER + "}";

        public static string GetDetailsFormattingDefault() => "{" + DESCRIPTION + "}";

        private static List<FieldChoice> GetStandardFieldChoices() => new List<FieldChoice>
        {
            new FieldChoice(PART_NUMBER, GUIStrings.PartNumber),
            new FieldChoice(DESCRIPTION, GUIStrings.Description),
            new FieldChoice(CUSTOMER_ID, GUIStrings.CustomerId),
            new FieldChoice(LOCATION, GUIStrings.Location),
            new FieldChoice(TAG, GUIStrings.Tag),
        };

        /// <summary>
        /// The standard fields followed by one field per user defined field, in list order.
        /// </summary>
        public static List<FieldChoice> GetFieldChoices(List<WcfUserDefinedField> userDefinedFields)
        {
            var choices = GetStandardFieldChoices();
            if (userDefinedFields != null)
            {
                choices.AddRange(userDefinedFields.Select((udf, idx) => new FieldChoice(UDF_PREFIX + (idx + 1), udf.NameText?.ToString())));
            }
            return choices;
        }

        /// <summary>
        /// The references of the formatting string in order, e.g. "{A} - {B}" gives A and B.
        /// </summary>
        public static IEnumerable<string> GetFormatItems(string formatting)
        {
            if (formatting == null)
                return Enumerable.Empty<string>();
            return FormatItemRegex.Matches(formatting).Cast<Match>().Select(m => m.Groups[1].Value);
        }

        /// <summary>
        /// The display names of the fields the formatting string references, in order; unknown
        /// references are skipped.
        /// </summary>
        public static IEnumerable<string> GetColumnHeaderList(List<WcfUserDefinedField> userDefinedFields, string formatting)
        {
            var choices = GetFieldChoices(userDefinedFields);
            return GetFormatItems(formatting)
                .Select(item => choices.FirstOrDefault(c => c.Reference == item)?.DisplayName)
                .Where(name => name != null)
                .ToList();
        }

        /// <summary>
        /// Refuses a string with unbalanced braces or a reference that is neither a standard field
        /// nor a {UDFn} field.
        /// </summary>
        public static List<ValidationError> Validate(string formatting)
        {
            var errors = new List<ValidationError>();
            if (formatting == null)
                return errors;

            var withoutItems = FormatItemRegex.Replace(formatting, string.Empty);
            if (withoutItems.Contains("{") || withoutItems.Contains("}"))
            {
                errors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.DisplayFormatting, formatting));
                return errors;
            }

            var standard = GetStandardFieldChoices().Select(c => c.Reference).ToList();
            foreach (var item in GetFormatItems(formatting))
            {
                if (!standard.Contains(item) && GetUserDefinedFieldIndex(item) == null)
                {
                    errors.Add(new ValidationError(-1, ValidationErrorTypes.Invalid, FieldTypes.DisplayFormatting, item));
                }
            }
            return errors;
        }

        private static int? GetUserDefinedFieldIndex(string reference)
        {
            if (reference.StartsWith(UDF_PREFIX) && int.TryParse(reference.Substring(UDF_PREFIX.Length), out int number) && number > 0)
                return number - 1;
            return null;
        }

        private string Format(string formatting)
        {
            var text = FormatItemRegex.Replace(formatting, m => GetFieldValue(m.Groups[1].Value) ?? string.Empty);
            return text.Replace(NEW_LINE, Environment.NewLine);
        }

        private string GetFieldValue(string reference)
        {
            switch (reference)
            {
                case PART_NUMBER:
                    return mTool.MasterTool?.PartNumber;
                case DESCRIPTION:
                    return mTool.MasterTool?.Description;
                case CUSTOMER_ID:
                    return mTool.ToolInfo?.CustomerID;
                case LOCATION:
                    return mTool.LocationInfo;
                case TAG:
                    return mTool.MasterTool?.Tag;
            }

            var udfIndex = GetUserDefinedFieldIndex(reference);
            var udfValues = mTool.MasterTool?.UserDefinedFields;
            if (udfIndex != null && udfValues != null && udfIndex.Value < udfValues.Length)
                return udfValues[udfIndex.Value]?.ToString();
            return null;
        }
    }
}
