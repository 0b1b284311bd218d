/*
 * Compares updated service parameters with the stored ones and returns one event-log entry per
 * detected change. A null old record is replaced by a default instance. A null old sub-section is
 * also replaced by a default, so each comparison has something to diff against, and these
 * replacements are written onto the old object the caller passed in. Sections and nullable fields
 * that are null in the update are skipped, so an update logs only what it supplies. The SMTP
 * password is never compared: a non-blank smtpPassword argument by itself records a password
 * change.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.EventLog;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace Database.ChangeLogging
{
    public static class ServiceParametersChangeLogger
    {
        public static List<WcfEventLog> LogChanges(this WcfServiceParameters update, string smtpPassword, WcfServiceParameters old, LogInfo info)
        {
            var events = new List<WcfEventLog>();

            // With no stored record, every supplied value is compared against defaults, so a first
            // save logs each value that differs from the default.
            if (old == null)
            {
                old = new WcfServiceParameters();
            }

            if (update.DeviceServiceParams != null)
            {
                if (old.DeviceServiceParams == null)
                {
                    old.DeviceServiceParams = new DeviceServiceLockoutParameters();
                }

                // An access change is logged without its old or new values.
                if (update.DeviceServiceParams.Access != old.DeviceServiceParams.Access)
                {
                    events.Add(ParameterLogBuilder.DeviceServiceAccessChanged(info.LogTime, info.EmployeeId));
                }
                if (update.DeviceServiceParams.AllowedAttempts != old.DeviceServiceParams.AllowedAttempts)
                {
                    events.Add(ParameterLogBuilder.DeviceServiceLockoutAttemptsChanged(info.LogTime , info.EmployeeId , old.DeviceServiceParams.AllowedAttempts.ToString() , update.DeviceServiceParams.AllowedAttempts.ToString()));
                }
                // Any new Enabled value other than true is logged as a lockout disable.
                if (update.DeviceServiceParams.Enabled != old.DeviceServiceParams.Enabled)
                {
                    if (update.DeviceServiceParams.Enabled == true)
                    {
                        events.Add(ParameterLogBuilder.DeviceServiceLockoutEnabled(info.LogTime, info.EmployeeId));
                    }
                    else
                    {
                        events.Add(ParameterLogBuilder.DeviceServiceLockoutDisabled(info.LogTime, info.EmployeeId));
                    }
                }
                if (update.DeviceServiceParams.LockoutDuration != old.DeviceServiceParams.LockoutDuration)
                {
                    events.Add(ParameterLogBuilder.LockoutDurationChanged(info.LogTime, info.EmployeeId, old.DeviceServiceParams.LockoutDuration.ToString(), update.DeviceServiceParams.LockoutDuration.ToString()));
                }
            }

            if (update.SmtpParams != null)
            {
                if(old.SmtpParams == null)
                {
                    old.SmtpParams = new SmtpParameters();
                }

                if (update.SmtpParams.FromAddress != old.SmtpParams.FromAddress)
                {
                    events.Add(ParameterLogBuilder.SMTPFromAddressChanged(info.LogTime, info.EmployeeId, old.SmtpParams.FromAddress, update.SmtpParams.FromAddress));
                }
                if (update.SmtpParams.FromName != old.SmtpParams.FromName)
                {
                    events.Add(ParameterLogBuilder.SMTPFromNameChanged(info.LogTime, info.EmployeeId, old.SmtpParams.FromName, update.SmtpParams.FromName));
                }
                // Host name and port share one entry that carries both old and new values of each,
                // so a port-only change still logs a host change.
                if (update.SmtpParams.HostName != old.SmtpParams.HostName || update.SmtpParams.HostPort != old.SmtpParams.HostPort)
                {
                    events.Add(ParameterLogBuilder.SMTPHostChanged(info.LogTime, info.EmployeeId, old.SmtpParams.HostName, old.SmtpParams.HostPort, update.SmtpParams.HostName, update.SmtpParams.HostPort));
                }
                // The password entry depends only on the argument, and it sits inside the
                // SmtpParams block. A password passed with an update whose SmtpParams is null is
                // therefore not logged.
                if (!string.IsNullOrWhiteSpace(smtpPassword))
                {
                    events.Add(ParameterLogBuilder.SMTPPasswordChanged(info.LogTime, info.EmployeeId));
                }
                if (update.SmtpParams.UserName != old.SmtpParams.UserName)
                {
                    events.Add(ParameterLogBuilder.SMTPUsernameChanged(info.LogTime, info.EmployeeId, old.SmtpParams.UserName, update.SmtpParams.UserName));
                }
                if (update.SmtpParams.UseSsl != old.SmtpParams.UseSsl)
                {
                    // Only the previous UseSsl value is passed to the entry.
                    events.Add(ParameterLogBuilder.SMTPUseSslChanged(info.LogTime, info.EmployeeId, old.SmtpParams.UseSsl));
                }
            }

            if (update.AuthenticationParams != null)
            {
                // As with the Device and Smtp sections, a missing old.AuthenticationParams is
                // replaced by a default instance.
                if (old.AuthenticationParams == null)
                {
                    old.AuthenticationParams = new AuthenticationParameters();
                }
                if (update.AuthenticationParams.Mode != old.AuthenticationParams.Mode)
                {
                    events.Add(ParameterLogBuilder.AuthenticationModeChanged(info.LogTime, info.EmployeeId, old.AuthenticationParams.Mode.ToString(), update.AuthenticationParams.Mode.ToString()));
                }
                // A null update.UserDomains logs no domain changes. Otherwise the domains are
                // diffed with Except, which yields distinct values: removals are logged first,
                // then additions. For example, old {a, b} and new {b, c} log a deleted and c
                // added.
                if (update.AuthenticationParams.UserDomains != null)
                {
                    if (old.AuthenticationParams.UserDomains != null)
                    {
                        foreach (var domain in old.AuthenticationParams.UserDomains.Except(update.AuthenticationParams.UserDomains))
                        {
                            events.Add(UserDomainLogBuilder.Deleted(info.LogTime, info.EmployeeId, domain));
                        }
                        foreach (var domain in update.AuthenticationParams.UserDomains.Except(old.AuthenticationParams.UserDomains))
                        {
                            events.Add(UserDomainLogBuilder.Added(info.LogTime, info.EmployeeId, domain));
                        }
                    }
                    else
                    {
                        // With no old domain list, every listed domain is logged as added, once
                        // per occurrence in the update.
                        foreach (var domain in update.AuthenticationParams.UserDomains)
                        {
                            events.Add(UserDomainLogBuilder.Added(info.LogTime, info.EmployeeId, domain));
                        }
                    }
                }
            }

            // A null banner means the update does not supply one. An empty banner counts as
            // disabled, a previously empty or null banner counts as enabled, and any other
            // difference is logged as a change carrying the new text.
            if (update.DeviceBanner != null && update.DeviceBanner != old.DeviceBanner)
            {
                if(string.IsNullOrEmpty(update.DeviceBanner))
                {
                    events.Add(ParameterLogBuilder.DeviceBannerDisabled(info.LogTime, info.EmployeeId, old.DeviceBanner));
                }
                else if (string.IsNullOrEmpty(old.DeviceBanner))
                {
                    events.Add(ParameterLogBuilder.DeviceBannerEnabled(info.LogTime, info.EmployeeId, update.DeviceBanner));
                }
                else
                {
                    events.Add(ParameterLogBuilder.DeviceBannerChanged(info.LogTime, info.EmployeeId, update.DeviceBanner));
                }
            }
            // A missing old font size is compared and logged as the validator default, so setting
            // exactly the default when none was stored logs nothing.
            if (update.DeviceBannerFontSize != null && update.DeviceBannerFontSize != (old.DeviceBannerFontSize ?? Validators.WcfServiceParametersValidator.DEVICE_BANNER_FONT_SIZE_DEFAULT))
            {
                events.Add(ParameterLogBuilder.DeviceBannerFontSizeChanged(info.LogTime, info.EmployeeId, old.DeviceBannerFontSize ?? Validators.WcfServiceParametersValidator.DEVICE_BANNER_FONT_SIZE_DEFAULT, (int)update.DeviceBannerFontSize));
            }
            if (update.DeviceBatteryControlShutdownDelaySeconds != null && update.DeviceBatteryControlShutdownDelaySeconds != old.DeviceBatteryControlShutdownDelaySeconds)
            {
                // The comparison uses the raw nullable old delay, while the logged old value falls
                // back to 0. With no stored delay, any supplied value, including 0, therefore logs
                // a change from 0.
                events.Add(ParameterLogBuilder.DeviceBatteryControlShutdownDelaySecondsChanged(info.LogTime, info.EmployeeId, old.DeviceBatteryControlShutdownDelaySeconds ?? 0, (int)update.DeviceBatteryControlShutdownDelaySeconds));
            }
            if (update.IssuedToolsPastDueTimeLength != null && update.IssuedToolsPastDueTimeLength != old.IssuedToolsPastDueTimeLength)
            {
                // Past-due length values are logged as text, with a missing old value shown as
                // "0".
                events.Add(ParameterLogBuilder.IssuedToolsPastDueTimeLengthChanged(info.LogTime, info.EmployeeId, (old.IssuedToolsPastDueTimeLength ?? 0).ToString(), ((int)update.IssuedToolsPastDueTimeLength).ToString()));
            }
            if (update.MaintenanceDateLockout != null && update.MaintenanceDateLockout != old.MaintenanceDateLockout)
            {
                if (update.MaintenanceDateLockout == true)
                {
                    events.Add(ParameterLogBuilder.MaintenanceDateLockoutEnabled(info.LogTime, info.EmployeeId));
                }
                else
                {
                    events.Add(ParameterLogBuilder.MaintenanceDateLockoutDisabled(info.LogTime, info.EmployeeId));
                }
            }

            // Only the new auto-create setting is recorded in the entry.
            if (update.TrackingBagsAutoCreate != null && update.TrackingBagsAutoCreate != old.TrackingBagsAutoCreate)
            {
                events.Add(ParameterLogBuilder.TrackingBagAutoCreateChanged(info.LogTime, info.EmployeeId, (bool) update.TrackingBagsAutoCreate));
            }

			//Tool User Defined Field Titles
			if (update.UserDefinedFieldTitleTool01 != null && update.UserDefinedFieldTitleTool01 != old.UserDefinedFieldTitleTool01)
			{
				// Titles skip only null. An empty string that differs from the stored title is
				// still logged as a change.
				events.Add(ParameterLogBuilder.UserDefinedFieldTitle01Changed(info.LogTime, info.EmployeeId, old.UserDefinedFieldTitleTool01, update.UserDefinedFieldTitleTool01));
			}
			if (update.UserDefinedFieldTitleTool02 != null && update.UserDefinedFieldTitleTool02 != old.UserDefinedFieldTitleTool02)
			{
				events.Add(ParameterLogBuilder.UserDefinedFieldTitle02Changed(info.LogTime, info.EmployeeId, old.UserDefinedFieldTitleTool02, update.UserDefinedFieldTitleTool02));
			}
            // Display formatting strings follow the same rule: null means not supplied, and any
            // other difference logs both old and new values.
            if (update.ToolDisplayFormattingPrimary != null && update.ToolDisplayFormattingPrimary != old.ToolDisplayFormattingPrimary)
            {
                events.Add(ParameterLogBuilder.ToolDisplayFormattingPrimaryChanged(info.LogTime, info.EmployeeId, old.ToolDisplayFormattingPrimary, update.ToolDisplayFormattingPrimary));
            }
            if (update.ToolDisplayFormattingDetails != null && update.ToolDisplayFormattingDetails != old.ToolDisplayFormattingDetails)
            {
                events.Add(ParameterLogBuilder.ToolDisplayFormattingDetailsChanged(info.LogTime, info.EmployeeId, old.ToolDisplayFormattingDetails, update.ToolDisplayFormattingDetails));
            }

            //Badge Scanning Profiling
            if (update.BadgeScannerFormat != null)
            {
                // A missing old.BadgeScannerFormat is replaced by an inactive one.
                if (old.BadgeScannerFormat == null)
                {
                    old.BadgeScannerFormat = new WcfBadgeScannerFormat(null, null);
                }
                // Cleared and set are independent checks. An active format replaced by an active
                // one with a different ConfigFileTimeStamp logs both entries: cleared with the old
                // timestamp, then set with the new one. Deactivating logs only cleared, and
                // activating from inactive logs only set.
                if(old.BadgeScannerFormat.Active == true)
                {
                    if(update.BadgeScannerFormat.Active == false || update.BadgeScannerFormat.ConfigFileTimeStamp != old.BadgeScannerFormat.ConfigFileTimeStamp)
                    {
                        events.Add(ParameterLogBuilder.BadgeFormattingCleared(info.LogTime,info.EmployeeId, old.BadgeScannerFormat.ConfigFileTimeStamp));
                    }
                }
                if(update.BadgeScannerFormat.Active == true)
                {
                    if (old.BadgeScannerFormat.Active == false || update.BadgeScannerFormat.ConfigFileTimeStamp != old.BadgeScannerFormat.ConfigFileTimeStamp)
                    {
                        events.Add(ParameterLogBuilder.BadgeFormattingSet(info.LogTime, info.EmployeeId, update.BadgeScannerFormat.ConfigFileTimeStamp));
                    }
                }
            }

            return events;
        }
    }
}
