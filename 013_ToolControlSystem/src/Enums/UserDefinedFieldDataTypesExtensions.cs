/*
 * Maps each user-defined field data type to whether it accepts numeric validation and to the
 * report header kind used for it. Both switches cover Integer, Decimal, Date, Text and Boolean,
 * and throw NotImplementedException for any other value, so a new data type needs a case in each.
 */
using System;

namespace ToolControlSystem.Enums
{
    public static class UserDefinedFieldDataTypesExtensions
    {

        /// <summary>
        /// Date is not numeric here, so a date field gets no numeric validation.
        /// </summary>
        public static bool SupportsNumericValidation(this UserDefinedFieldDataTypes targetType)
        {
            switch (targetType)
            {
                case UserDefinedFieldDataTypes.Integer:
                case UserDefinedFieldDataTypes.Decimal:
                {
                    return true;
                }

                case UserDefinedFieldDataTypes.Date:
                case UserDefinedFieldDataTypes.Text:
                case UserDefinedFieldDataTypes.Boolean:
                {
                    return false;
                }

                default:
                {
                    throw new NotImplementedException(targetType.ToString());
                }
            }
        }

        /// <summary>
        /// Each data type has one header kind. For example, Decimal maps to UserDefinedDecimal, and
        /// Text maps to UserDefinedString rather than to a Text-named header.
        /// </summary>
        public static ReportHeadersEnum GetReportHeaderType(this UserDefinedFieldDataTypes targetType)
        {
            switch (targetType)
            {
                case UserDefinedFieldDataTypes.Integer:
                {
                    return ReportHeadersEnum.UserDefinedInt;
                }

                case UserDefinedFieldDataTypes.Decimal:
                {
                    return ReportHeadersEnum.UserDefinedDecimal;
                }

                case UserDefinedFieldDataTypes.Date:
                {
                    return ReportHeadersEnum.UserDefinedDate;
                }

                case UserDefinedFieldDataTypes.Text:
                {
                    return ReportHeadersEnum.UserDefinedString;
                }

                case UserDefinedFieldDataTypes.Boolean:
                {
                    return ReportHeadersEnum.UserDefinedBool;
                }

                // Any unlisted type throws, with its name or number as the message.
                default:
                {
                    throw new NotImplementedException(targetType.ToString());
                }
            }
        }
    }
}
