/*
 * Checks an object's user-defined field values against the fields configured for a table type and
 * returns the problems found as a list of validation errors. The field definitions come from the
 * cache provider when one is given, otherwise from a getter reading over the database connection.
 * When field IDs are supplied, they must match the definitions in count and position, or the check
 * stops with a single mismatch error. Values are then paired with definitions by position and
 * type-checked per data type, with null accepted for every type. Text values are cleaned and
 * written back into the caller's array.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlTypes;
using Common;
using Database.Getters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace Database.Validators
{
    public static class UserDefinedFieldInstanceValidator
    {
        /// <summary>
        /// Returns an empty list for null or empty values. Pairing is positional: value i is
        /// checked against udfs[i]. Example: definitions A (ID 5) and B (ID 9) with indices [5, 9]
        /// pass the order check, while [9, 5] fails at i = 0 and returns one
        /// UserDefinedFieldMismatch error with no type checks. Fewer values than definitions is
        /// accepted, so values [x] against A and B checks only A.
        /// </summary>
        public static List<ValidationError> Validate(object[] userDefinedFieldValues, int[] userDefinedFieldIndeces,
            int objectId, IUserDefinedFieldCacheProvider udfCache, DbConnection dbConnection,
            UserDefinedFieldTargets tableType)
        {
            List<ValidationError> validationErrors = new List<ValidationError>();

            if (userDefinedFieldValues == null || userDefinedFieldValues.Length == 0)
            {
                return validationErrors;
            }

            // get list of targeted user defined fields
            var udfs = udfCache != null
                ? udfCache.GetUserDefinedFieldCache(tableType)
                : new WcfUserDefinedFieldGetter(dbConnection).FilterByTargetTable(tableType);

            // make sure correct order
            if (userDefinedFieldIndeces != null)
            {
                if (userDefinedFieldIndeces.Length == udfs.Count) // orders match
                {
                    for (int i = 0; i < userDefinedFieldIndeces.Length; i++)
                    {
                        var ind = userDefinedFieldIndeces[i];
                        var udf = udfs[i];
                        // A matching ID moves on to the next position, and the first position that
                        // differs ends the whole validation.
                        if (ind == udf.ID) continue;

                        validationErrors.Add(new ValidationError(objectId,
                            ValidationErrorTypes.UserDefinedFieldMismatch,
                            FieldTypes.UserDefinedFieldValue,
                            tableType.GetUserFacingObjectTypeName()));
                        return validationErrors;
                    }
                }
                else // mismatch length: this field must match expected count of of configured UDFs for this table type.
                     // to allow configuring udfs after an item is added, DB schema would have to be extended.
                {
                    // Example: 3 indices against 2 configured fields yields this single error
                    // whatever the values hold.
                    validationErrors.Add(new ValidationError(objectId,
                        ValidationErrorTypes.UserDefinedFieldMismatch,
                        FieldTypes.UserDefinedFieldValue,
                        tableType.GetUserFacingObjectTypeName()));
                    return validationErrors;
                }
            }
            // shortening works
            if (userDefinedFieldValues.Length > udfs.Count)
            {
                // Values past the last definition have no data type to check against. Example: 3
                // values and 2 fields return only this OutOfRange error, and no type check runs.
                validationErrors.Add(new ValidationError(objectId,
                    ValidationErrorTypes.OutOfRange, FieldTypes.UserDefinedFieldValue,
                    "Number of provided fields exceeds defined number"));
                return validationErrors;
            }
            for (int i = 0; i < userDefinedFieldValues.Length; i++)
            {
                var udf = udfs[i];
                var udfValue = userDefinedFieldValues[i];
                // A data type not listed in this switch adds no error for its value.
                switch (udf.DataType)
                {
                    case UserDefinedFieldDataTypes.Decimal:
                        // nullable. otherwise must be decimal
                        if (udfValue != null && !(udfValue is decimal))
                            validationErrors.Add(new ValidationError(objectId, ValidationErrorTypes.InvalidFormat,
                                FieldTypes.UserDefinedFieldValue, "Value is not decimal", udf.NameText.ToString()));
                        break;
                    case UserDefinedFieldDataTypes.Integer:
                        // nullable. otherwise must be int
                        if (udfValue == null) continue;
                        if (udfValue is int intUdf)
                        {
                            if (intUdf < int.MinValue || intUdf > int.MaxValue)
                            {
                                validationErrors.Add(new ValidationError(objectId,
                                    ValidationErrorTypes.InvalidFormat,
                                    FieldTypes.UserDefinedFieldValue, "Integer out of range", udf.NameText.ToString()));
                            }
                        }
                        else
                        {
                            validationErrors.Add(new ValidationError(objectId, ValidationErrorTypes.InvalidFormat,
                                FieldTypes.UserDefinedFieldValue, "Value is not integer", udf.NameText.ToString()));
                        }
                        break;
                    case UserDefinedFieldDataTypes.Date:
                        // nullable. otherwise must be date
                        if (udfValue == null) continue;
                        if (udfValue is DateTime dateTime)
                        {
                            // The bounds are SQL Server's datetime range, which is narrower than
                            // DateTime's. For example, DateTime.MinValue falls below it and gets
                            // "Date out of range".
                            if (dateTime >= SqlDateTime.MinValue && dateTime <= SqlDateTime.MaxValue)
                            {
                                break;
                            }
                            validationErrors.Add(new ValidationError(objectId,
                            ValidationErrorTypes.InvalidFormat,
                                FieldTypes.UserDefinedFieldValue, "Date out of range", udf.NameText.ToString()));
                        }
                        else
                        {
                            validationErrors.Add(new ValidationError(objectId, ValidationErrorTypes.InvalidFormat,
                                FieldTypes.UserDefinedFieldValue, "Value is not date", udf.NameText.ToString()));
                        }
                        break;
                    case UserDefinedFieldDataTypes.Text:
                        // nullable. otherwise must be string
                        if (udfValue == null) continue;
                        if (udfValue is string stringUdf)
                        {
                            // Writing back into the caller's array means the caller keeps the
                            // cleaned string.
                            userDefinedFieldValues[i] = stringUdf.CleanUpString();
                            if (stringUdf.Length > ToolControlSystem.Wcf.WcfUserDefinedField.MAXIMUM_STRING_VALUE_LENGTH)
                            {
                                // The offending string itself is passed as the error's value text.
                                validationErrors.Add(new ValidationError(objectId,
                                    ValidationErrorTypes.OutOfRange,
                                    FieldTypes.UserDefinedFieldValue, stringUdf, udf.NameText.ToString()));
                            }
                        }
                        else
                        {
                            validationErrors.Add(new ValidationError(objectId, ValidationErrorTypes.InvalidFormat,
                                FieldTypes.UserDefinedFieldValue, "Value is not string", udf.NameText.ToString()));
                        }
                        break;
                    case UserDefinedFieldDataTypes.Boolean:
                        // nullable. otherwise must be bool
                        if (udfValue == null || udfValue is bool) continue;
                        // Only a non-null value that is not a bool reaches this point.
                        validationErrors.Add(new ValidationError(objectId, ValidationErrorTypes.InvalidFormat,
                            FieldTypes.UserDefinedFieldValue, "Value is not true/false", udf.NameText.ToString()));
                        break;
                }
            }

            // The list can hold several errors, at most one per value.
            return validationErrors;
        }
    }
}
