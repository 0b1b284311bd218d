using System;
using System.Collections.Generic;
using System.Data.Common;
using Common;
using Database.Getters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    /// <summary>
    /// Static logic-free class to validate Wcf user defined field objects
    /// </summary>
    public static class WcfUserDefinedFieldValidator
    {
        /// <summary>
        /// Validate a UDF object
        /// </summary>
        /// <param name="item">The UDF object</param>
        /// <param name="dbConnection">Connection to the database</param>
        /// <param name="enforceUniqueNames">If false, skip the uniqueness checks on the field names</param>
        /// <param name="otherItems">Optional: The UDFs of the same target to check the name against (read from the database if null)</param>
        /// <returns>A collection of validation errors - empty if the object is valid</returns>
        public static List<ValidationError> Validate(this WcfUserDefinedField item, DbConnection dbConnection, bool enforceUniqueNames, List<WcfUserDefinedField> otherItems = null)
        {
            item.CleanUpStringProperties();
            List<ValidationError> Errors = new List<ValidationError>();

            var udfGetter = new WcfUserDefinedFieldGetter(dbConnection, null, null);
            // An existing record fixes its target table and data type; those checks only apply on
            // update.
            WcfUserDefinedField oldItem = udfGetter.GetByPrimaryKey(item.ID);
            if (oldItem != null)
            {
                if (oldItem.TargetTable != item.TargetTable)
                {
                    Errors.Add(new ValidationError(item.ID, ValidationErrorTypes.ValueCannotBeChanged, FieldTypes.UserDefinedFieldTarget, oldItem.TargetTable.ToString()));
                }

                if (oldItem.DataType != item.DataType)
                {
                    Errors.Add(new ValidationError(item.ID, ValidationErrorTypes.ValueCannotBeChanged, FieldTypes.UserDefinedFieldDataType, oldItem.DataType.ToString()));
                }
            }
            else
            {
                // Deleting a field that does not exist is an error.
                if (item.Delete)
                {
                    Errors.Add(new ValidationError(item.ID, ValidationErrorTypes.ItemNotFound, FieldTypes.Manual, "ID"));
                }

                // Enum.IsDefined guards against out-of-range integers cast to the enum, which a
                // cast alone would accept.
                if(!Enum.IsDefined(typeof(UserDefinedFieldTargets), item.TargetTable))
                {
                    Errors.Add(new ValidationError(item.ID, ValidationErrorTypes.InvalidValue, FieldTypes.UserDefinedFieldTarget, item.TargetTable.ToString()));
                }

                if(!Enum.IsDefined(typeof(UserDefinedFieldDataTypes), item.DataType))
                {
                    Errors.Add(new ValidationError(item.ID, ValidationErrorTypes.InvalidValue, FieldTypes.UserDefinedFieldDataType, item.DataType.ToString()));
                }
            }

            if (item.NameText == null)
            {
                Errors.Add(new ValidationError(item.ID, ValidationErrorTypes.RequiredValueMissing, FieldTypes.VerificationName, string.Empty));
            }
            else
            {
                // Field names are limited to 50 characters per text entry.
                Errors.AddRange(WcfCustomTextValidator.Validate(item.NameText, FieldTypes.VerificationName, item.ID, WcfUserDefinedField.MAXIMUM_COLUMN_TITLE_LENGTH));
                // Uniqueness and the count limit are skipped for deletes and when the caller turns
                // them off.
                if (!item.Delete && enforceUniqueNames)
                {
                    // Callers validating a batch can pass the sibling list to avoid one query per
                    // field.
                    if (otherItems == null)
                        otherItems = udfGetter.FilterByTargetTable(item.TargetTable);
                    foreach (WcfUserDefinedField existingUdf in otherItems)  //This is checking local source values
                    {
                        // Only the first clash is reported, with the language it clashed in.
                        if (item.ID != existingUdf.ID && item.NameText.IsNotUnique(existingUdf.NameText, out Languages language))
                        {
                            string conflictingValue = existingUdf.NameText.Localized ? $"{existingUdf.NameText}: {language}" : null;
                            Errors.Add(new ValidationError(item.ID, FieldTypes.VerificationName, existingUdf.ID, item.NameText.ToString(language.ToCultureString()), conflictingValue));
                            break;
                        }
                    }
                    // The count includes every other stored field plus this one, so an update of a
                    // field already stored is not counted twice.
                    if (otherItems.FindAll(u => u.ID != item.ID).Count + 1 > WcfUserDefinedField.MAXIMUM_USER_DEFINED_FIELDS_PER_TABLE)
                    {
                        Errors.Add(new ValidationError(item.ID, ValidationErrorTypes.MaxSizeExceeded, FieldTypes.ToolUserDefinedField, item.TargetTable.GetUserFacingObjectTypeName(), WcfUserDefinedField.MAXIMUM_USER_DEFINED_FIELDS_PER_TABLE.ToString()));
                    }
                }
            }

            return Errors;
        }       
    }
}
