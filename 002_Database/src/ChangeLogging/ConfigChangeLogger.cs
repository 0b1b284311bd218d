/*
 * Builds the audit events for saving one location's config by comparing the updated config with
 * the stored one. A delete request stops early and produces at most one removal event. Otherwise,
 * each setting is checked in a fixed order, and one or more events are appended for each setting
 * that differs. When there is no stored config (`old` is null), every setting is treated as
 * changed, and the old value is filled in as EMPTY_SYMBOL, 0, null, None or Disabled, depending on
 * the setting's type. The only database access is a lookup of local file server paths through the
 * connection carried in `info`, and it happens only when the server id changed.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.Wcf;
using static ToolControlSystem.EventLog.EventLog;
using static ToolControlSystem.EventLog.DbChange.ConfigLogBuilder;
using static ToolControlSystem.EventLog.DbChange.LocationLogBuilder;
using ToolControlSystem.Enums;
using Database.Getters;

namespace Database.ChangeLogging
{
    /// <summary>
    /// Provides extension methods for the WcfConfig class to generate event log entries with the
    /// changes between the passed WcfConfig object and the old one.
    /// </summary>
    public static class ConfigChangeLogger
    {
        /// <summary>
        /// Returns a List of WcfEventLogs containing change events for each property on the config that changed
        /// compared to the old config.
        /// </summary>
        /// <param name="update">The updated config whose changes that will be logged as events.</param>
        /// <param name="old">The presumed unchanged config whose value will be compared to for changes.</param>
        /// <param name="info">Log info of the user triggering the change.</param>
        /// <param name="locationId">Location for the log.</param>
        /// <param name="parentLocationId">The the parent location of the location for the log.</param>
        /// <returns>A list of WcfEventLog entries with change event data.</returns>
        public static List<WcfEventLog> LogChanges(this WcfConfig update, WcfConfig old, LogInfo info,
            int locationId, int parentLocationId)
        {
            // Events are appended in the same order as the checks below, and callers receive them
            // in that order; if nothing differs, the list comes back empty.
            List<WcfEventLog> eventLogs = new List<WcfEventLog>();
            // A delete skips every property comparison. If `old` is null, nothing was stored, so
            // an empty list is returned instead of a removal event; note that this event uses the
            // update's own LocationId rather than the `locationId` argument.
            if (update.Delete)
            {
                if (old != null)
                {
                    eventLogs.Add(ConfigRemoved(info.LogTime, info.EmployeeId, update.LocationId, parentLocationId));
                }
                return eventLogs;
            }
            // A missing Options object and a missing exclusion list both become an empty list, so
            // a null list and an empty list compare as equal and log nothing.
            List<UserScanSources> updateExcludedScanSources = update.Options?.ExcludedFromEmployeeBadgeScan ??
                new List<UserScanSources>(0);
            List<UserScanSources> oldExcludedScanSources = old?.Options?.ExcludedFromEmployeeBadgeScan ??
                new List<UserScanSources>(0);
            // Except is a set difference taken in one direction only, so the Count check is what
            // catches removals. For example, old {A,B} and new {B,A} have equal counts and no
            // difference, so nothing is logged; old {A,B} and new {A,C} yield C; old {A,B} and new
            // {A} differ in count.
            if (old == null || updateExcludedScanSources.Count != oldExcludedScanSources.Count ||
                updateExcludedScanSources.Except(oldExcludedScanSources).Any())
            {
                // Only the new exclusion list is recorded; the previous list is not passed to the
                // event.
                eventLogs.Add(ExcludedUserScanSourcesChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId, updateExcludedScanSources));
            }
            // For on/off settings like this one, the event carries only the new value, so no
            // placeholder for the old value is needed on a first save.
            if (old == null || update.ArchiveImageCloseSaved != old.ArchiveImageCloseSaved)
            {
                eventLogs.Add(ArchiveImageClosedSavedChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId, update.ArchiveImageCloseSaved));
            }
            if (old == null || update.ArchiveImageOpenSaved != old.ArchiveImageOpenSaved)
            {
                eventLogs.Add(ArchiveImageOpenSavedChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId, update.ArchiveImageOpenSaved));
            }
            // For enum-like settings, both values go into the event as strings, and EMPTY_SYMBOL
            // stands in for the old value when no config was stored.
            if (old == null || update.ArchiveImageQuality != old.ArchiveImageQuality)
            {
                eventLogs.Add(ArchiveImageQualityChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId,
                    old == null ? EMPTY_SYMBOL : old.ArchiveImageQuality.ToString(),
                    update.ArchiveImageQuality.ToString()));
            }
            if (old == null || update.AudioAlertLevel != old.AudioAlertLevel)
            {
                eventLogs.Add(AudioAlertLevelChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId,
                    old == null ? EMPTY_SYMBOL : old.AudioAlertLevel.ToString(),
                    update.AudioAlertLevel.ToString()));
            }
            // For second-based timeouts, 0 stands in for the old value on a first save, so a new
            // config with a 30-second timeout logs 0 -> 30.
            if (old == null || old.InactivityTimeoutSeconds != update.InactivityTimeoutSeconds)
            {
                eventLogs.Add(InactivityTimeoutChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId,
                    old == null ? 0 : old.InactivityTimeoutSeconds, update.InactivityTimeoutSeconds));
            }
            if (old == null || old.KeylessEntryInactivityTimeoutSeconds != update.KeylessEntryInactivityTimeoutSeconds)
            {
                eventLogs.Add(KeylessEntryInactivityTimeoutChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId,
                    old == null ? 0 : old.KeylessEntryInactivityTimeoutSeconds, update.KeylessEntryInactivityTimeoutSeconds));
            }

            // log changes to drawer open timeout behavior
            DrawerOpenTimeoutBehavior oldBehavior = old == null ? DrawerOpenTimeoutBehavior.Disabled :
                old.DrawerOpenTimeoutSeconds.GetMode(old.LockAtDrawerOpenTimeout);
            // GetMode combines the seconds value with the lock flag into one behavior, so changing
            // either of them can change the mode compared below.
            DrawerOpenTimeoutBehavior newBehavior = update.DrawerOpenTimeoutSeconds.GetMode(update.LockAtDrawerOpenTimeout);
            // A first save reaches this branch only when the new mode differs from Disabled,
            // because the default old mode is Disabled. Otherwise the seconds branch below logs it.
            if (oldBehavior != newBehavior)
            {
                // This builder can return several events, hence AddRange. The new seconds value is
                // passed as well, so this branch also covers a seconds change that happens
                // together with a mode change, and the else branch then does not run.
                eventLogs.AddRange(DrawerOpenTimeoutBehaviorChanged(info.LogTime, info.EmployeeId, locationId,
                    parentLocationId, oldBehavior, newBehavior, update.DrawerOpenTimeoutSeconds));
            }
            else if (old == null || old.DrawerOpenTimeoutSeconds != update.DrawerOpenTimeoutSeconds)
            {
                // Only log if seconds are changed, not for mode, since previous if statement would include the event
                // for the overall behavior changes, which accounts for the seconds update.
                eventLogs.Add(DrawerOpenTimeoutChanged(info.LogTime, info.EmployeeId, locationId,
                    parentLocationId, old == null ? 0 : old.DrawerOpenTimeoutSeconds,
                    update.DrawerOpenTimeoutSeconds, newBehavior));
            }

            // The three session timeouts below follow the same pattern as the inactivity timeouts:
            // 0 is the old value when no config was stored.
            if (old == null || old.CribSessionTimeoutSeconds != update.CribSessionTimeoutSeconds)
            {
                eventLogs.Add(CribSessionTimeoutChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId,
                    old == null ? 0 : old.CribSessionTimeoutSeconds, update.CribSessionTimeoutSeconds));
            }
            if (old == null || old.AdminSessionTimeoutSeconds != update.AdminSessionTimeoutSeconds)
            {
                eventLogs.Add(AdminSessionTimeoutChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId,
                    old == null ? 0 : old.AdminSessionTimeoutSeconds, update.AdminSessionTimeoutSeconds));
            }
            if (old == null || old.PortalSessionTimeoutSeconds != update.PortalSessionTimeoutSeconds)
            {
                eventLogs.Add(PortalSessionTimeoutChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId,
                    old == null ? 0 : old.PortalSessionTimeoutSeconds, update.PortalSessionTimeoutSeconds));
            }
            if (old == null || old.CompleteDrawerOpenForce != update.CompleteDrawerOpenForce)
            {
                eventLogs.Add(CompleteDrawerOpenForceChanged(info.LogTime, info.EmployeeId, locationId,
                    parentLocationId, update.CompleteDrawerOpenForce));
            }
            // When `old` is null, the inner expression yields null, and the ?? operator turns it
            // into EMPTY_SYMBOL.
            if (old == null || old.Language != update.Language)
            {
                eventLogs.Add(LanguageChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId,
                    (old == null ? null : old.Language.ToString()) ?? EMPTY_SYMBOL, update.Language.ToString()));
            }
            // Server paths are looked up only inside this branch, so an unchanged server id causes
            // no database reads.
            if (old == null || old.LocalFileServerId != update.LocalFileServerId)
            {
                // The getter uses the caller's connection from `info`, so that connection must
                // still be open when LogChanges runs.
                WcfLocalFileServerGetter serverGetter = new WcfLocalFileServerGetter(info.DbConnection);
                // oldId is null both when no config was stored and when the stored config had no
                // server, so both cases are logged the same way.
                int? oldId = old != null && old.LocalFileServerId.HasValue ? old.LocalFileServerId.Value : ((int?)null);
                // A lookup is made only when an id exists; if an id is absent or its server is not
                // found, EMPTY_SYMBOL is logged in place of the path. For example, moving from
                // server 3 to no server logs ids 3 -> null with the path of server 3 ->
                // EMPTY_SYMBOL.
                WcfLocalFileServer oldServer = oldId.HasValue ? serverGetter.GetByPrimaryKey(oldId.Value) : null;
                WcfLocalFileServer newServer = update.LocalFileServerId.HasValue ?
                    serverGetter.GetByPrimaryKey(update.LocalFileServerId.Value) : null;
                eventLogs.Add(LocalFileServerChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId,
                    oldId, update.LocalFileServerId,
                    oldServer == null ? EMPTY_SYMBOL : oldServer.ServerPath,
                    newServer == null ? EMPTY_SYMBOL : newServer.ServerPath));
            }
            // The old warning value falls back to 0 on a first save, just as the timeouts do.
            if (old == null || old.LogOutAlertWarning != update.LogOutAlertWarning)
            {
                eventLogs.Add(LogOutAlertWarningChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId,
                    old == null ? 0 : old.LogOutAlertWarning, update.LogOutAlertWarning));
            }
            if (old == null || old.RequireEmployeeSignature != update.RequireEmployeeSignature)
            {
                eventLogs.Add(RequireEmployeeSignatureChanged(info.LogTime, info.EmployeeId, locationId,
                    parentLocationId, update.RequireEmployeeSignature));
            }
            if (old == null || old.ReturnOthersToolPrompt != update.ReturnOthersToolPrompt)
            {
                eventLogs.Add(ReturnOthersToolPromptChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId,
                    update.ReturnOthersToolPrompt));
            }
            if (old == null || old.VerifyRequires2ndBadge != update.VerifyRequires2ndBadge)
            {
                eventLogs.Add(VerifyRequires2ndBadgeChanged(info.LogTime, info.EmployeeId, locationId,
                    parentLocationId, update.VerifyRequires2ndBadge));
            }
            if (old == null || old.WorkOrderEntryEnabled != update.WorkOrderEntryEnabled)
            {
                eventLogs.Add(WorkOrderEntryEnabledChanged(info.LogTime, info.EmployeeId, locationId,
                    parentLocationId, update.WorkOrderEntryEnabled));
            }
            if (old == null || old.IssuedToolLockOut != update.IssuedToolLockOut)
            {
                // The ?? operator binds tighter than ?:, so this parses as old != null ? text :
                // (null ?? EMPTY_SYMBOL), which gives EMPTY_SYMBOL when `old` is null.
                eventLogs.Add(IssuedToolLockOutChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId,
                    old != null ? old.IssuedToolLockOut.ToString() : null ?? EMPTY_SYMBOL,
                    update.IssuedToolLockOut.ToString()));
            }
            if (old == null || old.CompleteCribSessionOnBadgeScan != update.CompleteCribSessionOnBadgeScan)
            {
                eventLogs.Add(CompleteCribSessionOnBadgeScanChanged(info.LogTime, info.EmployeeId, locationId,
                    parentLocationId, update.CompleteCribSessionOnBadgeScan));
            }
            if (old == null || old.RequireKitLocationInspection != update.RequireKitLocationInspection)
            {
                eventLogs.Add(RequireKitLocationInspectionChanged(info.LogTime, info.EmployeeId, locationId,
                    parentLocationId, update.RequireKitLocationInspection));
            }
            if (old == null || old.WorkLocationPromptOptions != update.WorkLocationPromptOptions)
            {
                // This uses the same ?: and ?? parsing as above, so EMPTY_SYMBOL is logged as the
                // old option when there is no stored config.
                eventLogs.Add(WorkLocationPromptOptionChanged(info.LogTime, info.EmployeeId, locationId,
                    parentLocationId, old != null ? old.WorkLocationPromptOptions.ToString() : null ?? EMPTY_SYMBOL,
                    update.WorkLocationPromptOptions.ToString()));
            }
            if (old == null || old.ToolCribNoAttendantSessions != update.ToolCribNoAttendantSessions)
            {
                eventLogs.Add(ToolCribNoAttendantSessionsChanged(info.LogTime, info.EmployeeId, locationId,
                    parentLocationId, update.ToolCribNoAttendantSessions));
            }
            if (old == null || old.LockerHubAllowMultiSelectReturn != update.LockerHubAllowMultiSelectReturn)
            {
                eventLogs.Add(LockerHubAllowMultiSelectReturnChanged(info.LogTime, info.EmployeeId, locationId,
                    parentLocationId, update.LockerHubAllowMultiSelectReturn));
            }
            // The builder may return several events, hence AddRange. None is passed as the old
            // value when there was no stored config.
            if (old == null || old.ToolScanActions != update.ToolScanActions)
            {
                eventLogs.AddRange(ToolScanActionsChanged(info.LogTime, info.EmployeeId, locationId,
                    parentLocationId, old == null ? ToolScanActionOptions.None : old.ToolScanActions,
                    update.ToolScanActions));
            }
            // This follows the same pattern as the scan actions above, with None as the old
            // confirm options on a first save.
            if (old == null || old.ToolConfirms != update.ToolConfirms)
            {
                eventLogs.AddRange(ToolConfirmsChanged(info.LogTime, info.EmployeeId, locationId,
                    parentLocationId, old == null ? ToolConfirmOptions.None : old.ToolConfirms,
                    update.ToolConfirms));
            }
            // The value is nullable, so a first save passes null as the old value rather than 0.
            if (old == null || old.RebootDayTimeMinutes != update.RebootDayTimeMinutes)
            {
                eventLogs.Add(RebootDayTimeMinutesChanged(info.LogTime, info.EmployeeId, locationId,
                    parentLocationId, old == null ? ((int?)null) : old.RebootDayTimeMinutes, update.RebootDayTimeMinutes));
            }
            if (old == null || old.WorkOrderUiOption != update.WorkOrderUiOption)
            {
                // This uses the same ?: and ?? parsing as the lock-out setting, with EMPTY_SYMBOL
                // as the old value when `old` is null.
                eventLogs.Add(WorkOrderUiOptionChanged(info.LogTime, info.EmployeeId, locationId,
                    parentLocationId, old != null ? old.WorkOrderUiOption.ToString() : null ?? EMPTY_SYMBOL,
                    update.WorkOrderUiOption.ToString()));
            }
            if (old == null || old.ZoomIdEnabled != update.ZoomIdEnabled)
            {
                eventLogs.Add(ZoomIdEnabledChanged(info.LogTime, info.EmployeeId, locationId,
                    parentLocationId, update.ZoomIdEnabled));
            }
            // Unlike the drawer timeout mode, a first save always enters this branch because of
            // the `old == null` test, even when the new mode is Disabled, which then logs Disabled
            // as both the old and new value.
            if (old == null || old.TambourImage != update.TambourImage)
            {
                eventLogs.AddRange(TambourImageChanged(info.LogTime, info.EmployeeId, locationId, parentLocationId,
                    old == null ? TambourImageModes.Disabled : old.TambourImage, update.TambourImage));
            }

            // In the non-delete path, every event in this list shares the same time, employee,
            // location and parent location taken from the arguments.
            return eventLogs;
        }
    }
}
