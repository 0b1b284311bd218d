/*
 * Validates a battery reading and collects every failing check. The serial number must have the
 * expected length and contain a date that passes the manufacturing-date rules, and the
 * manufacturing date is checked by the same rules. The last-updated time must not fall below the
 * SQL datetime minimum, and the slot must be at least 1. The two public helpers return null for
 * valid input or short reason text, which is used as the error detail.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    public static class WcfBatteryValidator
    {
        public static List<ValidationError> Validate(this WcfBattery item)
        {
            item.CleanUpStringProperties();

            List<ValidationError> errors = new List<ValidationError>();

            // UPS slots are reported 100 higher, so UPS slot 2 appears as 102 while regular slot 2
            // appears as 2.
            var id = item.UpsSlot ? item.Slot + 100 : item.Slot;

            string serialValidity = ValidateSerialNumber(item.SerialNumber);
            if (serialValidity != null)
            {
                errors.Add(new ValidationError(id, ValidationErrorTypes.InvalidFormat,
                    FieldTypes.SerialNumber, item.SerialNumber, serialValidity));
            }

            string mfgDateValidity = ValidateManufacturingDate(item.ManufacturingDate);
            if (mfgDateValidity != null)
            {
                errors.Add(new ValidationError(id, ValidationErrorTypes.InvalidFormat,
                    FieldTypes.BatteryManufacturingDate, mfgDateValidity));
            }

            // Only the lower SQL bound is checked here.
            if (item.LastUpdatedTime < SqlDateTime.MinValue.Value)
            {
                errors.Add(new ValidationError(id, ValidationErrorTypes.InvalidFormat,
                    FieldTypes.BatteryLastUpdatedTime, item.LastUpdatedTime.ToLongTimeString()));
            }
            if (item.Slot < 1)
            {
                errors.Add(new ValidationError(id, ValidationErrorTypes.InvalidFormat,
                    FieldTypes.BatterySlot, item.Slot.ToString()));
            }

            return errors;
        }

        /// <summary>
        /// A null serial has a null length, which never equals the constant, so it fails the length
        /// check. After the length check, the embedded date goes through ValidateManufacturingDate,
        /// and that result, null or a reason, is returned.
        /// </summary>
        public static string ValidateSerialNumber(string serialNumber)
        {
            if (serialNumber?.Length != Update.BatteryDb.SERIAL_NUMBER_LENGTH)
            {
                return $"LENGTH: {serialNumber?.Length} != 15";
            }
            DateTime? date = WcfBattery.ExtractManufacturingDateFromSerialNumber(serialNumber);
            if (date == null)
            {
                return $"NON-PARSABLE DATE";
            }
            return ValidateManufacturingDate(date.Value);
        }

        /// <summary>
        /// Checks run in order and the first failure wins. A date below the SQL minimum returns its
        /// short date text, a year before 2010 or after the current UTC year returns a year
        /// message, and anything else returns null.
        /// </summary>
        public static string ValidateManufacturingDate(DateTime manufacturingDate)
        {
            if (manufacturingDate < SqlDateTime.MinValue.Value)
            {
                return manufacturingDate.ToShortDateString();
            }
            if (manufacturingDate.Year < 2010)
            {
                return $"YEAR: {manufacturingDate.Year} < 2010";
            }
            if (manufacturingDate.Year > DateTime.UtcNow.Year)
            {
                return $"YEAR: {manufacturingDate.Year} > {DateTime.UtcNow.Year}";
            }
            return null;
        }
    }
}
