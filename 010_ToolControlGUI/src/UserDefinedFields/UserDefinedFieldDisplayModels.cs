/*
 * Display models for entering user-defined field values on one object. Each model holds an index
 * into a value array that all fields of the object share, and RefreshValues replaces that array.
 * The plain generic model casts and stores its array element directly. The numeric model keeps the
 * typed text separately, parses it into the array, and reports text that won't parse as a
 * validation error. The factory picks the model and its nullable value type from the field's data
 * type.
 */
using System;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.UserDefinedFields
{
    public abstract class AbstractUserDefinedFieldDisplay : AbstractDataErrorInfoProvider
    {
        /// <summary>
        /// This field's position in the shared array; the container passes the field's position in
        /// its definition list.
        /// </summary>
        protected readonly int mArrayIndex;
        protected object[] mValueArray;

        public string FieldTitle { get; }
        public UserDefinedFieldDataTypes DataType { get; }

        public int MAX_STRING_LENGTH { get { return 255; } }

        public AbstractUserDefinedFieldDisplay(WcfUserDefinedField udf, int arrayIndex)
        {
            FieldTitle = udf.NameText.ToString();
            DataType = udf.DataType;
            mArrayIndex = arrayIndex;
        }

        public virtual void RefreshValues(object[] valueArray)
        {
            mValueArray = valueArray;
            // An empty property name signals that every property has changed, so all bindings
            // re-read from the new array.
            OnPropertyChanged(String.Empty);
        }
    }

    public class UserDefinedFieldDisplay<T> : AbstractUserDefinedFieldDisplay
    {
        public UserDefinedFieldDisplay(WcfUserDefinedField udf, int index) : base(udf, index)
        {
        }

        public T FieldValue
        {
            get
            {
                // Before any array is supplied this yields null. Otherwise the element is cast to
                // T, so the array must hold a T or null at this index.
                return (T)mValueArray?[mArrayIndex];
            }
            set
            {
                // Writes into the shared array itself, so the caller that supplied it sees the
                // edit. An array must have been supplied first.
                mValueArray[mArrayIndex] = value;
                OnPropertyChanged(nameof(FieldValue));
            }
        }
    }

    public class UserDefinedFieldDisplayNumeric<T> : UserDefinedFieldDisplay<T>
    {
        public UserDefinedFieldDisplayNumeric(WcfUserDefinedField udf, int index) : base(udf, index)
        {
        }

        public override void RefreshValues(object[] valueArray)
        {
            // The text is taken from the new array before the base raises its change, so the
            // bindings read matching text. For example, a stored 42 shows as "42", and a null
            // shows as null.
            mFieldValueString = valueArray == null ? null : valueArray[mArrayIndex]?.ToString();
            base.RefreshValues(valueArray);
        }

        private string mFieldValueString;
        public string FieldValueString
        {
            get
            {
                return mFieldValueString;
            }
            set
            {
                // The text is kept as typed even when it doesn't parse, so the user still sees
                // their input while ValidateProperty flags it.
                mFieldValueString = value;
                switch (DataType)
                {
                    case UserDefinedFieldDataTypes.Integer:
                        int intValue;
                        // Empty text clears the value; other text that fails to parse keeps the
                        // last valid value in the array.
                        if (Int32.TryParse(value, out intValue))
                        {
                            mValueArray[mArrayIndex] = intValue;
                        }
                        else if (String.IsNullOrEmpty(value))
                        {
                            mValueArray[mArrayIndex] = null;
                        }
                        break;
                    case UserDefinedFieldDataTypes.Decimal:
                        decimal decimalValue;
                        if (Decimal.TryParse(value, out decimalValue))
                        {
                            mValueArray[mArrayIndex] = decimalValue;
                        }
                        else if (String.IsNullOrEmpty(value))
                        {
                            mValueArray[mArrayIndex] = null;
                        }
                        break;
                    default:
                        // The factory builds this model only for integer and decimal fields; any
                        // other type throws here.
                        throw new NotImplementedException(DataType.ToString());
                }
                OnPropertyChanged(nameof(FieldValueString));
            }
        }

        protected override ValidationError ValidateProperty(string propertyName)
        {
            // Only the numeric text is checked, with the same parsers the setter uses. An error
            // therefore appears exactly when the setter left the array unchanged.
            if (propertyName == nameof(FieldValueString))
            {
                // Empty input counts as valid here and clears the value in the array.
                if (String.IsNullOrEmpty(mFieldValueString))
                {
                    return null;
                }

                switch (DataType)
                {
                    case UserDefinedFieldDataTypes.Integer:
                        int intValue;
                        if (!Int32.TryParse(mFieldValueString, out intValue))
                        {
                            // For example, a typed "12a" gives a number parse error that carries
                            // this field's title.
                            return new ValidationError(-1, ValidationErrorTypes.NumberParseError, FieldTypes.UdfNumeric, FieldTitle);
                        }
                        break;
                    case UserDefinedFieldDataTypes.Decimal:
                        decimal decimalValue;
                        if (!Decimal.TryParse(mFieldValueString, out decimalValue))
                        {
                            return new ValidationError(-1, ValidationErrorTypes.DecimalParseError, FieldTypes.UdfNumeric, FieldTitle);
                        }
                        break;
                }
            }

            return null;
        }
    }

    public static class UserDefinedFieldDisplayFactory
    {
        /// <summary>
        /// Integer and decimal fields get the numeric model with nullable values, text gets a
        /// string model, and dates and booleans get nullable models, so empty cells hold null. Any
        /// other type throws.
        /// </summary>
        public static AbstractUserDefinedFieldDisplay BuildUdfDisplay(WcfUserDefinedField udf, int index)
        {
            switch (udf.DataType)
            {
                case UserDefinedFieldDataTypes.Integer:
                    return new UserDefinedFieldDisplayNumeric<int?>(udf, index);
                case UserDefinedFieldDataTypes.Text:
                    return new UserDefinedFieldDisplay<string>(udf, index);
                case UserDefinedFieldDataTypes.Date:
                    return new UserDefinedFieldDisplay<DateTime?>(udf, index);
                case UserDefinedFieldDataTypes.Decimal:
                    return new UserDefinedFieldDisplayNumeric<decimal?>(udf, index);
                case UserDefinedFieldDataTypes.Boolean:
                    return new UserDefinedFieldDisplay<bool?>(udf, index);
                default:
                    throw new NotImplementedException(udf.DataType.ToString());
            }
        }
    }
}
