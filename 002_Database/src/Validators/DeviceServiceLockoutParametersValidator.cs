/*
 * Checks device service lockout settings against fixed inclusive ranges. Validate first cleans the
 * item's string properties in place, then runs the duration check and the attempts check. Each
 * range check returns a bool and reports at most one error through its out parameter, so callers
 * can also use either check on its own.
 */
using Common;
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    public static class DeviceServiceLockoutParametersValidator
    {
        /// <summary>
        /// Both ranges are inclusive: attempts run from 1 to 500 and duration from 1 to 120
        /// minutes. The same bounds appear in the error hint, for example "1 - 500".
        /// </summary>
        public static readonly int MIN_DEVICE_SERVICE_LOCKOUT_ATTEMPTS = 1;
        public static readonly int MAX_DEVICE_SERVICE_LOCKOUT_ATTEMPTS = 500;
        public static readonly int MIN_DEVICE_SERVICE_LOCKOUT_DURATION_MINUTES = 1;
        public static readonly int MAX_DEVICE_SERVICE_LOCKOUT_DURATION_MINUTES = 120;

        public static List<ValidationError> Validate(this DeviceServiceLockoutParameters item, DbConnection dbConnection, bool isServiceDb)
        {
            Common.ExtensionMethods.CleanUpStringProperties(item);

            var validationErrors = new List<ValidationError>();
            // Duration is checked before attempts, so when both fail the duration error comes
            // first in the list. The out variable error is reused by the second call.
            if (!ValidateDeviceServiceLockoutDuration(item.LockoutDuration, out var error))
                validationErrors.Add(error);

            if (!ValidateDeviceServiceLockoutAttempts(item.AllowedAttempts, out error))
                validationErrors.Add(error);

            return validationErrors;
        }

        public static bool ValidateDeviceServiceLockoutAttempts(int? deviceServiceLockoutAttempts, out ValidationError error)
        {
            error = null;
            // Null is rejected the same way as an out-of-range value. For example, 0 and 501 fail,
            // while 1 and 500 pass.
            if (deviceServiceLockoutAttempts != null &&
                deviceServiceLockoutAttempts >= MIN_DEVICE_SERVICE_LOCKOUT_ATTEMPTS &&
                deviceServiceLockoutAttempts <= MAX_DEVICE_SERVICE_LOCKOUT_ATTEMPTS)
                return true;

            // The error carries the rejected value as text, or null when no value was given, plus
            // the allowed range as a hint.
            error = new ValidationError(-1, ValidationErrorTypes.InvalidValue, FieldTypes.DeviceServiceLockoutAttempts, deviceServiceLockoutAttempts.HasValue ? deviceServiceLockoutAttempts.ToString() : null, $"{MIN_DEVICE_SERVICE_LOCKOUT_ATTEMPTS} - {MAX_DEVICE_SERVICE_LOCKOUT_ATTEMPTS}");
            return false;
        }

        public static bool ValidateDeviceServiceLockoutDuration(int? deviceServiceLockoutDuration, out ValidationError error)
        {
            error = null;
            // Same rule as for attempts, applied to the minute range: 1 and 120 pass, while 0, 121
            // and null fail.
            if (deviceServiceLockoutDuration != null &&
                deviceServiceLockoutDuration >= MIN_DEVICE_SERVICE_LOCKOUT_DURATION_MINUTES &&
                deviceServiceLockoutDuration <= MAX_DEVICE_SERVICE_LOCKOUT_DURATION_MINUTES)
                return true;

            error = new ValidationError(-1, ValidationErrorTypes.InvalidValue, FieldTypes.DeviceServiceLockoutDuration, deviceServiceLockoutDuration.HasValue ? deviceServiceLockoutDuration.ToString() : null, $"{MIN_DEVICE_SERVICE_LOCKOUT_DURATION_MINUTES} - {MAX_DEVICE_SERVICE_LOCKOUT_DURATION_MINUTES}");
            return false;
        }
    }
}
