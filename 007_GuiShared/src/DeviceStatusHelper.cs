/*
 * Reads and changes per-tool status records kept in the local database. Each query opens its own
 * connection from the info object's connection string. Changes are never written directly: they
 * are packed as WcfToolStatusUpdate entries inside one WcfToolChangeUpdate and run through
 * ToolChangeLocalUpdater with the same connection string and event manager.
 * UpdateDeviceStatusState first calls HasStatus to fetch the current record, then decides whether
 * to add the status, clear it, or only rewrite its notes, while Change applies batches of clears
 * and adds without looking at what exists.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Database;
using Database.Getters;
using GuiShared.GuiUpdaters;
using System;
using System.Data.Common;

namespace GuiShared
{
    public static class DeviceStatusHelper
    {
        /// <summary>
        /// Marks the system as the actor; when it is used, the status update carries a null
        /// employee id instead.
        /// </summary>
        private const int SYSTEM_EMPLOYEE_ID = -1;

        /// <summary>
        /// Adjust the status tracking objects (alerted, maintenance required, locked, wrapped)
        /// </summary>
        /// <param name="currentStateShouldHaveStatus">Whether the current state should have the status appended to it, or should have the status removed</param>
        /// <param name="statusType">The status type to alter</param>
        /// <param name="info">The info object passed to the view or view model</param>
        /// <param name="deviceToolId">The device tool ID of the status to update</param>
        /// <returns>True if the alert is changed as a result of this call, otherwise false. Note: this will return true if the state doesn't need to change but the system notes are changed.</returns>
        public static bool UpdateDeviceStatusState(bool currentStateShouldHaveStatus, ToolStatuses statusType, IDisplayManagerBase info, int deviceToolId, bool logCurrentEmployee = false, string systemNotes = null, bool saveEventLogs = true)
        {
            //Status already exists if this call returns true
            bool statusAlreadyApplied = HasStatus(info, deviceToolId, statusType, out var currentToolStatus);

            // Stays null when nothing needs to change, which makes the method return false.
            WcfToolStatus updatedToolStatus = null;

            //If the update is just a change to the notes, capture that as a change
            if (currentToolStatus != null && currentStateShouldHaveStatus && systemNotes != null && systemNotes != currentToolStatus.Data?.SystemNotes)
            {
                // Notes-only path: the status exists, should stay, and the new notes differ from
                // the stored ones (for example "a" stored, "b" given). The serialized form is
                // rebuilt so DataSerialized matches the edited notes.
                if(currentToolStatus.Data != null)
                {
                    currentToolStatus.Data.SystemNotes = systemNotes;
                    currentToolStatus.DataSerialized = WcfToolStatus.SerializeToolStatusData(currentToolStatus.Data);
                }
                else
                {
                    currentToolStatus.DataSerialized = WcfToolStatus.SerializeToolStatusData(new ToolStatusData { SystemNotes = systemNotes });
                }
                updatedToolStatus = currentToolStatus;
            } else if (currentStateShouldHaveStatus != statusAlreadyApplied)
            {
                // Reached when the state itself must flip, either adding a missing status or
                // clearing a present one; blank or whitespace notes give a status with no data.
                if (string.IsNullOrWhiteSpace(systemNotes))
                {
                    updatedToolStatus = new WcfToolStatus(deviceToolId, (int)statusType, DateTime.UtcNow);
                }
                else
                {
                    updatedToolStatus = new WcfToolStatus(deviceToolId, (int)statusType, DateTime.UtcNow, new ToolStatusData { SystemNotes = systemNotes, });
                }
            }

            if (updatedToolStatus != null)
            {
                // Without logCurrentEmployee the system id is used, and the event info passed on
                // below keeps only the device location.
                int logEmployeeId = logCurrentEmployee ? info.CurrentEmployee.Id : SYSTEM_EMPLOYEE_ID;
                var toolChanges = new List<WcfToolChangeUpdate>();
                toolChanges.Add(new WcfToolChangeUpdate(deviceToolId, null, null, new[]
                    {
                        new WcfToolStatusUpdate(updatedToolStatus, logEmployeeId != SYSTEM_EMPLOYEE_ID ? logEmployeeId : (int?)null, StatusLogReasons.Normal, clearing: !currentStateShouldHaveStatus)
                    }));
                new ToolChangeLocalUpdater(toolChanges, logCurrentEmployee ? info.EventInfo : new EventLogInfo { DeviceLocationId = info.EventInfo.DeviceLocationId }, info.UserDefinedFieldCache)
                    .Execute(logEmployeeId, info.EventManager, info.DbConnectionString, saveEventLogs);
                // Also returned for a notes-only change, even though the status was already
                // applied.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears and adds are applied as one batch under the system employee id, whether or not
        /// the statuses currently exist.
        /// </summary>
        public static void Change(IDisplayManagerBase info, int deviceLocationId, int? deviceToolId, List<ToolStatuses> statusTypesToClear = null, List<ToolStatuses> statusTypesToAdd = null)
        {
            // With no tool id there is nothing to address, so the call does nothing.
            if (deviceToolId.HasValue)
            {
                // Each listed type becomes a clearing update with a fresh UTC timestamp; a null
                // list is replaced below with an empty one so Concat can run.
                IEnumerable<WcfToolStatusUpdate> statusesToClear = statusTypesToClear?.Select(st => new WcfToolStatusUpdate(new WcfToolStatus(deviceToolId.Value, (int)st, DateTime.UtcNow), null, StatusLogReasons.Normal, clearing: true));
                if (statusesToClear == null)
                {
                    statusesToClear = new List<WcfToolStatusUpdate>();
                }
                IEnumerable<WcfToolStatusUpdate> statusesToAdd = statusTypesToAdd?.Select(st => new WcfToolStatusUpdate(new WcfToolStatus(deviceToolId.Value, (int)st, DateTime.UtcNow), null, StatusLogReasons.Normal, clearing: false));
                if (statusesToAdd == null)
                {
                    statusesToAdd = new List<WcfToolStatusUpdate>();
                }
                // Clears come before adds in the array, so a type present in both lists is cleared
                // first and then added.
                IEnumerable<WcfToolStatusUpdate> statusUpdates = statusesToClear.Concat(statusesToAdd);
                new ToolChangeLocalUpdater(new List<WcfToolChangeUpdate> { new WcfToolChangeUpdate(deviceToolId.Value, null, null, statusUpdates.ToArray()) }, deviceLocationId, info.UserDefinedFieldCache).Execute(SYSTEM_EMPLOYEE_ID, info.EventManager, info.DbConnectionString);
            }
        }

        public static bool HasStatus(IDisplayManagerBase info, int deviceToolId, ToolStatuses status)
        {
            // Same lookup as the overload below, with the found record discarded.
            return HasStatus(info, deviceToolId, status, out _);
        }

        public static bool HasStatus(IDisplayManagerBase info, int deviceToolId, ToolStatuses status, out WcfToolStatus currentStatus)
        {
            using (DbConnection dbCon = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                dbCon.Open();
                // currentStatus is null when no row matches the tool and status pair, and the
                // returned bool follows that.
                currentStatus = new WcfToolStatusGetter(dbCon).GetByToolIdAndStatusId(deviceToolId, (int)status);
                return currentStatus != null;
            }
        }

        public static bool IsDeviceStatusAlerted(IDisplayManagerBase info, int deviceToolId)
        {
            using (DbConnection dbCon = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                dbCon.Open();
                // True when at least one alerted status row exists for the tool.
                return new WcfToolStatusGetter(dbCon).FilterByAlertedStatusAndToolId(deviceToolId).Count > 0;
            }
        }
    }
}
