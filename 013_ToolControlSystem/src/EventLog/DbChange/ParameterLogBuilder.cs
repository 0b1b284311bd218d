using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    /// <summary>
    /// A static class for creating an event log object representing a change to a parameter.
    ///
    /// In this context, a "parameter" is a configuration setting of the system.
    /// </summary>
    /// <remarks>
    /// The methods of this class follow a naming convention that reads as "the thing that's
    /// changed is changed."
    /// As an example, RFIDDiagnosticTagChanged constructs a log object for when the "RFID diagnostic
    /// tag" parameter is changed.
    /// </remarks>
    public static class ParameterLogBuilder
    {
        /// <summary>
        /// Record an event for changing the RFID diagnostic tag.
        /// </summary>
        /// <param name="deviceInfo">The device for which the log should be populated.</param>
        /// <param name="tagIs">The new tag</param>
        /// <param name="tagWas">The old tag</param>
        /// <param name="eventTime">The time of the event. Will default to UtcNow of the current system</param>
        public static WcfEventLog RFIDDiagnosticTagChanged(EventLogInfo deviceInfo, string tagWas, string tagIs,
            DateTime? eventTime = null)
        {
            // Records built through deviceInfo take their who and where from EventLogInfo. The
            // settings-wide builders below instead take an employee ID and pin the parent source
            // to ROOT_LOCATION_ID.
            return deviceInfo.CreateEventLogDevice(LogActions.ParameterRFIDDiagnosticTagChanged, eventTime,
                data: EventLog.FormatDataFieldForChange(tagWas, tagIs));
        }

        /// <summary>
        /// Record an event for enabling lockout due to the maintenance date of tools.
        /// </summary>
        /// <param name="eventTime">The time of the event.</param>
        /// <param name="employeeId">The ID of the employee who originated the event.</param>
        public static WcfEventLog MaintenanceDateLockoutEnabled(DateTime? eventTime, int employeeId)
        {
            // Lockout on and off are two separate actions with no data, matching
            // MaintenanceDateLockoutDisabled below.
            return new WcfEventLog()
            {
                Action = LogActions.MaintenanceDateEditLocked,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID
            };
        }

        /// <summary>
        /// Record an event for disabling lockout due to the maintenance date of tools.
        /// </summary>
        /// <param name="eventTime">The time of the event.</param>
        /// <param name="employeeId">The ID of the employee who originated the event.</param>
        public static WcfEventLog MaintenanceDateLockoutDisabled(DateTime? eventTime, int employeeId)
        {
            return new WcfEventLog()
            {
                Action = LogActions.MaintenanceDateEditUnlocked,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID
            };
        }

        /// <summary>
        /// Record an event for changing the authentication mode.
        /// </summary>
        /// <param name="eventTime">The time of the event.</param>
        /// <param name="employeeId">The ID of the employee who originated the event.</param>
        /// <param name="authenticationModeWas">The old authentication mode</param>
        /// <param name="authenticationModeIs">The new authentication mode</param>
        public static WcfEventLog AuthenticationModeChanged(DateTime? eventTime, int employeeId, string authenticationModeWas,
            string authenticationModeIs)
        {
            // The modes are logged as the caller's strings, so the text in the record depends on
            // how the caller names them.
            return new WcfEventLog
            {
                Action = LogActions.AuthenticationModeChange,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.FormatDataFieldForChange(authenticationModeWas, authenticationModeIs)
            };
        }

        /// <summary>
        /// Record an event for enabling the device banner
        /// </summary>
        /// <param name="eventTime">The time of the event</param>
        /// <param name="employeeId">The ID of the employee who originated the event</param>
        /// <param name="bannerText">The text of the banner</param>
        public static WcfEventLog DeviceBannerEnabled(DateTime? eventTime, int employeeId, string bannerText)
        {
            // The banner text goes through TruncateForDataField rather than the was/is formatter,
            // so only one value is kept. The enabled, disabled and changed records differ by
            // action alone.
            return new WcfEventLog()
            {
                Action = LogActions.DeviceBannerOnChange,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.TruncateForDataField(bannerText)
            };
        }

        /// <summary>
        /// Record an event for disabling the device banner
        /// </summary>
        /// <param name="eventTime">The time of the event</param>
        /// <param name="employeeId">The ID of the employee who originated the event</param>
        /// <param name="bannerText">The text of the banner</param>
        public static WcfEventLog DeviceBannerDisabled(DateTime? eventTime, int employeeId, string bannerText)
        {
            return new WcfEventLog()
            {
                Action = LogActions.DeviceBannerOffChange,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.TruncateForDataField(bannerText)
            };
        }

        /// <summary>
        /// Record an event for changing the device banner
        /// </summary>
        /// <param name="eventTime">The time of the event</param>
        /// <param name="employeeId">The ID of the employee who originated the event</param>
        /// <param name="bannerTextIs">The new text of the banner</param>
        public static WcfEventLog DeviceBannerChanged(DateTime? eventTime, int employeeId, string bannerTextIs)
        {
            // Only the new text is logged, and the earlier banner text is not part of this record.
            return new WcfEventLog()
            {
                Action = LogActions.DeviceBannerChange,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.TruncateForDataField(bannerTextIs)
            };
        }

        /// <summary>
        /// Record an event for changing the device banner's font size
        /// </summary>
        /// <param name="eventTime">The time of the event</param>
        /// <param name="employeeId">The ID of the employee who originated the event</param>
        /// <param name="fontSizeWas">The font size before the change</param>
        /// <param name="fontSizeIs">The font size after the change</param>
        public static WcfEventLog DeviceBannerFontSizeChanged(DateTime? eventTime, int employeeId, int fontSizeWas,
            int fontSizeIs)
        {
            // The font sizes are stored as plain integer text, for example 12 and 14 record as
            // "12" and "14".
            return new WcfEventLog()
            {
                Action = LogActions.DeviceBannerFontSizeChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.FormatDataFieldForChange(fontSizeWas.ToString(), fontSizeIs.ToString())
            };
        }

        /// <summary>
        /// Record an event for changing the shutdown delay time for the device battery control
        /// </summary>
        /// <param name="eventTime">The time of the event</param>
        /// <param name="employeeId">The ID of the employee who originated the event</param>
        /// <param name="shutdownDelayWas">The shutdown delay before the change (in seconds)</param>
        /// <param name="shutdownDelayIs">The shutdown delay after the change (in seconds)</param>
        public static WcfEventLog DeviceBatteryControlShutdownDelaySecondsChanged(DateTime? eventTime, int employeeId,
            int shutdownDelayWas, int shutdownDelayIs)
        {
            // The values are in seconds but are stored without a unit, so 30 and 60 record as "30"
            // and "60".
            return new WcfEventLog
            {
                Action = LogActions.DeviceBatteryControlShutdownDelayChange,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.FormatDataFieldForChange(shutdownDelayWas.ToString(), shutdownDelayIs.ToString())
            };
        }

        /// <summary>
        /// Record an event for changing the device service access to the device
        /// </summary>
        /// <param name="eventTime">The time of the event</param>
        /// <param name="employeeId">The ID of the employee who originated the event</param>
        public static WcfEventLog DeviceServiceAccessChanged(DateTime? eventTime, int employeeId)
        {
            // No old or new value is recorded, so the record only shows that service access was
            // changed and by whom.
            return new WcfEventLog()
            {
                Action = LogActions.DeviceServiceAccessChange,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID
            };
        }

        /// <summary>
        /// Record an event for changing the device service lockout attempts parameter
        /// </summary>
        /// <param name="eventTime">The time of the event</param>
        /// <param name="employeeId">The ID of the employee who originated the event</param>
        /// <param name="lockoutAttemptsWas">The old number of attempts. If null, implies a value was added.</param>
        /// <param name="lockoutAttemptsIs">The new number if attempts. If null, implies a value was deleted</param>
        public static WcfEventLog DeviceServiceLockoutAttemptsChanged(DateTime? eventTime, int employeeId,
            string lockoutAttemptsWas, string lockoutAttemptsIs)
        {
            // The values stay as strings so that null can stand for an added or a deleted setting,
            // as the parameters above describe. How null is rendered is left to
            // FormatDataFieldForChange.
            return new WcfEventLog()
            {
                Action = LogActions.ParametersDeviceServiceLockoutAttemptsChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.FormatDataFieldForChange(lockoutAttemptsWas, lockoutAttemptsIs)
            };
        }

        /// <summary>
        /// Record an event for changing the lockout duration parameter
        /// </summary>
        /// <param name="eventTime">The time of the event</param>
        /// <param name="employeeId">The ID of the employee who originated the event</param>
        /// <param name="lockoutDurationWas">The old lockout duration</param>
        /// <param name="lockoutDurationIs">The new lockout duration</param>
        public static WcfEventLog LockoutDurationChanged(DateTime? eventTime, int employeeId, string lockoutDurationWas,
            string lockoutDurationIs)
        {
            return new WcfEventLog()
            {
                Action = LogActions.ParametersLockoutDurationChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.FormatDataFieldForChange(lockoutDurationWas, lockoutDurationIs)
            };
        }

        /// <summary>
        /// Record an event for enabling the device service lockout feature
        /// </summary>
        /// <param name="eventTime">The time of the event</param>
        /// <param name="employeeId">The ID of the employee who originated the event</param>
        public static WcfEventLog DeviceServiceLockoutEnabled(DateTime? eventTime, int employeeId)
        {
            return new WcfEventLog()
            {
                Action = LogActions.ParametersDeviceServiceLockoutEnabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID
            };
        }

        /// <summary>
        /// Record an event for disabling the device service lockout feature
        /// </summary>
        /// <param name="eventTime">The time of the event</param>
        /// <param name="employeeId">The ID of the employee who originated the event</param>
        public static WcfEventLog DeviceServiceLockoutDisabled(DateTime? eventTime, int employeeId)
        {
            return new WcfEventLog()
            {
                Action = LogActions.ParametersDeviceServiceLockoutDisabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID
            };
        }

        /// <summary>
        /// Record an event for changing the issued tools past due time length
        /// </summary>
        /// <param name="eventTime">The time of the event</param>
        /// <param name="employeeId">The ID of the employee who originated the event</param>
        /// <param name="timeLengthWas">The issued tools time length before the change</param>
        /// <param name="timeLengthIs">The issued tools time length after the change</param>
        public static WcfEventLog IssuedToolsPastDueTimeLengthChanged(DateTime? eventTime, int employeeId,
            string timeLengthWas, string timeLengthIs)
        {
            return new WcfEventLog()
            {
                Action = LogActions.IssuedToolPastDueTimeLengthChange,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.FormatDataFieldForChange(timeLengthWas, timeLengthIs)
            };
        }

        /// <summary>
        /// Record an event for changing the SMTP from-address on emails
        /// </summary>
        /// <param name="eventTime">The time of the event</param>
        /// <param name="employeeId">The ID of the employee who originated the event</param>
        /// <param name="fromAddressWas">The SMTP from-address before the change</param>
        /// <param name="fromAddressIs">The SMTP from-address after the change</param>
        public static WcfEventLog SMTPFromAddressChanged(DateTime? eventTime, int employeeId, string fromAddressWas,
            string fromAddressIs)
        {
            return new WcfEventLog()
            {
                Action = LogActions.ParametersSMTPFromAddressChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.FormatDataFieldForChange(fromAddressWas, fromAddressIs)
            };
        }

        /// <summary>
        /// Record an event for changing the SMTP from-name on emails
        /// </summary>
        /// <param name="eventTime">The time of the event</param>
        /// <param name="employeeId">The ID of the employee who originated the event</param>
        /// <param name="fromNameWas">The SMTP from-name before the change</param>
        /// <param name="fromNameIs">The SMTP from-name after the change</param>
        public static WcfEventLog SMTPFromNameChanged(DateTime? eventTime, int employeeId, string fromNameWas,
            string fromNameIs)
        {
            return new WcfEventLog()
            {
                Action = LogActions.ParametersSMTPFromNameChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.FormatDataFieldForChange(fromNameWas, fromNameIs)
            };
        }

        /// <summary>
        /// Record an event for changing the SMTP host for sending emails
        /// </summary>
        /// <param name="eventTime">The time of the event</param>
        /// <param name="employeeId">The ID of the employee who originated the event</param>
        /// <param name="hostNameWas">The SMTP host name before the change</param>
        /// <param name="hostPortWas">The SMTP host port before the change</param>
        /// <param name="hostNameIs">The SMTP host name after the change</param>
        /// <param name="hostPortIs">The SMTP host port after the change</param>
        public static WcfEventLog SMTPHostChanged(DateTime? eventTime, int employeeId, string hostNameWas,
            int hostPortWas, string hostNameIs, int hostPortIs)
        {
            // Host and port are joined into one "name:port" string on each side before formatting,
            // so a port-only change still shows as a change. For example, host "mail" moving from
            // 25 to 587 records "mail:25" and "mail:587". A null host name becomes an empty string
            // in the interpolation, giving ":25".
            return new WcfEventLog()
            {
                Action = LogActions.ParametersSMTPHostChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.FormatDataFieldForChange(
                    $"{hostNameWas}:{hostPortWas}",
                    $"{hostNameIs}:{hostPortIs}"
                    )
            };
        }

        /// <summary>
        /// Record an event for changing the SMTP password
        /// </summary>
        /// <param name="eventTime">The time of the event</param>
        /// <param name="employeeId">The ID of the employee who originated the event</param>
        public static WcfEventLog SMTPPasswordChanged(DateTime? eventTime, int employeeId)
        {
            // No Data is set, so neither the old nor the new password ever reaches the log. Only
            // the fact that it changed is recorded.
            return new WcfEventLog()
            {
                Action = LogActions.ParametersSMTPPasswordChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID
            };
        }

        /// <summary>
        /// Record an event for changing the SMTP username for authentication
        /// </summary>
        /// <param name="eventTime">The time of the event</param>
        /// <param name="employeeId">The ID of the employee who originated the event</param>
        /// <param name="usernameWas">The username before the change</param>
        /// <param name="usernameIs">The username after the change</param>
        public static WcfEventLog SMTPUsernameChanged(DateTime? eventTime, int employeeId, string usernameWas,
            string usernameIs)
        {
            return new WcfEventLog()
            {
                Action = LogActions.ParametersSMTPUsernameChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.FormatDataFieldForChange(usernameWas, usernameIs)
            };
        }

        /// <summary>
        /// Record an event for changing whether SSL encryption should be used for emails
        /// </summary>
        /// <param name="eventTime">The time of the event</param>
        /// <param name="employeeId">The ID of the employee who originated the event</param>
        /// <param name="useSslWas">The value of the use-SSL before the change</param>
        public static WcfEventLog SMTPUseSslChanged(DateTime? eventTime, int employeeId, bool useSslWas)
        {
            // Only the old value is taken, and the new value is always derived as its negation, so
            // this record cannot describe a change that leaves the flag as it was. Passing true
            // logs "True" before and "False" after.
            return new WcfEventLog()
            {
                Action = LogActions.ParametersSMTPUseSSLChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.FormatDataFieldForChange(useSslWas.ToString(), (!useSslWas).ToString())
            };
        }

        /// <summary>
        /// Record an event for changing whether tracking bags should be automatically created
        /// </summary>
        /// <param name="eventTime">The time of the event</param>
        /// <param name="employeeId">The ID of the employee who originated the event</param>
        /// <param name="enabled">Flag for whether auto-creation should be enabled or disabled</param>
        public static WcfEventLog TrackingBagAutoCreateChanged(DateTime? eventTime, int employeeId, bool enabled)
        {
            // A single flag picks between two separate actions instead of filling a data field, so
            // readers filter on the action and find no Data value.
            return new WcfEventLog()
            {
                Action = enabled
                    ? LogActions.ParametersTrackingBagAutoCreateEnabled
                    : LogActions.ParametersTrackingBagAutoCreateDisabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID
            };
        }

        /// <summary>
        /// Record an event for changing the title of the first user-defined field on tool withdrawal screens
        /// </summary>
        /// <param name="eventTime">The time of the event</param>
        /// <param name="employeeId">The ID of the employee who originated the event</param>
        /// <param name="titleWas">The title before the change</param>
        /// <param name="titleIs">The title after the change</param>
        public static WcfEventLog UserDefinedFieldTitle01Changed(DateTime? eventTime, int employeeId, string titleWas,
            string titleIs)
        {
            return new WcfEventLog()
            {
                Action = LogActions.ParametersUserDefinedFieldTitle01Changed,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.FormatDataFieldForChange(titleWas, titleIs)
            };
        }

        /// <summary>
        /// Record an event for changing the title of the second user-defined field on tool withdrawal screens
        /// </summary>
        /// <param name="eventTime">The time of the event</param>
        /// <param name="employeeId">The ID of the employee who originated the event</param>
        /// <param name="titleWas">The title before the change</param>
        /// <param name="titleIs">The title after the change</param>
        public static WcfEventLog UserDefinedFieldTitle02Changed(DateTime? eventTime, int employeeId, string titleWas,
            string titleIs)
        {
            return new WcfEventLog()
            {
                Action = LogActions.ParametersUserDefinedFieldTitle02Changed,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.FormatDataFieldForChange(titleWas, titleIs)
            };
        }

        /// <summary>
        /// Record an event for changing the time over which RFID scanning should occur
        /// </summary>
        /// <param name="deviceInfo">The device for which the log should be populated.</param>
        /// <param name="timeWasSeconds">The old scan time</param>
        /// <param name="timeIsSeconds">The new scan time</param>
        /// <param name="eventTime">The time of the event. Will default to UtcNow of the current system</param>
        public static WcfEventLog RFIDReadTimeChanged(EventLogInfo deviceInfo, int timeWasSeconds, int timeIsSeconds,
            DateTime? eventTime = null)
        {
            // Both int values are turned to text in the invariant-free default culture, so 30 and
            // 45 seconds record as "30" and "45" with no unit in the data.
            return deviceInfo.CreateEventLogDevice(LogActions.RfidReadTimeChanged, eventTime,
                data: EventLog.FormatDataFieldForChange(timeWasSeconds.ToString(), timeIsSeconds.ToString()));
        }

        /// <summary>
        /// Record an event for changing the badge scanner that can be used to log in on the device
        /// when the current badge scanner fails to read a badge.
        /// </summary>
        /// <param name="deviceInfo">The device for which the log should be populated.</param>
        /// <param name="idWas">The ID of the secondary badge scanner before the change</param>
        /// <param name="idIs">The ID of the secondary badge scanner after the change</param>
        /// <param name="eventTime">The time of the event. Will default to UtcNow of the current system</param>
        public static WcfEventLog SecondaryBadgeScannerIdChanged(EventLogInfo deviceInfo, int? idWas, int? idIs,
            DateTime? eventTime = null)
        {
            // On a null int?, ToString gives an empty string rather than throwing. So "no
            // secondary scanner" shows as an empty old or new side, for example a null idWas and
            // an idIs of 3 format as "" and "3".
            return deviceInfo.CreateEventLogDevice(LogActions.SecondaryBadgeScannerIdChanged, eventTime,
                data: EventLog.FormatDataFieldForChange(idWas.ToString(), idIs.ToString()));
        }

        /// <summary>
        /// Record an event for changing the primary tool label formatting string
        /// </summary>
        /// <param name="eventTime">The time of the event</param>
        /// <param name="employeeId">The ID of the employee who originated the event</param>
        /// <param name="formattingWas">The formatting string before the change</param>
        /// <param name="formattingIs">The formatting string after the change</param>
        public static WcfEventLog ToolDisplayFormattingPrimaryChanged(DateTime? eventTime, int employeeId,
            string formattingWas, string formattingIs)
        {
            return new WcfEventLog()
            {
                Action = LogActions.ParametersToolDisplayFormattingPrimaryChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.FormatDataFieldForChange(formattingWas, formattingIs)
            };
        }

        /// <summary>
        /// Record an event for changing the detail tool label formatting string
        /// </summary>
        /// <param name="eventTime">The time of the event</param>
        /// <param name="employeeId">The ID of the employee who originated the event</param>
        /// <param name="formattingWas">The formatting string before the change</param>
        /// <param name="formattingIs">The formatting string after the change</param>
        public static WcfEventLog ToolDisplayFormattingDetailsChanged(DateTime? eventTime, int employeeId,
            string formattingWas, string formattingIs)
        {
            return new WcfEventLog()
            {
                Action = LogActions.ParametersToolDisplayFormattingDetailsChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                ParentSourceID = EventLog.ROOT_LOCATION_ID,
                Data = EventLog.FormatDataFieldForChange(formattingWas, formattingIs)
            };
        }

        /// <summary>
        /// Record an event for changing one or more RFID reader settings.
        /// </summary>
        /// <remarks>
        /// The expectation is that <paramref name="logString"/> is a JSON string representing
        /// a list of objects that very closely mirrors way readers are configured.</remarks>
        /// <param name="deviceInfo">The device for which the log should be populated.</param>
        /// <param name="logString">JSON string describing the changes made</param>
        /// <param name="eventTime">The time of the event. Will default to UtcNow of the current system</param>
        /// <seealso cref="LogStringHelpers.ConstructLogString"/>
        public static WcfEventLog RFIDReaderSettingsChanged(EventLogInfo deviceInfo, string logString,
            DateTime? eventTime = null)
        {
            // The logString is passed through whole as the data field. It is not run through
            // FormatDataFieldForChange or TruncateForDataField, so its shape and length stay as
            // the caller built them.
            return deviceInfo.CreateEventLogDevice(
                LogActions.RfidReaderSettingsChanged, eventTime, logString);
        }
        
        /// <summary>
        /// Record an event for a ToolBox badge formatting set.
        /// </summary>
        /// <param name="eventTime">The time of the event</param>
        /// <param name="employeeId">The ID of the employee who originated the event</param>
        /// <param name="formatTimeStamp">the time that badge formatting was set</param>
        public static WcfEventLog BadgeFormattingSet(DateTime? eventTime, int employeeId, DateTime formatTimeStamp)
        {
            // The stamp is stored as its tick count, not as readable text, so it round-trips
            // exactly through new DateTime(long.Parse(Data)). The Kind of the DateTime is not
            // kept. For example, midnight on the first day of year 1 plus one second is stored as
            // "10000000".
            return new WcfEventLog
            {
                Action = LogActions.ParametersBadgeFormattingSet, EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId, ParentSourceID = EventLog.ROOT_LOCATION_ID, Data = formatTimeStamp.Ticks.ToString()
            };
        }

        /// <summary>
        /// Record an event for a ToolBox badge formatting clear.
        /// </summary>
        /// <param name="eventTime">The time of the event</param>
        /// <param name="employeeId">The ID of the employee who originated the event</param>
        /// <param name="formatTimeStamp">the time that badge formatting was cleared</param>
        public static WcfEventLog BadgeFormattingCleared(DateTime? eventTime, int employeeId, DateTime formatTimeStamp)
        {
            // This stores the tick count the same way as BadgeFormattingSet, so any reader of
            // either action can parse the field the same way. Only the action tells a set from a
            // clear.
            return new WcfEventLog
            {
                Action = LogActions.ParametersBadgeFormattingCleared, EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId, ParentSourceID = EventLog.ROOT_LOCATION_ID, Data = formatTimeStamp.Ticks.ToString()
            };
        }

		/// <summary>
		/// Record an event for enabling or disabling cameras on an AnyCart.
		/// </summary>
		/// <param name="deviceInfo">The device for which the log should be populated.</param>
		/// <param name="isEnabled">The status of the cameras as a result of this change.</param>
		/// <param name="eventTime">The time of the event. Will default to UtcNow of the current system</param>
		public static WcfEventLog CamerasEnabledChanged(EventLogInfo deviceInfo, bool isEnabled, DateTime? eventTime = null)
		{
			// The action alone carries the new state: true gives SecurityCamerasEnabled, false gives
			// SecurityCamerasDisabled. No data string is passed, so the record holds no old or new value.
			return deviceInfo.CreateEventLogDevice(isEnabled ? LogActions.SecurityCamerasEnabled : LogActions.SecurityCamerasDisabled, eventTime);
		}
	}
}
