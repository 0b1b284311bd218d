/*
 * Turns a pending tool update into event-log entries by comparing it with the tool's previous
 * state, and returns the list without writing it. The public entry point works out the tool's home
 * location and parent logging location once, then passes them to each logger and builder so all
 * entries share that location context. A second overload compares core tool fields one by one. A
 * private helper handles issue and return changes, and calls itself for kit children when the
 * parent's master tool records child events. Database reads use the connection carried by the
 * LogInfo.
 */
using Database.Getters;
using Database.Update;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.Wcf;

namespace Database.ChangeLogging
{
    public static class ToolChangeLogger
    {
        /// <summary>
        /// Events are appended in a fixed order: core tool fields, status flags, maintenance,
        /// kit components, issue/return, pocket, assignments, then any pre-built logs from the update. When the
        /// caller passes no getter, one built on the same connection is used.
        /// </summary>
        public static List<WcfEventLog> LogChanges(this WcfToolChangeUpdate update, WcfToolUpdate previousTool, Func<int?, int?> parentLoggingIdGetter, LogInfo info, EventLogInfo eventLogInfo, IUserDefinedFieldCacheProvider userDefinedFieldCache)
        {
            // A getter is built only when the caller supplies none; below it is used only to turn
            // issued-tool work locations into parent logging ids.
            parentLoggingIdGetter = parentLoggingIdGetter ?? new LocationTreeDb(info.DbConnection).GetParentLocationLoggingForLocationId_CachedGetter();
            var logs = new List<WcfEventLog>();
            // The incoming tool change wins; otherwise the stored tool row is read, and its result
            // is used directly, so the tool must already exist when ToolChange is null.
            var toolHomeLocationId = update.ToolChange?.HomeLocationID ?? new WcfToolGetter(info.DbConnection).GetByPrimaryKey(update.Id).HomeLocationID;

            // When a device is linked to the tool, its inventory location replaces the home
            // location for every entry built below.
            var device = new WcfDeviceGetter(info.DbConnection).GetByToolId(update.Id);
            if (device != null)
                toolHomeLocationId = device.InventoryLocationId;

            // Computed once from the final home location and reused by all entries, except
            // issued-tool work locations, which go through parentLoggingIdGetter.
            var toolHomeParentId = new LocationTreeDb(info.DbConnection).GetParentLocationLoggingForLocationId(toolHomeLocationId);
            

            // previousTool?.Tool may be null, in which case the WcfTool overload logs the tool as
            // added and compares it with a blank tool.
            if (update.ToolChange != null)
                logs.AddRange(update.ToolChange.LogChanges(previousTool?.Tool, toolHomeParentId, info));


            // Each status change yields exactly one Added, Modified or Deleted status entry, plus
            // at most one declined-confirmation entry chosen by its LogReason.
            foreach (var su in update.ToolStatusChanges)
            {
                string logNote = null;

                // LogReason is cast to StatusLogReasons; a value with no case here behaves like
                // Normal and adds no declined entry.
                switch ((StatusLogReasons)su.LogReason)
                {
                    case StatusLogReasons.Normal:
                        break;

                    case StatusLogReasons.NotConfirmedReturnForOtherUser:
                        // A declined entry is built only when an issued-tool change with a
                        // positive return quantity comes with the status; e.g. with
                        // QuantityToReturn 0 nothing is added and the note falls back to the
                        // status's own notes.
                        if (update.IssuedToolChange != null && update.IssuedToolChange.QuantityToReturn > 0m)
                        {
                            logs.Add(ToolConfirmationLogBuilder.ReturnOthersToolDeclined(
                                eventLogInfo, info.LogTime,
                                update.IssuedToolChange.EmployeeId,
                                su.ToolStatus.ToolID, toolHomeLocationId, null,
                                update.IssuedToolChange.IssuedTool.LocationId,
                                update.IssuedToolChange.IssuedTool.GenericId,
                                update.IssuedToolChange.IssuedTool.WorkOrder,
                                parentLoggingIdGetter(update.IssuedToolChange.IssuedTool.LocationId)));
                            // This note replaces the status's own notes on the status entry logged
                            // below.
                            logNote = EnumStrings.LogActions_OtherUserToolReturnDeclined;
                        }
                        break;

                    case StatusLogReasons.NotConfirmedToolInfo:
                        if (update.IssuedToolChange != null && update.IssuedToolChange.QuantityToReturn > 0m)
                        {
                            logs.Add(ToolConfirmationLogBuilder.ToolInfoConfirmDeclined(
                                eventLogInfo, info.LogTime,
                                update.IssuedToolChange.EmployeeId,
                                su.ToolStatus.ToolID, toolHomeLocationId, null,
                                update.IssuedToolChange.IssuedTool.LocationId,
                                update.IssuedToolChange.IssuedTool.GenericId,
                                update.IssuedToolChange.IssuedTool.WorkOrder,
                                parentLoggingIdGetter(update.IssuedToolChange.IssuedTool.LocationId)));
                            logNote = EnumStrings.LogActions_ConfirmToolInfoDeclined;
                        }
                        break;

                    case StatusLogReasons.NotConfirmedNoTagScan:
                        if (update.IssuedToolChange != null && update.IssuedToolChange.QuantityToReturn > 0m)
                        {
                            logs.Add(ToolConfirmationLogBuilder.ToolScanConfirmDeclined(
                                eventLogInfo, info.LogTime,
                                update.IssuedToolChange.EmployeeId,
                                su.ToolStatus.ToolID, toolHomeLocationId, null,
                                update.IssuedToolChange.IssuedTool.LocationId,
                                update.IssuedToolChange.IssuedTool.GenericId,
                                update.IssuedToolChange.IssuedTool.WorkOrder,
                                parentLoggingIdGetter(update.IssuedToolChange.IssuedTool.LocationId)));
                            logNote = EnumStrings.LogActions_ConfirmToolScanDeclined;
                        }
                        break;
                }

                // The null-conditional reads leave the note null when the status or its data is
                // missing.
                if (string.IsNullOrWhiteSpace(logNote))
                    logNote = su.ToolStatus?.Data?.Notes;


                // Clearing takes priority; otherwise a StatusID already present in
                // previousTool.ToolStatuses counts as modified and a new one as added, so
                // previousTool must be non-null whenever status changes exist.
                if (su.Clearing)
                    logs.Add(ToolStatusLogBuilder.Deleted(info.EmployeeId, su.EmployeeId, su.ToolStatus.ToolID,
                        toolHomeLocationId, toolHomeParentId, su.ToolStatus.StatusID,
                        eventLogInfo, info.LogTime, logNote));

                else if (previousTool.ToolStatuses.FirstOrDefault(ts => ts.StatusID == su.ToolStatus.StatusID) != null)
                    logs.Add(ToolStatusLogBuilder.Modified(info.EmployeeId, su.EmployeeId, su.ToolStatus.ToolID,
                        toolHomeLocationId, toolHomeParentId, su.ToolStatus.StatusID,
                        eventLogInfo, info.LogTime, logNote));

                else
                    logs.Add(ToolStatusLogBuilder.Added(info.EmployeeId, su.EmployeeId, su.ToolStatus.ToolID,
                        toolHomeLocationId, toolHomeParentId, su.ToolStatus.StatusID,
                        eventLogInfo, info.LogTime, logNote));
            }


            foreach (var tm in update.ToolMaintenanceChanges)
            {
                // First throws when no previous maintenance matches, so every maintenance change
                // must refer to a record already on previousTool.
                var match = previousTool.ToolMaintenances.First(m => m.IdMatch(tm));
                logs.AddRange(ToolMaintenanceChangeLogger.LogChanges(tm, match, toolHomeLocationId, toolHomeParentId, info));
            }

            // A tool being deactivated loses its kit, so each of its kit components is logged as
            // removed.
            var changedTools = update.ToolChange != null && update.ToolChange.Deactivated
                ? new WcfToolsParentChild[0]
                : update.KitTools;
            // The empty array still reaches the kit logger so it can compare against previousTool;
            // a null KitTools skips kit logging entirely.
            if (changedTools != null)
                logs.AddRange(changedTools.LogChanges(previousTool, toolHomeLocationId, toolHomeParentId, info));
            


            // The work location's parent comes from parentLoggingIdGetter rather than
            // toolHomeParentId because the issued location can differ from the home location.
            if (update.IssuedToolChange != null)
                logs.AddRange(CreateIssuedToolLogs(update.Id, update.IssuedToolChange, previousTool.IssuedTool,
                    toolHomeLocationId, toolHomeParentId, parentLoggingIdGetter(update.IssuedToolChange.IssuedTool.LocationId),
                    info, eventLogInfo, userDefinedFieldCache));


            // The old pocket is read from previousTool, giving null when there is no previous
            // tool.
            if (update.PocketIdUpdate != null)
                logs.Add(ToolLogBuilder.PocketIdChanged(info.LogTime, info.EmployeeId, update.Id,
                    previousTool?.Tool.PocketID, update.PocketIdUpdate.Value, toolHomeLocationId, toolHomeParentId,
                    eventLogInfo.SessionID, eventLogInfo.DeviceLocationId));


            // Additions are logged before removals; each listed employee id gets its own entry, so
            // a repeated id yields repeated entries.
            if (update.AssignedEmployeeAdds != null)
                foreach (var employeeId in update.AssignedEmployeeAdds)
                    logs.Add(AssignedToolLogBuilder.EmployeeAssigned(info.LogTime, info.EmployeeId, employeeId,
                        update.Id, toolHomeLocationId, toolHomeParentId));

            if (update.AssignedEmployeeRemoves != null)
                foreach (var employeeId in update.AssignedEmployeeRemoves)
                    logs.Add(AssignedToolLogBuilder.EmployeeRemoved(info.LogTime, info.EmployeeId, employeeId,
                        update.Id, toolHomeLocationId, toolHomeParentId));

            // Entries already built by the update are appended last, as they are.
            if (update.IncludedEventLogs != null)
                logs.AddRange(update.IncludedEventLogs);

            return logs;
        }

        /// <summary>
        /// Builds issue, return and field-edit entries for one tool. For a kit parent that records
        /// child events, it also builds entries for its children by calling itself once per child.
        /// The master parameter lets those calls pass the child's master tool, so it is not read
        /// again.
        /// </summary>
        private static List<WcfEventLog> CreateIssuedToolLogs(int toolId, WcfIssuedToolUpdate issuedUpdate,
            WcfIssuedTool prevIssued, int toolHomeLocationId, int toolHomeParentId, int? workLocationLookup,
            LogInfo info, EventLogInfo eventLogInfo, IUserDefinedFieldCacheProvider userDefinedFieldCache,
            WcfMasterTool master = null)
        {
            var logs = new List<WcfEventLog>();

            // An admin override adds an extra Added entry flagged true ahead of the regular one,
            // so an overridden issue yields two entries; the return branch below follows the same
            // pattern.
            if (issuedUpdate.QuantityToIssue > 0)
            {
                if (issuedUpdate.IsAdminOverride)
                    logs.Add(IssuedToolLogBuilder.Added(info.LogTime, info.EmployeeId, issuedUpdate.IssuedTool,
                        toolHomeLocationId, toolHomeParentId, workLocationLookup,
                        issuedUpdate.QuantityToIssue, eventLogInfo?.SessionID, eventLogInfo.DeviceLocationId, true));

                logs.Add(IssuedToolLogBuilder.Added(info.LogTime, info.EmployeeId, issuedUpdate.IssuedTool,
                    toolHomeLocationId, toolHomeParentId, workLocationLookup,
                    issuedUpdate.QuantityToIssue, eventLogInfo?.SessionID, eventLogInfo.DeviceLocationId, false));

                // Each currently alerted status on the tool adds a BadStatus entry attributed to
                // the receiving employee rather than to info.EmployeeId.
                foreach (var badStatus in new WcfToolStatusGetter(info.DbConnection).FilterByAlertedStatusAndToolId(toolId))
                    logs.Add(IssuedToolLogBuilder.BadStatus(info.LogTime, issuedUpdate.EmployeeId, issuedUpdate.IssuedTool,
                        toolHomeLocationId, toolHomeParentId, workLocationLookup,
                        eventLogInfo?.SessionID, eventLogInfo.DeviceLocationId, badStatus.StatusID));
            }

            // Issue and return are checked separately, so one update with both quantities positive
            // logs both.
            if (issuedUpdate.QuantityToReturn > 0)
            {
                if (issuedUpdate.IsAdminOverride)
                    logs.Add(IssuedToolLogBuilder.Returned(info.LogTime, info.EmployeeId, issuedUpdate.IssuedTool,
                        toolHomeLocationId, toolHomeParentId, workLocationLookup,
                        issuedUpdate.QuantityToReturn, prevIssued?.Quantity ?? issuedUpdate.QuantityToIssue,
                        eventLogInfo?.SessionID, eventLogInfo.DeviceLocationId, true));

                // The previous quantity falls back to QuantityToIssue when there is no earlier
                // issued record; e.g. issuing and returning 3 in one update with no prior record
                // reports a previous quantity of 3.
                logs.Add(IssuedToolLogBuilder.Returned(info.LogTime, info.EmployeeId, issuedUpdate.IssuedTool,
                    toolHomeLocationId, toolHomeParentId, workLocationLookup,
                    issuedUpdate.QuantityToReturn, prevIssued?.Quantity ?? issuedUpdate.QuantityToIssue,
                    eventLogInfo?.SessionID, eventLogInfo.DeviceLocationId, false));
            }

            // With nothing issued or returned, the update edits an existing issued record, so
            // prevIssued must be non-null here; each changed field adds its own entries.
            if (issuedUpdate.QuantityToIssue == 0 && issuedUpdate.QuantityToReturn == 0)
            {
                // A location move is logged as a removal from the old location followed by an
                // addition at the new one.
                if (issuedUpdate.IssuedTool.LocationId != prevIssued.LocationId)
                {
                    logs.Add(IssuedToolLogBuilder.LocationRemoved(info.LogTime, info.EmployeeId, prevIssued,
                        toolHomeLocationId, toolHomeParentId, workLocationLookup));
                    logs.Add(IssuedToolLogBuilder.LocationAdded(info.LogTime, info.EmployeeId, issuedUpdate.IssuedTool,
                        toolHomeLocationId, toolHomeParentId, workLocationLookup));
                }

                // The removal entry carries the new issued tool plus the previous employee id,
                // while the addition uses the new issued tool alone.
                if (issuedUpdate.IssuedTool.EmployeeId != prevIssued.EmployeeId)
                {
                    logs.Add(IssuedToolLogBuilder.EmployeeRemoved(info.LogTime, info.EmployeeId, issuedUpdate.IssuedTool,
                        toolHomeLocationId, toolHomeParentId, workLocationLookup, prevIssued.EmployeeId));
                    logs.Add(IssuedToolLogBuilder.EmployeeAdded(info.LogTime, info.EmployeeId, issuedUpdate.IssuedTool,
                        toolHomeLocationId, toolHomeParentId, workLocationLookup));
                }

                // Removal is logged only when a generic was set before and addition only when one
                // is set now; e.g. null to 5 logs only GenericAdded.
                if (issuedUpdate.IssuedTool.GenericId != prevIssued.GenericId)
                {

                    if (prevIssued.GenericId.HasValue)
                        logs.Add(IssuedToolLogBuilder.GenericRemoved(info.LogTime, info.EmployeeId, prevIssued,
                            toolHomeLocationId, toolHomeParentId, workLocationLookup));

                    if (issuedUpdate.IssuedTool.GenericId.HasValue)
                        logs.Add(IssuedToolLogBuilder.GenericAdded(info.LogTime, info.EmployeeId, issuedUpdate.IssuedTool,
                            toolHomeLocationId, toolHomeParentId, workLocationLookup));
                }

                // Only leaving transit is logged; switching InTransit on adds no entry here.
                if (!issuedUpdate.IssuedTool.InTransit && prevIssued.InTransit)
                {
                    logs.Add(IssuedToolLogBuilder.InTransitDisabled(info.LogTime, info.EmployeeId, issuedUpdate.IssuedTool,
                        toolHomeLocationId, toolHomeParentId, workLocationLookup));
                }

                // The previous value is passed along so the entry records both the old and the new
                // issued time; quantity and work order below do the same.
                if (issuedUpdate.IssuedTool.IssuedTime != prevIssued.IssuedTime)
                {
                    logs.Add(IssuedToolLogBuilder.IssuedTimeChanged(info.LogTime, info.EmployeeId, issuedUpdate.IssuedTool,
                        toolHomeLocationId, toolHomeParentId, workLocationLookup, prevIssued.IssuedTime));
                }

                if (issuedUpdate.IssuedTool.Quantity != prevIssued.Quantity)
                {
                    logs.Add(IssuedToolLogBuilder.QuantityChanged(info.LogTime, info.EmployeeId, issuedUpdate.IssuedTool,
                        toolHomeLocationId, toolHomeParentId, workLocationLookup, prevIssued.Quantity));
                }

                if (issuedUpdate.IssuedTool.WorkOrder != prevIssued.WorkOrder)
                {
                    logs.Add(IssuedToolLogBuilder.WorkOrderChanged(info.LogTime, info.EmployeeId, issuedUpdate.IssuedTool,
                        toolHomeLocationId, toolHomeParentId, workLocationLookup, prevIssued.WorkOrder));
                }
            }

            var masterGetter = new WcfMasterToolGetter(info.DbConnection, userDefinedFieldCache);
            // The master tool is read by toolId only when the caller passed none; the calls for
            // kit children supply the child's master.
            master = master ?? masterGetter.GetByToolId(toolId);

            // if the issued tool is a parent kit, and it's logging child history,
            // add issued tool events for each child tool & kit component that is becoming issued
            if (master.IssueBehavior == IssueBehavior.Kit && master.RecordChildEvents)
            {
                // Each child is handled on its own: only children with a durable issue behavior
                // and no existing issued record get entries, so already issued children are
                // skipped.
                new ToolsParentChildDb(info.DbConnection).GetChildIdListForParentId(toolId).ForEach(childId =>
                {
                    var childMaster = masterGetter.GetByToolId(childId);
                    // The child's new record copies the parent's employee, location, generic, work
                    // order and transit flag, with quantity 1 and the log time as issued time; a
                    // child that is itself a kit recording child events repeats this for its own
                    // children.
                    if (childMaster.IssueBehavior.IsDurable() && new IssuedToolDb(info.DbConnection).GetById(childId) == null)
                    {
                        // adding for child tools & kit components the default non-override events, so that it mimics events
                        // that would have shown up if these child tools & kit components were issued directly
                        logs.AddRange(CreateIssuedToolLogs(childId,
                            new WcfIssuedToolUpdate(new WcfIssuedTool
                            {
                                ToolId = childId,
                                LoggingToolId = childId,
                                IssueBehavior = childMaster.IssueBehavior,
                                EmployeeId = issuedUpdate.EmployeeId,
                                LocationId = issuedUpdate.IssuedTool.LocationId,
                                GenericId = issuedUpdate.IssuedTool.GenericId,
                                WorkOrder = issuedUpdate.IssuedTool.WorkOrder,
                                IssuedTime = info.LogTime,
                                InTransit = issuedUpdate.IssuedTool.InTransit,
                                Quantity = 1m
                            }, issuedUpdate.EmployeeId, issuedUpdate.QuantityToIssue,
                                issuedUpdate.QuantityToReturn, false),
                            // The child's previous state mirrors the parent's the way its new
                            // state above does, so only the parent's own changes show for it.
                            prevIssued == null ? null : new WcfIssuedTool
                            {
                                ToolId = childId,
                                LoggingToolId = childId,
                                IssueBehavior = childMaster.IssueBehavior,
                                EmployeeId = prevIssued.EmployeeId,
                                LocationId = prevIssued.LocationId,
                                GenericId = prevIssued.GenericId,
                                WorkOrder = prevIssued.WorkOrder,
                                IssuedTime = info.LogTime,
                                InTransit = prevIssued.InTransit,
                                Quantity = 1m
                            }, toolHomeLocationId, toolHomeParentId, workLocationLookup, info, eventLogInfo,
                            userDefinedFieldCache, childMaster));
                    }
                });
            }

            return logs;
        }

        /// <summary>
        /// Compares a new tool with its old state field by field; each differing field adds
        /// entries, and a null old state means the tool is new.
        /// </summary>
        public static List<WcfEventLog> LogChanges(this WcfTool update, WcfTool old, int parentLocationId, LogInfo info)
        {
            var logEntitiesList = new List<WcfEventLog>();

            if (old == null)
            {
                logEntitiesList.Add(ToolLogBuilder.Added(info.LogTime, info.EmployeeId,
                update.ID, update.HomeLocationID, parentLocationId));

                // Comparing against a blank tool with the same ID means any field that differs
                // from that instance's defaults is also logged after the Added entry.
                old = new WcfTool(update.ID);
            }

            // Deactivation and reactivation are mutually exclusive; an unchanged flag logs
            // neither.
            if (update.Deactivated && !old.Deactivated)
            {
                logEntitiesList.Add(ToolLogBuilder.Deactivated(info.LogTime, info.EmployeeId, update.ID,
                    update.HomeLocationID, parentLocationId));
            }

            if (!update.Deactivated && old.Deactivated)
            {
                logEntitiesList.Add(ToolLogBuilder.Reactivated(info.LogTime, info.EmployeeId, update.ID,
                    update.HomeLocationID, parentLocationId));
            }

            if (update.CustomerID != old.CustomerID)
                logEntitiesList.Add(ToolLogBuilder.CustomIdChanged(info.LogTime, info.EmployeeId, update.ID, update.HomeLocationID,
                old.CustomerID, update.CustomerID, parentLocationId));

            if (update.SerialNumber != old.SerialNumber)
                logEntitiesList.Add(ToolLogBuilder.SerialNumberChanged(info.LogTime, info.EmployeeId, update.ID,
                update.HomeLocationID, old.SerialNumber, update.SerialNumber, parentLocationId));

            // Quantities are passed to the builder as strings.
            if (update.Quantity != old.Quantity)
                logEntitiesList.Add(ToolLogBuilder.QuantityChanged(info.LogTime, info.EmployeeId, update.ID,
                update.HomeLocationID, old.Quantity.ToString(), update.Quantity.ToString(), parentLocationId));


            if (update.User01 != old.User01)
            {
                // The field's title is read from service parameters when the entry is built, so it
                // records the title current at that time.
                var serviceParameterDb = new ServiceParametersDb(info.DbConnection);
                var fieldParameter = serviceParameterDb.Get(ParameterNamesService.UserDefinedFieldTitleTool01);
                logEntitiesList.Add(ToolLogBuilder.UserDefinedField01Change(info.LogTime, info.EmployeeId, update.ID, update.HomeLocationID,
                    fieldParameter.ValueText, old.User01, update.User01, parentLocationId));
            }

            if (update.User02 != old.User02)
            {
                var serviceParameterDb = new ServiceParametersDb(info.DbConnection);
                var fieldParameter = serviceParameterDb.Get(ParameterNamesService.UserDefinedFieldTitleTool02);
                logEntitiesList.Add(ToolLogBuilder.UserDefinedField02Change(info.LogTime, info.EmployeeId, update.ID, update.HomeLocationID,
                    fieldParameter.ValueText, old.User02, update.User02, parentLocationId));
            }

            // A color tag change is logged as deletion of the old tag and addition of the new one;
            // either side is skipped when it is null.
            if (update.ColorTag != old.ColorTag)
            {
                if (old.ColorTag != null)
                    logEntitiesList.Add(ToolLogBuilder.ColorTagDeleted(info.LogTime, info.EmployeeId, update.ID,
                        update.HomeLocationID, old.ColorTag.Value, parentLocationId));

                if (update.ColorTag != null)
                    logEntitiesList.Add(ToolLogBuilder.ColorTagAdded(info.LogTime, info.EmployeeId, update.ID,
                        update.HomeLocationID, update.ColorTag.Value, parentLocationId));
            }

            if (update.Tag != old.Tag)
            {
                // An empty string counts as no tag, so a change from "" to a value logs only the
                // addition.
                if (string.IsNullOrEmpty(old.Tag) == false)
                    logEntitiesList.Add(TagLogBuilder.ToolDeleted(info.LogTime, info.EmployeeId, update.ID,
                        update.HomeLocationID, parentLocationId, old.Tag));

                if (string.IsNullOrEmpty(update.Tag) == false)
                    logEntitiesList.Add(TagLogBuilder.ToolAdded(info.LogTime, info.EmployeeId,
                        update.ID, update.HomeLocationID, parentLocationId, update.Tag));
            }

            if (update.MasterToolID != old.MasterToolID)
                logEntitiesList.Add(ToolLogBuilder.MasterToolChanged(info.LogTime, info.EmployeeId, update.ID,
                    update.HomeLocationID, old.MasterToolID, update.MasterToolID, parentLocationId));


            // The entry carries the tool's device location and no session id, unlike the pocket
            // update in the first overload, which uses the event session.
            if (update.PocketID != old.PocketID)
                logEntitiesList.Add(ToolLogBuilder.PocketIdChanged(info.LogTime, info.EmployeeId, update.ID,
                old.PocketID, update.PocketID, update.HomeLocationID, parentLocationId,
                sessionId: null, deviceId: update.DeviceLocationID));

            if (update.HomeLocationID != old.HomeLocationID)
            {
                int? oldLocID = null, oldParLocID = null;
                // A previous home location of 0 counts as none, so the entry then records null for
                // both the old location and its parent.
                if (old.HomeLocationID != 0)
                {
                    oldLocID = old.HomeLocationID;
                    oldParLocID = new LocationTreeDb(info.DbConnection).GetParentLocationLoggingForLocationId(old.HomeLocationID);
                }
                logEntitiesList.Add(ToolLogBuilder.HomeLocationChanged(info.LogTime, info.EmployeeId, update.ID,
                oldLocID, oldParLocID, update.HomeLocationID, parentLocationId));
            }
            return logEntitiesList;
        }
    }
}
