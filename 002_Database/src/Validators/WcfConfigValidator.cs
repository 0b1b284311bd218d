/*
 * Checks a location's configuration record and returns a list of ValidationError entries rather
 * than throwing. For a deletion, Validate only rejects the root location. Otherwise it checks enum
 * fields with Enum.IsDefined, bit-flag fields against allowed masks, and numeric settings through
 * the public range helpers, which other code can also call one setting at a time. The timeout
 * helpers share one private range check that lets 0 through, while image quality and reboot time
 * have their own checks without that exemption. All bounds come from the static fields at the top
 * of the class, and each range error carries its bounds as the message.
 */
using Common;
using System;
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;



namespace Database.Validators
{
    public static class WcfConfigValidator
    {
        /// <summary>
        /// Inclusive bounds for archive image quality. Unlike the timeouts, 0 gets no exemption
        /// here, so 0 is an error.
        /// </summary>
        public static readonly int MIN_ARCHIVE_IMAGE_JPEG_QUALITY = 25;
        public static readonly int MAX_ARCHIVE_IMAGE_JPEG_QUALITY = 75;

        public static readonly int MIN_INACTIVITY_TIMEOUT_SECONDS = 15;
        /// <summary>
        /// Every timeout shares the upper bound 2147483 seconds; multiplied by 1000 that is
        /// 2,147,483,000, which still fits below int.MaxValue.
        /// </summary>
        public static readonly int MAX_INACTIVITY_TIMEOUT_SECONDS = 2147483;

        public static readonly int MIN_DRAWER_OPEN_TIMEOUT_SECONDS = 15;
        public static readonly int MAX_DRAWER_OPEN_TIMEOUT_SECONDS = 2147483;

        public static readonly int MIN_CRIB_SESSION_TIMEOUT_SECONDS = 15;
        public static readonly int MAX_CRIB_SESSION_TIMEOUT_SECONDS = 2147483;

        /// <summary>
        /// Admin sessions have the higher minimum of 60 seconds, which also gives
        /// ValidateAdminSessionTimeout_Minutes its minimum of 1.
        /// </summary>
        public static readonly int MIN_ADMIN_SESSION_TIMEOUT_SECONDS = 60;
        public static readonly int MAX_ADMIN_SESSION_TIMEOUT_SECONDS = 2147483;

        public static readonly int MIN_PORTAL_SESSION_TIMEOUT_SECONDS = 15;
        public static readonly int MAX_PORTAL_SESSION_TIMEOUT_SECONDS = 2147483;

        private static readonly int MIN_REBOOT_DAY_TIME_MINUTES = 0;
        /// <summary>
        /// These two bounds are private, unlike the others, so only this class's reboot check reads
        /// them.
        /// </summary>
        private static readonly int MAX_REBOOT_DAY_TIME_MINUTES = 10079; // minutes in a week - 1

        /// <summary>
        /// Extension on WcfConfig that first cleans its string properties in place. It then gathers
        /// every error instead of stopping at the first, so one call reports all bad fields, and
        /// every error uses LocationId as its ID.
        /// </summary>
        public static List<ValidationError> Validate(this WcfConfig item, System.Data.Common.DbConnection dbConnection)
        {
            item.CleanUpStringProperties();
            List<ValidationError> errorList = new List<ValidationError>();

            // A record marked for deletion skips every value check below. The only refusal is
            // deleting the root location, reported as a logical error on the location field with
            // "Top Level" as the value.
            if (item.Delete)
            {
                if (item.LocationId == ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID)
                {
                    errorList.Add(new ValidationError(
                                     item.LocationId,
                                     ValidationErrorTypes.LogicalError,
                                     FieldTypes.ConfigLocationId,
                                     "Top Level"));
                }
            }
            else
            {
                // Enum.IsDefined rejects any integer not declared in the enum. These errors use
                // FieldTypes.Undefined and name the setting in the message, either by property
                // name or by localized label.
                if (!Enum.IsDefined(typeof(AudioAlertLevel), item.AudioAlertLevel))
                {
                    errorList.Add(new ValidationError(
                                     item.LocationId,
                                     ValidationErrorTypes.InvalidValue,
                                     FieldTypes.Undefined,
                                     item.AudioAlertLevel.ToString(),
                                     nameof(WcfConfig.AudioAlertLevel)));
                }
                if (!Enum.IsDefined(typeof(Languages), item.Language))
                {
                    errorList.Add(new ValidationError(
                                     item.LocationId,
                                     ValidationErrorTypes.InvalidValue,
                                     FieldTypes.Undefined,
                                     item.Language.ToString(),
                                     GUIStrings.Language));
                }
                if (!Enum.IsDefined(typeof(IssuedToolLockOutMode), item.IssuedToolLockOut))
                {
                    errorList.Add(new ValidationError(
                                    item.LocationId,
                                    ValidationErrorTypes.InvalidValue,
                                    FieldTypes.Undefined,
                                    item.IssuedToolLockOut.ToString(),
                                    GUIStrings.IssuedToolLockOut));
                }
                if (!Enum.IsDefined(typeof(WorkOrderUiOptions), item.WorkOrderUiOption))
                {
                    errorList.Add(new ValidationError(
                                    item.LocationId,
                                    ValidationErrorTypes.InvalidValue,
                                    FieldTypes.Undefined,
                                    item.WorkOrderUiOption.ToString(),
                                    GUIStrings.WorkOrderEntryUiStyle));
                }

                if (!Enum.IsDefined(typeof(WorkLocationPromptOptions), item.WorkLocationPromptOptions))
                {
                    errorList.Add(new ValidationError(
                                    item.LocationId,
                                    ValidationErrorTypes.InvalidValue,
                                    FieldTypes.Undefined,
                                    item.WorkLocationPromptOptions.ToString(),
                                    GUIStrings.WorkLocationPromptOption));
                }

                // The same out variable is reused by each helper call below. Every helper assigns
                // it on both outcomes, so an error from one check never carries over into the
                // next.
                if (!ValidateDrawerOpenTimeout(
                    item.DrawerOpenTimeoutSeconds,
                    item.LocationId,
                    out var tsError))
                {
                    errorList.Add(tsError);
                }
                if (!ValidateInactivityTimeout(
                    item.InactivityTimeoutSeconds,
                    item.LocationId,
                    out tsError))
                {
                    errorList.Add(tsError);
                }
                // The keyless entry timeout is checked with the general inactivity bounds and
                // reported under the inactivity timeout field type, so its error differs from the
                // inactivity one only in value.
                if (!ValidateInactivityTimeout(
                    item.KeylessEntryInactivityTimeoutSeconds,
                    item.LocationId,
                    out tsError))
                {
                    errorList.Add(tsError);
                }
                if (!ValidateCribSessionTimeout(
                    item.CribSessionTimeoutSeconds,
                    item.LocationId,
                    out tsError))
                {
                    errorList.Add(tsError);
                }
                if (!ValidateAdminSessionTimeout(
                    item.AdminSessionTimeoutSeconds,
                    item.LocationId,
                    out tsError))
                {
                    errorList.Add(tsError);
                }
                if (!ValidatePortalSessionTimeout(
                    item.PortalSessionTimeoutSeconds,
                    item.LocationId,
                    out tsError))
                {
                    errorList.Add(tsError);
                }

                if (!ValidateArchiveImageQuality(
                    item.ArchiveImageQuality,
                    item.LocationId,
                    out tsError))
                {
                    errorList.Add(tsError);
                }

                // Only the low four bits may be set, because ~15 masks everything else: 9 passes,
                // while 16 or 17 fail.
                if (((int)item.ToolScanActions & ~15) != 0)
                {
                    errorList.Add(new ValidationError(
                                     item.LocationId,
                                     ValidationErrorTypes.InvalidValue,
                                     FieldTypes.Undefined,
                                     item.ToolScanActions.ToString(),
                                     nameof(WcfConfig.ToolScanActions)));
                }

                // Only the two lowest bits may be set, so 0 to 3 pass and 4 fails.
                if (((int)item.ToolConfirms & ~3) != 0)
                {
                    errorList.Add(new ValidationError(
                                     item.LocationId,
                                     ValidationErrorTypes.InvalidValue,
                                     FieldTypes.Undefined,
                                     item.ToolConfirms.ToString(),
                                     nameof(WcfConfig.ToolConfirms)));
                }

                // Reboot time is checked last, with its own out variable; its error uses
                // FieldTypes.Undefined and puts the property name in the message.
                if (!ValidateRebootDayTimeMinutes(
                    item.RebootDayTimeMinutes,
                    item.LocationId,
                    out var rebootDayTimeMinutesError))
                {
                    errorList.Add(rebootDayTimeMinutesError);
                }
            }

            return errorList;
        }

        /// <summary>
        /// Returns true with a null error when the quality lies within 25 to 75 inclusive.
        /// Otherwise it returns false and an error whose message is the range text, such as "25 -
        /// 75".
        /// </summary>
        public static bool ValidateArchiveImageQuality(
            int archiveImageQuality,
            int locationId,
            out ValidationError error)
        {
            if (archiveImageQuality < MIN_ARCHIVE_IMAGE_JPEG_QUALITY ||
                archiveImageQuality > MAX_ARCHIVE_IMAGE_JPEG_QUALITY)
            {
                error =
                    new ValidationError(
                        locationId,
                        ValidationErrorTypes.InvalidValue,
                        FieldTypes.ConfigArchiveImageQuality,
                        archiveImageQuality.ToString(),
                        $"{MIN_ARCHIVE_IMAGE_JPEG_QUALITY} - {MAX_ARCHIVE_IMAGE_JPEG_QUALITY}");
                return false;
            }

            error = null;
            return true;
        }

        /// <summary>
        /// Validate calls this for both the inactivity and the keyless entry timeouts.
        /// </summary>
        public static bool ValidateInactivityTimeout(
            int inactivityTimeoutSeconds,
            int locationId,
            out ValidationError error)
        {
            return ValidateTimeout(
                inactivityTimeoutSeconds,
                locationId,
                MIN_INACTIVITY_TIMEOUT_SECONDS,
                MAX_INACTIVITY_TIMEOUT_SECONDS,
                FieldTypes.ConfigInactivityTimeoutSeconds,
                out error);
        }


        public static bool ValidateDrawerOpenTimeout(
            int drawerOpenTimeoutSeconds,
            int locationId,
            out ValidationError error)
        {
            return ValidateTimeout(
                drawerOpenTimeoutSeconds,
                locationId,
                MIN_DRAWER_OPEN_TIMEOUT_SECONDS,
                MAX_DRAWER_OPEN_TIMEOUT_SECONDS,
                FieldTypes.ConfigDrawerOpenTimeoutSeconds,
                out error);
        }

        public static bool ValidateCribSessionTimeout(
            int cribSessionTimeoutSeconds,
            int locationId,
            out ValidationError error)
        {
            return ValidateTimeout(
                cribSessionTimeoutSeconds,
                locationId,
                MIN_CRIB_SESSION_TIMEOUT_SECONDS,
                MAX_CRIB_SESSION_TIMEOUT_SECONDS,
                FieldTypes.ConfigCribSessionTimeoutSeconds,
                out error);
        }

        public static bool ValidateAdminSessionTimeout(
            int adminSessionTimeoutSeconds,
            int locationId,
            out ValidationError error)
        {
            return ValidateTimeout(
                adminSessionTimeoutSeconds,
                locationId,
                MIN_ADMIN_SESSION_TIMEOUT_SECONDS,
                MAX_ADMIN_SESSION_TIMEOUT_SECONDS,
                FieldTypes.ConfigAdminSessionTimeoutSeconds,
                out error);
        }

        /// <summary>
        /// Minutes variant of the admin check. The seconds bounds are divided by 60 with integer
        /// division, giving 1 to 35791 (2147483 / 60 rounds down), while the error still names the
        /// seconds field.
        /// </summary>
        public static bool ValidateAdminSessionTimeout_Minutes(
            int adminSessionTimeoutMinutes,
            int locationId,
            out ValidationError error)
        {
            return ValidateTimeout(
                adminSessionTimeoutMinutes,
                locationId,
                MIN_ADMIN_SESSION_TIMEOUT_SECONDS / 60,
                MAX_ADMIN_SESSION_TIMEOUT_SECONDS / 60,
                FieldTypes.ConfigAdminSessionTimeoutSeconds,
                out error);
        }

        public static bool ValidatePortalSessionTimeout(
            int portalSessionTimeoutSeconds,
            int locationId,
            out ValidationError error)
        {
            return ValidateTimeout(
                portalSessionTimeoutSeconds,
                locationId,
                MIN_PORTAL_SESSION_TIMEOUT_SECONDS,
                MAX_PORTAL_SESSION_TIMEOUT_SECONDS,
                FieldTypes.ConfigPortalSessionTimeoutSeconds,
                out error);
        }

        /// <summary>
        /// Shared range check behind every timeout helper. A value of 0 skips the range test and
        /// passes. With a minimum of 15, for example, 0 and 15 pass but 14 fails; negative values
        /// fail as below the minimum.
        /// </summary>
        private static bool ValidateTimeout(
            int timeoutSeconds,
            int locationId,
            int minValue,
            int maxValue,
            FieldTypes field,
            out ValidationError error)
        {
            if (timeoutSeconds != 0)
                if (timeoutSeconds < minValue || timeoutSeconds > maxValue)
                {
                    error =
                        new ValidationError(
                            locationId,
                            ValidationErrorTypes.InvalidValue,
                            field,
                            timeoutSeconds.ToString(),
                            $"{minValue} - {maxValue}");
                    return false;
                }

            error = null;
            return true;
        }

        /// <summary>
        /// Takes a nullable value. A null input makes both lifted comparisons false, so it is
        /// accepted; otherwise 0 to 10079 inclusive passes.
        /// </summary>
        private static bool ValidateRebootDayTimeMinutes(
            int? rebootDayTimeMinutes,
            int locationId,
            out ValidationError error)
        {
            if (rebootDayTimeMinutes < MIN_REBOOT_DAY_TIME_MINUTES ||
                rebootDayTimeMinutes > MAX_REBOOT_DAY_TIME_MINUTES)
            {
                error =
                    new ValidationError(
                        locationId,
                        ValidationErrorTypes.InvalidValue,
                        FieldTypes.Undefined,
                        rebootDayTimeMinutes.ToString(),
                        $"{nameof(WcfConfig.RebootDayTimeMinutes)}: {MIN_REBOOT_DAY_TIME_MINUTES} - {MAX_REBOOT_DAY_TIME_MINUTES}");
                return false;
            }

            error = null;
            return true;
        }
    }
}
