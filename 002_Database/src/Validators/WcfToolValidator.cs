using System.Collections.Generic;
using System.Data.Common;
using Common;
using Database.Getters;
using Database.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    /// <summary>
    /// Static logic-free class to validate Wcf tool objects
    /// </summary>
    public static class WcfToolValidator
    {
        /// <summary>
        /// Maximum length of the tool serial number field.  Note that this must match
        /// the value in ToolsDb.cs.
        /// </summary>
        public const int TOOL_SERIALNUMBER_MAX_LENGTH = 255;

        /// <summary>
        /// Maximum length of the tool customer ID field.  Note that this must match
        /// the value in ToolsDb.cs.
        /// </summary>
        public const int TOOL_CUSTOMERID_MAX_LENGTH = 255;

        /// <summary>
        /// Maximum length of tool UDFs
        /// </summary>
        public const int TOOL_USERDEFINEDFIELD_MAX_LENGTH = 255;

        /// <summary>
        /// Validate a tool object
        /// </summary>
        /// <param name="item">The tool object</param>
        /// <param name="dbConnection">Connection to the database</param>
        /// <param name="isServiceDb">True if this is a service database</param>
        /// <param name="udfCache">UDF cache provider to validate the UDFs in the tool</param>
        /// <returns>A collection of validation errors - empty if the object is valid</returns>
        public static List<ValidationError> Validate(this WcfTool item, DbConnection dbConnection, bool isServiceDb, IUserDefinedFieldCacheProvider udfCache)
        {
            var errors = new List<ValidationError>();
            // Cleaning first means tag, customer ID and serial checks all see the same normalized
            // strings.
            item.CleanUpStringProperties();

            ValidationError error;
            // Every check runs even after a failure, so one call reports all problems at once.
            if (!ValidateTag(item.Tag, item.ID, item.DeviceLocationID, dbConnection, isServiceDb, out error))
                errors.Add(error);

            if (!ValidateColorTag(item.ColorTag, item.ID, item.DeviceLocationID, dbConnection, isServiceDb, out error))
                errors.Add(error);

            var masterTool = new WcfMasterToolGetter(dbConnection, udfCache, null, null).GetByPrimaryKey(item.MasterToolID);
            // A missing master tool falls back to Tracked, which makes the quantity check pass for
            // any value.
            IssueBehavior issueBehavior = masterTool?.IssueBehavior ?? IssueBehavior.Durable;
            if (!ValidateQuantity(issueBehavior, item.Quantity, item.ID, out error))
                errors.Add(error);

            if (!ValidateCustomerId(item, dbConnection, isServiceDb, out error))
                errors.Add(error);

            if (!ValidateSerialNumber(item.ID, item.SerialNumber, out error))
                errors.Add(error);

            // Only User01 and User02 are length-checked here.
            if (item.User01 != null && item.User01.Length > TOOL_USERDEFINEDFIELD_MAX_LENGTH)
                errors.Add(new ValidationError(item.ID, ValidationErrorTypes.StringTooLong, FieldTypes.ToolUserDefinedField, item.User01));
            if (item.User02 != null && item.User02.Length > TOOL_USERDEFINEDFIELD_MAX_LENGTH)
                errors.Add(new ValidationError(item.ID, ValidationErrorTypes.StringTooLong, FieldTypes.ToolUserDefinedField, item.User02));

            return errors;
        }

        /// <summary>
        /// Validate the <paramref name="newTag"/> to see if it conflicts with any other tag in the database
        /// </summary>
        /// <param name="newTag">Tag value to validate</param>
        /// <param name="toolId">Tool that is requesting this tag value</param>
        /// <param name="dbConnection">Database connection to use for checking</param>
        /// <param name="isServiceDb">True if this is a service database</param>
        /// <param name="error">Validation error (if not valid)</param>
        /// <returns>True if the tag is valid</returns>
        public static bool ValidateTag(string newTag, int toolId, int deviceLocationId, DbConnection dbConnection, bool isServiceDb, out ValidationError error)
        {
            return TagValidator.ValidateTag(newTag, toolId, dbConnection,
                existingTag =>
                {
                    // Returning true means the existing tag conflicts; a tag already held by this
                    // same tool is never a conflict.
                    if (existingTag.ToolId != toolId)
                    {
                        // On a service database, a duplicate owned by a tool at the same device
                        // location is tolerated; a tag record with no tool there still counts as a
                        // conflict.
                        if (isServiceDb)
                        {
                            var tool = existingTag.ToolId.HasValue
                                ? new WcfToolGetter(dbConnection, null, null).GetByPrimaryKey(existingTag.ToolId.Value)
                                : null;
                            if (tool?.DeviceLocationID == deviceLocationId)
                                return false;
                        }
                        return true;
                    }
                    return false;
                },
                out error);
        }

        public static bool ValidateColorTagValueOnly(int colorTag, int toolId, out ValidationError error)
        {
            error = null;

            // Uppercase hex without padding, so 0x1ABCDEF gives "1ABCDEF".
            var hex = colorTag.ToString("X");

            // Only values between 0x1000000 and 0xFFFFFFF give seven digits; 0x123456 gives
            // "123456" and is rejected.
            if (hex.Length != 7)
            {
                error = new ValidationError(toolId, ValidationErrorTypes.InvalidValue, FieldTypes.ColorIdTag, hex);
                return false;
            }

            // A leading '4' or a trailing '3' is rejected, so "4ABCDEF" and "1ABCDE3" both fail.
            if (hex[0] == '4' || hex[hex.Length - 1] == '3')
            {
                error = new ValidationError(toolId, ValidationErrorTypes.InvalidValue, FieldTypes.ColorIdTag, hex);
                return false;
            }

            // No two neighbouring digits may be equal; "1AABCDE" fails on the repeated 'A'.
            for (int i = 0; i < (hex.Length - 1); i++)
            {
                if (hex[i] == hex[i + 1])
                {
                    error = new ValidationError(toolId, ValidationErrorTypes.InvalidValue, FieldTypes.ColorIdTag, hex);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Validate the <paramref name="colorTag"/> to see if it conflicts with any other color tag in the database
        /// </summary>
        /// <param name="colorTag">Color tag value to validate</param>
        /// <param name="toolId">Tool that is requesting this color tag value</param>
        /// <param name="dbConnection">Database connection to use for checking</param>
        /// <param name="isServiceDb">True if this is a service database</param>
        /// <param name="error">Validation error (if not valid)</param>
        /// <returns>True if the color tag is valid</returns>
        public static bool ValidateColorTag(int? colorTag, int toolId, int deviceLocationId, DbConnection dbConnection, bool isServiceDb, out ValidationError error)
        {
            // A null color tag means none is set and is always valid.
            error = null;
            if (colorTag != null)
            {
                // The value format is checked before the database lookup, so a malformed tag never
                // costs a query.
                if (!ValidateColorTagValueOnly(colorTag.Value, toolId, out error))
                    return false;

                // Only one existing owner is looked up per color tag.
                var existingToolId = new ToolsDb(dbConnection, isServiceDb).GetToolIdFromColorTag(colorTag.Value);
                if (existingToolId != null && existingToolId != toolId)
                {
                    if (isServiceDb)
                    {
                        var tool = new WcfToolGetter(dbConnection, null, null).GetByPrimaryKey(existingToolId.Value);
                        // The other tool is dereferenced without a null check, so the id returned
                        // from ToolsDb is assumed to still exist.
                        if (tool.DeviceLocationID == deviceLocationId)
                            return true;
                    }
                    // This constructor records the conflicting tool id and the hex value for a
                    // duplicate error.
                    error = new ValidationError(toolId, FieldTypes.ColorIdTag, existingToolId.Value, colorTag.Value.ToString("X"));
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Validate the quantity
        /// </summary>
        /// <param name="issueBehavior">IssueBehavior of the master tool number</param>
        /// <param name="quantity">Quantity to validate</param>
        /// <param name="toolId">Tool that is requesting this quantity</param>
        /// <param name="error">Validation error (if not valid)</param>
        /// <returns>True if the quantity is valid</returns>
        public static bool ValidateQuantity(IssueBehavior issueBehavior, decimal quantity, int toolId, out ValidationError error)
        {
            error = null;

            // Durable tools are never quantity-checked, so any value, including a negative one,
            // passes.
            if (issueBehavior == IssueBehavior.Durable)
                return true;

            // Zero passes despite the "> 0" hint in the message; only negatives are rejected.
            if (quantity < 0)
            {
                error = new ValidationError(toolId, ValidationErrorTypes.InvalidValue, FieldTypes.Quantity, quantity.ToString(), "> 0");
                return false;
            }

            // Consumables must be counted in whole units: 3.0 passes, 2.5 fails because
            // 2.5 % 1 is 0.5.
            if (issueBehavior == IssueBehavior.Consumable && quantity % 1 != 0)
            {
                error = new ValidationError(toolId, ValidationErrorTypes.QuantityMustBeWholeNumber, FieldTypes.Quantity, quantity.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validate the customer ID
        /// </summary>
        /// <param name="item">The tool object</param>
        /// <param name="dbConnection">Database connection to use for checking</param>
        /// <param name="isServiceDb">True if this is a service database</param>
        /// <param name="error">Validation error (if not valid)</param>
        /// <returns>True if the value is valid</returns>
        public static bool ValidateCustomerId(WcfTool item, DbConnection dbConnection, bool isServiceDb, out ValidationError error)
        {
            return ValidateCustomerId(item.ID, item.CustomerID, item.DeviceLocationID, dbConnection, isServiceDb, out error);
        }

        /// <summary>
        /// Validate the customer ID
        /// </summary>
        /// <param name="toolId">Tool that is requesting this value</param>
        /// <param name="customerId">Customer ID to verify</param>
        /// <param name="deviceLocationId">Location ID of the device that owns this tool</param>
        /// <param name="dbConnection">Database connection to use for checking</param>
        /// <param name="isServiceDb">True if this is a service database</param>
        /// <param name="error">Validation error (if not valid)</param>
        /// <returns>True if the value is valid</returns>
        public static bool ValidateCustomerId(int toolId, string customerId, int deviceLocationId, DbConnection dbConnection, bool isServiceDb, out ValidationError error)
        {
            error = null;

            // A null customer ID is valid and skips the database lookup.
            if (customerId != null)
            {
                // The length check runs before the lookup, so an over-long value is reported as
                // too long rather than as a duplicate.
                if (customerId.Length > TOOL_CUSTOMERID_MAX_LENGTH)
                {
                    error = new ValidationError(toolId, ValidationErrorTypes.StringTooLong, FieldTypes.CustomerId, customerId);
                    return false;
                }

                var otherTool = new WcfToolGetter(dbConnection, null, null).GetByCustomerId(customerId);
                // Only the single tool returned by GetByCustomerId is compared against this tool.
                if (otherTool != null && otherTool.ID != toolId)
                {
                    // On a service database, sharing a customer ID with a tool at the same device
                    // location is allowed.
                    if (isServiceDb && otherTool.DeviceLocationID == deviceLocationId)
                        return true;

                    error = new ValidationError(toolId, FieldTypes.CustomerId, otherTool.ID, customerId);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Validate the serial number
        /// </summary>
        /// <param name="toolId">Tool that is requesting this value</param>
        /// <param name="serialNumber">Serial number to verify</param>
        /// <param name="error">Validation error (if not valid)</param>
        /// <returns>True if the value is valid</returns>
        public static bool ValidateSerialNumber(int toolId, string serialNumber, out ValidationError error)
        {
            error = null;

            // Serial numbers are only length-checked; duplicates are allowed.
            if (serialNumber != null)
            {
                if (serialNumber.Length > TOOL_SERIALNUMBER_MAX_LENGTH)
                {
                    error = new ValidationError(toolId, ValidationErrorTypes.StringTooLong, FieldTypes.SerialNumber, serialNumber);
                    return false;
                }
            }
            return true;
        }
    }
}
