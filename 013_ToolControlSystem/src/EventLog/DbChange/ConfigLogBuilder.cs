/*
 * Builds audit-log records, as WcfEventLog objects, for changes to configuration settings, one
 * static factory per setting. Every factory fills the same core fields: the action code, the event
 * time (the current UTC time when none is given), the acting employee, the location and its parent
 * location. On/off settings encode the new state in the choice of action, and valued settings pass
 * old and new text through EventLog.FormatDataFieldForChange into Data. Flag and behavior changes
 * return a list with one record per changed aspect. No state is shared, and nothing is stored or
 * sent here; callers get the records back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.EventLog.DbChange
{
    /// <summary>
    /// Stateless helpers, so any method can be called in any order and from any thread. Each call
    /// builds new records and nothing is cached.
    /// </summary>
    public static class ConfigLogBuilder
    {
        /// <summary>
        /// Logs the full new set of excluded badge-scan sources, not a difference from the old set,
        /// as a localized comma-separated list in Data.
        /// </summary>
        public static WcfEventLog ExcludedUserScanSourcesChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            List<UserScanSources> newScanSources
            )
        {
            // Looks up the display text under the resource key "UserScanSources_<value name>" in
            // the current UI culture. For a value named Keypad the key is
            // "UserScanSources_Keypad". ResourceManager.GetString returns null for a missing key,
            // and string.Join then writes that element as empty text.
            string GetEnumString(UserScanSources scanSrc) => EnumStrings.ResourceManager.GetString($"{nameof(UserScanSources)}_{scanSrc}", CultureInfo.CurrentCulture);
            // Keeps the caller's order and any duplicates. With two sources the output reads like
            // "Keypad, Reader" in their localized forms.
            string EnumStringsJoined(IEnumerable<UserScanSources> scanSources) => string.Join(", ", scanSources.Select(GetEnumString));

            // The null-conditional Count check is false both for a null list and for an empty one.
            // Either case falls through to EventLog.EMPTY_SYMBOL, so Data is always set.
            return new WcfEventLog()
            {
                Action = LogActions.ExcludedFromEmployeeBadgeScanChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
                Data = newScanSources?.Count > 0 ? EnumStringsJoined(newScanSources) : EventLog.EMPTY_SYMBOL
            };
        }

        /// <summary>
        /// Records a change of the local file server both by id and by path. DataType tells readers
        /// of the log that DataIDWas and DataIDIs refer to local file servers. This is the only
        /// builder in this class that fills DataType or the DataID fields.
        /// </summary>
        public static WcfEventLog LocalFileServerChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            int? localFileServerIdWas,
            int? localFileServerIdIs,
            string localFileServerPathWas,
            string localFileServerPathIs
        )
        {
            // The ids go in unchanged, so a null before or after id stays null in the record. Only
            // the paths are formatted into Data.
            return new WcfEventLog()
            {
                Action = LogActions.DeviceLocalFileServerChange,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
                DataType = EventLogDataTypes.LocalFileServers,
                DataIDWas = localFileServerIdWas,
                DataIDIs = localFileServerIdIs,
                Data = EventLog.FormatDataFieldForChange(localFileServerPathWas, localFileServerPathIs)
            };
        }

        /// <summary>
        /// On/off toggle: the new value alone picks the enabled or disabled action, and Data stays
        /// unset because the action already says what changed.
        /// </summary>
        public static WcfEventLog ArchiveImageOpenSavedChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            bool newValue
        )
        {
            // Passing null for eventTime stamps the record at the moment of the call, in UTC
            // rather than local time.
            return new WcfEventLog()
            {
                Action = newValue ? LogActions.ConfigArchiveImageOpenSavedEnabled : LogActions.ConfigArchiveImageOpenSavedDisabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId
            };
        }

        /// <summary>
        /// Same toggle pattern as the open-image setting above, with its own pair of action codes
        /// for the closed-image setting.
        /// </summary>
        public static WcfEventLog ArchiveImageClosedSavedChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            bool newValue
        )
        {
            return new WcfEventLog()
            {
                Action = newValue ? LogActions.ConfigArchiveImageClosedSavedEnabled : LogActions.ConfigArchiveImageClosedSavedDisabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId
            };
        }

        /// <summary>
        /// Toggle for the employee-signature requirement. true maps to the Enabled action and false
        /// to the Disabled action.
        /// </summary>
        public static WcfEventLog RequireEmployeeSignatureChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            bool newValue
        )
        {
            return new WcfEventLog()
            {
                Action = newValue ? LogActions.ConfigRequireEmployeeSignatureEnabled : LogActions.ConfigRequireEmployeeSignatureDisabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId
            };
        }

        /// <summary>
        /// Toggle for the prompt about returning another person's tool, built the same way as the
        /// other toggles.
        /// </summary>
        public static WcfEventLog ReturnOthersToolPromptChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            bool newValue
        )
        {
            return new WcfEventLog()
            {
                Action = newValue ? LogActions.ConfigReturnOthersToolPromptEnabled : LogActions.ConfigReturnOthersToolPromptDisabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId
            };
        }

        /// <summary>
        /// Records both timeout values as text via int.ToString, so Data holds bare numbers with no
        /// unit.
        /// </summary>
        public static WcfEventLog InactivityTimeoutChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            int timeoutWas,
            int timeoutIs
        )
        {
            // With timeoutWas 60 and timeoutIs 120, the strings "60" and "120" go into
            // FormatDataFieldForChange in that order, old first.
            return new WcfEventLog()
            {
                Action = LogActions.InactivityTimeoutChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
                Data = EventLog.FormatDataFieldForChange(timeoutWas.ToString(), timeoutIs.ToString())
            };
        }

        /// <summary>
        /// Same shape as InactivityTimeoutChanged but under the keyless-entry action code. The two
        /// must keep distinct actions so their entries can be told apart.
        /// </summary>
        public static WcfEventLog KeylessEntryInactivityTimeoutChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            int timeoutWas,
            int timeoutIs
        )
        {
            return new WcfEventLog()
            {
                Action = LogActions.KeylessEntryInactivityTimeoutChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
                Data = EventLog.FormatDataFieldForChange(timeoutWas.ToString(), timeoutIs.ToString())
            };
        }

        /// <summary>
        /// Records a new timeout value for the active drawer-open behavior. The behavior only
        /// selects which action code is used.
        /// </summary>
        public static WcfEventLog DrawerOpenTimeoutChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            int timeoutWas,
            int timeoutIs,
            DrawerOpenTimeoutBehavior behavior
        )
        {
            // Only AudioWarning gets the audio-warning action. Every other behavior value,
            // Disabled included, is logged under the lock-box action.
            return new WcfEventLog()
            {
                Action = behavior == DrawerOpenTimeoutBehavior.AudioWarning ? LogActions.DrawerOpenTimeoutAudioWarningChanged : LogActions.DrawerOpenTimeoutLockBoxChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
                Data = EventLog.FormatDataFieldForChange(timeoutWas.ToString(), timeoutIs.ToString())
            };
        }

        /// <summary>
        /// Crib session timeout change. The old and new numbers are formatted into Data just as in
        /// the other timeout builders.
        /// </summary>
        public static WcfEventLog CribSessionTimeoutChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            int timeoutWas,
            int timeoutIs
        )
        {
            return new WcfEventLog()
            {
                Action = LogActions.CribSessionTimeoutChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
                Data = EventLog.FormatDataFieldForChange(timeoutWas.ToString(), timeoutIs.ToString())
            };
        }

        /// <summary>
        /// Admin session timeout change, built the same way under its own action code.
        /// </summary>
        public static WcfEventLog AdminSessionTimeoutChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            int timeoutWas,
            int timeoutIs
        )
        {
            return new WcfEventLog()
            {
                Action = LogActions.AdminSessionTimeoutChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
                Data = EventLog.FormatDataFieldForChange(timeoutWas.ToString(), timeoutIs.ToString())
            };
        }

        /// <summary>
        /// Portal session timeout change, built the same way under its own action code.
        /// </summary>
        public static WcfEventLog PortalSessionTimeoutChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            int timeoutWas,
            int timeoutIs
        )
        {
            return new WcfEventLog()
            {
                Action = LogActions.PortalSessionTimeoutChanged,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
                Data = EventLog.FormatDataFieldForChange(timeoutWas.ToString(), timeoutIs.ToString())
            };
        }

        /// <summary>
        /// Turns a switch of the drawer-open behavior into zero, one or two records: a disable
        /// record for the old behavior, then an enable record for the new one. Switching
        /// AudioWarning to a lock-box behavior with timeout 30 yields AudioWarningDisabled followed
        /// by LockBoxEnabled with Data "30". Disabled to Disabled yields an empty list. Old and new
        /// are not compared, so an unchanged non-Disabled behavior still yields a disable record
        /// and an enable record.
        /// </summary>
        public static List<WcfEventLog> DrawerOpenTimeoutBehaviorChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            DrawerOpenTimeoutBehavior oldValue,
            DrawerOpenTimeoutBehavior newValue,
            int newTimeoutValue
        )
        {
            // When eventTime is null, each record calls DateTime.UtcNow separately, so the two
            // records in one list can differ by a few ticks.
            var logs = new List<WcfEventLog>();

            // The disable record is added before the enable record, so the list reads in the order
            // the change took place.
            switch (oldValue)
            {
                // Nothing was active before, so there is nothing to log as turned off.
                case DrawerOpenTimeoutBehavior.Disabled:
                    break;
                case DrawerOpenTimeoutBehavior.AudioWarning:
                    logs.Add(new WcfEventLog()
                    {
                        Action = LogActions.DrawerOpenTimeoutAudioWarningDisabled,
                        EventTime = eventTime ?? DateTime.UtcNow,
                        EmployeeId = employeeId,
                        LocationSourceID = locationId,
                        ParentSourceID = parentLocationId
                    });
                    break;
                // Any value that is neither Disabled nor AudioWarning counts as the lock-box
                // behavior, including values added to the enum later.
                default:
                    // Disable records carry no Data, since the old timeout is not passed in.
                    logs.Add(new WcfEventLog()
                    {
                        Action = LogActions.DrawerOpenTimeoutLockBoxDisabled,
                        EventTime = eventTime ?? DateTime.UtcNow,
                        EmployeeId = employeeId,
                        LocationSourceID = locationId,
                        ParentSourceID = parentLocationId
                    });
                    break;
            }

            // The new behavior is handled by a separate switch, so its record comes out whatever
            // the old behavior was.
            switch (newValue)
            {
                case DrawerOpenTimeoutBehavior.Disabled:
                    break;
                case DrawerOpenTimeoutBehavior.AudioWarning:
                    // The enable record stores the new timeout as a plain number string, not as an
                    // old/new pair through FormatDataFieldForChange.
                    logs.Add(new WcfEventLog()
                    {
                        Action = LogActions.DrawerOpenTimeoutAudioWarningEnabled,
                        EventTime = eventTime ?? DateTime.UtcNow,
                        EmployeeId = employeeId,
                        LocationSourceID = locationId,
                        ParentSourceID = parentLocationId,
                        Data = newTimeoutValue.ToString()
                    });
                    break;
                // As in the first switch, every non-Disabled, non-AudioWarning value is logged as
                // a lock-box behavior.
                default:
                    logs.Add(new WcfEventLog()
                    {
                        Action = LogActions.DrawerOpenTimeoutLockBoxEnabled,
                        EventTime = eventTime ?? DateTime.UtcNow,
                        EmployeeId = employeeId,
                        LocationSourceID = locationId,
                        ParentSourceID = parentLocationId,
                        Data = newTimeoutValue.ToString()
                    });
                    break;
            }

            return logs;
        }

        /// <summary>
        /// Boolean form of the lock-box drawer setting. It writes the same LockBoxEnabled and
        /// LockBoxDisabled actions as the behavior switch, but without the timeout in Data.
        /// </summary>
        public static WcfEventLog DrawerOpenLegacyChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            bool newValue
        )
        {
            return new WcfEventLog()
            {
                Action = newValue ? LogActions.DrawerOpenTimeoutLockBoxEnabled : LogActions.DrawerOpenTimeoutLockBoxDisabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId
            };
        }

        /// <summary>
        /// Toggle for forcing completion of a drawer-open, logged as an Enabled or Disabled action
        /// with no Data.
        /// </summary>
        public static WcfEventLog CompleteDrawerOpenForceChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            bool newValue
        )
        {
            return new WcfEventLog()
            {
                Action = newValue ? LogActions.ConfigCompleteDrawerOpenForceEnabled : LogActions.ConfigCompleteDrawerOpenForceDisabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
            };
        }

        /// <summary>
        /// Toggle for allowing work-order entry. The action names follow the
        /// Config&lt;Setting&gt;Enabled and Config&lt;Setting&gt;Disabled pattern.
        /// </summary>
        public static WcfEventLog WorkOrderEntryEnabledChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            bool newValue
        )
        {
            return new WcfEventLog()
            {
                Action = newValue ? LogActions.ConfigWorkOrderEntryEnabledEnabled : LogActions.ConfigWorkOrderEntryEnabledDisabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
            };
        }

        /// <summary>
        /// Language change. Both names are passed through as given, so their format depends on the
        /// caller. A null name goes to FormatDataFieldForChange unchanged.
        /// </summary>
        public static WcfEventLog LanguageChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            string languageWas,
            string languageIs
        )
        {
            return new WcfEventLog()
            {
                Action = LogActions.BoxLanguageChange,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
                Data = EventLog.FormatDataFieldForChange(languageWas, languageIs)
            };
        }

        /// <summary>
        /// Toggle for requiring a second badge on verify, logged with no Data.
        /// </summary>
        public static WcfEventLog VerifyRequires2ndBadgeChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            bool newValue
        )
        {
            return new WcfEventLog()
            {
                Action = newValue ? LogActions.ConfigVerifyRequires2ndBadgeEnabled : LogActions.ConfigVerifyRequires2ndBadgeDisabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
            };
        }

        /// <summary>
        /// Audio alert level change. It records the level names as text rather than numeric levels.
        /// </summary>
        public static WcfEventLog AudioAlertLevelChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            string audioAlertNameWas,
            string audioAlertNameIs
        )
        {
            return new WcfEventLog()
            {
                Action = LogActions.BoxAudioAlertLevelChange,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
                Data = EventLog.FormatDataFieldForChange(audioAlertNameWas, audioAlertNameIs)
            };
        }

        /// <summary>
        /// Archive image quality change. It records the quality names as the caller supplies them.
        /// </summary>
        public static WcfEventLog ArchiveImageQualityChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            string archiveImageQualityWas,
            string archiveImageQualityIs
        )
        {
            return new WcfEventLog()
            {
                Action = LogActions.BoxImageQualityChange,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
                Data = EventLog.FormatDataFieldForChange(archiveImageQualityWas, archiveImageQualityIs)
            };
        }

        /// <summary>
        /// Only whether newValue is nonzero decides the action: 30 gives LogOutWarningEnabled and 0
        /// gives LogOutWarningDisabled. No Data is set, so the number itself does not appear in the
        /// record.
        /// </summary>
        public static WcfEventLog LogOutAlertWarningChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            int oldValue,
            int newValue
        )
        {
            return new WcfEventLog()
            {
                Action = newValue != 0 ? LogActions.LogOutWarningEnabled : LogActions.LogOutWarningDisabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
            };
        }

        /// <summary>
        /// Issued-tool lockout change. The old and new settings arrive as text and are formatted
        /// into Data.
        /// </summary>
        public static WcfEventLog IssuedToolLockOutChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            string lockoutWas,
            string lockoutIs
            )
        {
            return new WcfEventLog()
            {
                Action = LogActions.ConfigIssuedToolLockOutChange,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
                Data = EventLog.FormatDataFieldForChange(lockoutWas, lockoutIs)
            };
        }

        /// <summary>
        /// Toggle for completing a crib session on badge scan. This one uses action names without
        /// the Config prefix.
        /// </summary>
        public static WcfEventLog CompleteCribSessionOnBadgeScanChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            bool newValue
            )
        {
            return new WcfEventLog()
            {
                Action = newValue ? LogActions.CompleteCribSessionOnBadgeScanEnabled : LogActions.CompleteCribSessionOnBadgeScanDisabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
            };
        }

        /// <summary>
        /// Toggle for requiring inspection of the kit location, logged as an Enabled or Disabled
        /// action.
        /// </summary>
        public static WcfEventLog RequireKitLocationInspectionChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            bool newValue
            )
        {
            return new WcfEventLog()
            {
                Action = newValue ? LogActions.RequireKitLocationInspectionEnabled : LogActions.RequireKitLocationInspectionDisabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
            };
        }

        /// <summary>
        /// Work-location prompt change. The option texts go into Data in old, new order.
        /// </summary>
        public static WcfEventLog WorkLocationPromptOptionChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            string oldValue,
            string newValue
            )
        {
            return new WcfEventLog()
            {
                Action = LogActions.WorkLocationPromptOptionChange,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
                Data = EventLog.FormatDataFieldForChange(oldValue, newValue)
            };
        }

        /// <summary>
        /// Toggle for tool-crib sessions without an attendant.
        /// </summary>
        public static WcfEventLog ToolCribNoAttendantSessionsChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            bool newValue
            )
        {
            return new WcfEventLog()
            {
                Action = newValue ? LogActions.ToolCribNoAttendantSessionsEnabled : LogActions.ToolCribNoAttendantSessionsDisabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
            };
        }

        /// <summary>
        /// Toggle for multi-select return at a locker hub.
        /// </summary>
        public static WcfEventLog LockerHubAllowMultiSelectReturnChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            bool newValue
            )
        {
            return new WcfEventLog()
            {
                Action = newValue ? LogActions.LockerHubAllowMultiSelectReturnEnabled : LogActions.LockerHubAllowMultiSelectReturnDisabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
            };
        }

        /// <summary>
        /// Compares four tool-scan action flags and emits one record for each flag whose state
        /// differs. Was = ToolCrib_TransferTool and Is = LockerHub_ReturnTool yields
        /// [ToolCrib_TransferTool_Disabled, LockerHub_ReturnTool_Enabled]. Equal inputs yield an
        /// empty list, and any other bits in the values are ignored.
        /// </summary>
        public static List<WcfEventLog> ToolScanActionsChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            ToolScanActionOptions optionsWas,
            ToolScanActionOptions optionsIs
            )
        {
            // The list is filled through the local function below, which captures it together with
            // the time, employee and location parameters.
            var logs = new List<WcfEventLog>();

            // Adds a record only when the flag's state differs between old and new. The new state
            // then picks the enable or disable action.
            void CheckFlag(
                ToolScanActionOptions option,
                LogActions enableAction,
                LogActions disableAction
                )
            {
                // Comparing the two HasFlag results, rather than checking only the new value,
                // keeps unchanged flags out of the log.
                if (optionsWas.HasFlag(option) != optionsIs.HasFlag(option))
                {
                    logs.Add(new WcfEventLog()
                    {
                        Action = optionsIs.HasFlag(option) ? enableAction : disableAction,
                        EventTime = eventTime ?? DateTime.UtcNow,
                        EmployeeId = employeeId,
                        LocationSourceID = locationId,
                        ParentSourceID = parentLocationId,
                    });
                }
            }

            // The order of these calls fixes the order of records in the returned list. A new flag
            // needs its own call here, or its changes go unlogged.
            CheckFlag(ToolScanActionOptions.ToolCrib_TransferTool, LogActions.ToolScanActionOptions_ToolCrib_TransferTool_Enabled, LogActions.ToolScanActionOptions_ToolCrib_TransferTool_Disabled);
            CheckFlag(ToolScanActionOptions.LockerHub_ReturnTool, LogActions.ToolScanActionOptions_LockerHub_ReturnTool_Enabled, LogActions.ToolScanActionOptions_LockerHub_ReturnTool_Disabled);
            CheckFlag(ToolScanActionOptions.LockerHub_IssueTool, LogActions.ToolScanActionOptions_LockerHub_IssueTool_Enabled, LogActions.ToolScanActionOptions_LockerHub_IssueTool_Disabled);
            CheckFlag(ToolScanActionOptions.LockerHub_TransferTool, LogActions.ToolScanActionOptions_LockerHub_TransferTool_Enabled, LogActions.ToolScanActionOptions_LockerHub_TransferTool_Disabled);

            return logs;
        }

        /// <summary>
        /// Same per-flag comparison as ToolScanActionsChanged, over the two tag-scan confirmation
        /// flags. It yields zero, one or two records.
        /// </summary>
        public static List<WcfEventLog> ToolConfirmsChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            ToolConfirmOptions optionsWas,
            ToolConfirmOptions optionsIs
            )
        {
            // Filled only through CheckFlag, so the list stays empty when neither confirmation
            // flag changed.
            var logs = new List<WcfEventLog>();

            void CheckFlag(
                ToolConfirmOptions option,
                LogActions enableAction,
                LogActions disableAction
                )
            {
                if (optionsWas.HasFlag(option) != optionsIs.HasFlag(option))
                {
                    logs.Add(new WcfEventLog()
                    {
                        Action = optionsIs.HasFlag(option) ? enableAction : disableAction,
                        EventTime = eventTime ?? DateTime.UtcNow,
                        EmployeeId = employeeId,
                        LocationSourceID = locationId,
                        ParentSourceID = parentLocationId,
                    });
                }
            }

            // Return-scan is checked before issue-scan, and that order is kept in the output.
            CheckFlag(ToolConfirmOptions.LockerHub_ReturnTagScan, LogActions.ToolConfirmOptions_LockerHub_ReturnTagScan_Enabled, LogActions.ToolConfirmOptions_LockerHub_ReturnTagScan_Disabled);
            CheckFlag(ToolConfirmOptions.LockerHub_IssueTagScan, LogActions.ToolConfirmOptions_LockerHub_IssueTagScan_Enabled, LogActions.ToolConfirmOptions_LockerHub_IssueTagScan_Disabled);

            return logs;
        }

        /// <summary>
        /// Logs the weekly reboot slot as readable text. Both the old and the new minute values are
        /// converted before FormatDataFieldForChange combines them.
        /// </summary>
        public static WcfEventLog RebootDayTimeMinutesChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            int? rebootDayTimeMinutesWas,
            int? rebootDayTimeMinutesIs
            )
        {
            // Converts a reboot minute value into "day @ time" text in the current culture. When
            // WcfConfig.RebootMinutesToDayTime reports no day, it returns EventLog.EMPTY_SYMBOL.
            string GetDayTimeString(int? rebootDayTimeMinutes)
            {
                var (rebootDayIdx, rebootTime) = WcfConfig.RebootMinutesToDayTime(rebootDayTimeMinutes);

                // Only the day index is checked. The time part is read only when a day is present.
                if (rebootDayIdx.HasValue)
                {
                    // AbbreviatedDayNames has seven entries starting with Sunday, so the index
                    // must lie in 0–6 or the lookup throws. In en-US, index 1 gives "Mon".
                    string day = CultureInfo.CurrentCulture.DateTimeFormat.AbbreviatedDayNames[rebootDayIdx.Value];
                    // The year-1 date is only a carrier so that ToShortTimeString applies the
                    // culture's time format. 14:30 becomes "2:30 PM" in en-US, so the whole string
                    // reads "Mon @ 2:30 PM". Hours outside 0–23 or minutes outside 0–59 make the
                    // DateTime constructor throw.
                    string time = new DateTime(1, 1, 1, rebootTime.Hours, rebootTime.Minutes, 0).ToShortTimeString();

                    return $"{day} @ {time}";
                }

                return EventLog.EMPTY_SYMBOL;
            }

            // Both strings are computed while the record is built, so a failing conversion throws
            // before any record is returned.
            return new WcfEventLog()
            {
                Action = LogActions.RebootDayTimeMinutesChange,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
                Data = EventLog.FormatDataFieldForChange(GetDayTimeString(rebootDayTimeMinutesWas), GetDayTimeString(rebootDayTimeMinutesIs)),
            };
        }

        /// <summary>
        /// Work-order entry UI option change. The old and new option texts go into Data.
        /// </summary>
        public static WcfEventLog WorkOrderUiOptionChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            string oldValue,
            string newValue
            )
        {
            return new WcfEventLog()
            {
                Action = LogActions.WorkOrderEntryUiOptionsChange,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
                Data = EventLog.FormatDataFieldForChange(oldValue, newValue)
            };
        }

        /// <summary>
        /// Toggle for the ZoomId setting, following the Config&lt;Setting&gt;Enabled and
        /// Config&lt;Setting&gt;Disabled naming.
        /// </summary>
        public static WcfEventLog ZoomIdEnabledChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            bool newValue
            )
        {
            return new WcfEventLog()
            {
                Action = newValue ? LogActions.ConfigZoomIdEnabledEnabled : LogActions.ConfigZoomIdEnabledDisabled,
                EventTime = eventTime ?? DateTime.UtcNow,
                EmployeeId = employeeId,
                LocationSourceID = locationId,
                ParentSourceID = parentLocationId,
            };
        }

        /// <summary>
        /// Per-flag comparison for the tambour image modes BeforeSingle and AfterSingle. It returns
        /// one record per mode whose state changed.
        /// </summary>
        public static List<WcfEventLog> TambourImageChanged(
            DateTime? eventTime,
            int employeeId,
            int locationId,
            int parentLocationId,
            TambourImageModes optionsWas,
            TambourImageModes optionsIs
            )
        {
            // Empty unless at least one of the two modes changed between old and new.
            var logs = new List<WcfEventLog>();

            void CheckFlag(
                TambourImageModes option,
                LogActions enableAction,
                LogActions disableAction
                )
            {
                if (optionsWas.HasFlag(option) != optionsIs.HasFlag(option))
                {
                    logs.Add(new WcfEventLog()
                    {
                        Action = optionsIs.HasFlag(option) ? enableAction : disableAction,
                        EventTime = eventTime ?? DateTime.UtcNow,
                        EmployeeId = employeeId,
                        LocationSourceID = locationId,
                        ParentSourceID = parentLocationId,
                    });
                }
            }

            // BeforeSingle is checked first, so its record comes before any AfterSingle record.
            CheckFlag(TambourImageModes.BeforeSingle, LogActions.TambourImage_BeforeSingle_Enabled, LogActions.TambourImage_BeforeSingle_Disabled);
            CheckFlag(TambourImageModes.AfterSingle, LogActions.TambourImage_AfterSingle_Enabled, LogActions.TambourImage_AfterSingle_Disabled);

            return logs;
        }
    }
}
