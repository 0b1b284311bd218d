/*
 * Checks a WcfServiceParameters bundle by handing each present section to its own validator and
 * gathering all their errors into one list. SMTP, device service lockout, authentication, the two
 * tool display formattings and the badge scanner format are delegated to other validators, each
 * called only when that section is not null. The three numeric settings handled here have public
 * methods that return a bool and an out error, so single values can be checked on their own.
 * Errors from those methods carry -1 as their item id.
 */
using System.Collections.Generic;
using System.Data.Common;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace Database.Validators
{
    /// <summary>
    /// Static class to handle validation of WcfServiceParameters item.
    /// </summary>
    public static class WcfServiceParametersValidator
    {
        /// <summary>
        /// Banner font sizes run from 12 to 36 inclusive; the default of 28 lies within that range.
        /// </summary>
        public const int DEVICE_BANNER_FONT_SIZE_DEFAULT = 28;
        public const int DEVICE_BANNER_FONT_SIZE_MIN = 12;
        public const int DEVICE_BANNER_FONT_SIZE_MAX = 36;

        /// <summary>
        /// Shutdown delay bounds are in seconds, from 30 to 600 inclusive, which is half a minute
        /// to ten minutes. The default equals the minimum.
        /// </summary>
        public static readonly int MIN_BATTERY_CONTROL_SHUTDOWN_DELAY_SECONDS = 30;
        public static readonly int DEFAULT_BATTERY_CONTROL_SHUTDOWN_DELAY_SECONDS = 30;
        public static readonly int MAX_BATTERY_CONTROL_SHUTDOWN_DELAY_SECONDS = 600;

        public static readonly int MIN_ISSUED_TOOLS_PAST_DUE_TIME_MINUTES = 10;
        /// <summary>
        /// 44640 is 31 × 24 × 60 minutes.
        /// </summary>
        public static readonly int MAX_ISSUED_TOOLS_PAST_DUE_TIME_MINUTES = 44640; // 31 days

        public static List<ValidationError> Validate(this WcfServiceParameters item, string updatedSmtpPassword, DbConnection dbConnection, bool isServiceDb)
        {
            item.CleanUpStringProperties();
            List<ValidationError> result = new List<ValidationError>();

            //
            // Validate properties
            //

            // SMTP

            if (item.SmtpParams != null)
            {
                // The updated SMTP password travels separately from SmtpParams and is passed only
                // to the SMTP validator.
                result.AddRange(SmtpParametersValidator.Validate(item.SmtpParams, updatedSmtpPassword, dbConnection, isServiceDb));
            }

            // Device Service

            if (item.DeviceServiceParams != null)
            {
                result.AddRange(DeviceServiceLockoutParametersValidator.Validate(item.DeviceServiceParams, dbConnection, isServiceDb));
            }

            // Authentication

            if (item.AuthenticationParams != null)
            {
                result.AddRange(AuthenticationParametersValidator.Validate(item.AuthenticationParams, dbConnection));
            }

            // IssuedToolsPastDueTimeLength

            if (item.IssuedToolsPastDueTimeLength != null && // nullable until 9.2
                !ValidateIssuedToolsPastDueTimeLength(item.IssuedToolsPastDueTimeLength, out ValidationError issuedToolsPastDueError))
            {
                // This is reached only for a non-null value outside the allowed set. Null is
                // skipped by the outer test because the helper itself would reject it.
                result.Add(issuedToolsPastDueError);
            }

            // BatteryControlShutdownDelay

            if (item.DeviceBatteryControlShutdownDelaySeconds != null && // nullable until 9.2
                !ValidateDeviceBatteryControlShutdownDelay(item.DeviceBatteryControlShutdownDelaySeconds, out ValidationError validationError))
            {
                result.Add(validationError);
            }

            // ToolDisplayFormattings

            if (item.ToolDisplayFormattingPrimary != null)
            {
                // Primary and details formattings go through the same method, and their errors are
                // appended in that order.
                result.AddRange(Database.DisplayClasses.ToolDisplayFormatting.Validate(item.ToolDisplayFormattingPrimary));
            }
            if (item.ToolDisplayFormattingDetails != null)
            {
                result.AddRange(Database.DisplayClasses.ToolDisplayFormatting.Validate(item.ToolDisplayFormattingDetails));
            }

            // BadgeScannerFormat

            if (item.BadgeScannerFormat != null)
            {
                // Badge scanner errors are appended after the display formatting errors, keeping
                // the section order of this method.
                result.AddRange(WcfBadgeScannerFormatValidator.Validate(item.BadgeScannerFormat));
            }

            // DeviceBannerFontSize
            if (item.DeviceBannerFontSize != null && !ValidateDeviceBannerFontSize(item.DeviceBannerFontSize, out var deviceBannerError))
            {
                // ValidateDeviceBannerFontSize also treats null as valid on its own.
                result.Add(deviceBannerError);
            }

            return result;
        }

        /// <summary>
        /// Returns true only for a value from 30 to 600 inclusive. Null, 29 and 601 all return
        /// false with an OutOfRange error whose message reads "30 - 600".
        /// </summary>
        public static bool ValidateDeviceBatteryControlShutdownDelay(int? deviceBatteryControlShutdownDelay, out ValidationError error)
        {
            if (deviceBatteryControlShutdownDelay != null
                && deviceBatteryControlShutdownDelay >= WcfServiceParametersValidator.MIN_BATTERY_CONTROL_SHUTDOWN_DELAY_SECONDS
                && deviceBatteryControlShutdownDelay <= WcfServiceParametersValidator.MAX_BATTERY_CONTROL_SHUTDOWN_DELAY_SECONDS)
            {
                error = null;
                return true;
            }

            error = new ValidationError
                        (
                            -1,
                            ValidationErrorTypes.OutOfRange,
                            FieldTypes.DeviceBatteryControlShutdownDelay,
                            deviceBatteryControlShutdownDelay?.ToString(),
                            $"{MIN_BATTERY_CONTROL_SHUTDOWN_DELAY_SECONDS} - {MAX_BATTERY_CONTROL_SHUTDOWN_DELAY_SECONDS}"
                        );

            return false;
        }

        public static bool ValidateIssuedToolsPastDueTimeLength(int? issuedToolsPastDueTimeLength, out ValidationError error)
        {
            // Valid values are 0 or 10 through 44640. Values 1 through 9 fall in the gap and fail,
            // as do null and 44641.
            if (issuedToolsPastDueTimeLength != null
                && (issuedToolsPastDueTimeLength == 0 // 0 is a special value allowed
                    || (issuedToolsPastDueTimeLength >= MIN_ISSUED_TOOLS_PAST_DUE_TIME_MINUTES && issuedToolsPastDueTimeLength <= MAX_ISSUED_TOOLS_PAST_DUE_TIME_MINUTES)))
            {
                error = null;
                return true;
            }

            error = new ValidationError
                        (
                            -1,
                            ValidationErrorTypes.OutOfRange,
                            FieldTypes.DeviceBatteryControlShutdownDelay,
                            issuedToolsPastDueTimeLength?.ToString(),
                            $"{MIN_ISSUED_TOOLS_PAST_DUE_TIME_MINUTES} - {MAX_ISSUED_TOOLS_PAST_DUE_TIME_MINUTES}"
                        );

            return false;
        }

        /// <summary>
        /// Unlike the other two checks here, null returns true. Non-null values pass from 12 to 36
        /// inclusive, so 11 and 37 fail.
        /// </summary>
        public static bool ValidateDeviceBannerFontSize(int? deviceBannerFontSize, out ValidationError error)
        {
            //Untill 9.20, since this is a nullable field
            //Allowing it to be null as a valid entry
            if (deviceBannerFontSize == null
                || (deviceBannerFontSize <= DEVICE_BANNER_FONT_SIZE_MAX
                && deviceBannerFontSize >= DEVICE_BANNER_FONT_SIZE_MIN))
            {
                error = null;
                return true;
            }

            // The error uses FieldTypes.Unknown, so the message itself names the setting and its
            // 12 - 36 range.
            error = new ValidationError
            (
                -1,
                ValidationErrorTypes.OutOfRange,
                FieldTypes.Unknown,
                deviceBannerFontSize?.ToString(),
                $"Device banner font size valid range: {DEVICE_BANNER_FONT_SIZE_MIN} - {DEVICE_BANNER_FONT_SIZE_MAX}"
            );

            return false;
        }
    }
}
