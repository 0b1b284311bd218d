using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using Common.EventAggregator.Events;
using Database;
using Database.Getters;
using GuiShared.GuiUpdaters;
using ToolControlSystem;
using ToolControlSystem.Enums;
using static ToolControlSystem.Events;
using ToolControlSystem.Wcf;

namespace GuiShared
{
    /// <summary>
    /// Keeps the MaintenancePending and MaintenanceOverdue statuses of tools in line with what the
    /// maintenance schedule says at the current local time. Status changes are only ever added or
    /// cleared through ToolChangeLocalUpdater, never written directly.
    /// </summary>
    public class MaintenanceMonitor
    {
        private readonly IDeviceInfoBase mInfo;
        private readonly Throttler mUpdateAllThrottler;
        private readonly object mUpdateMaintenanceStatusForSingleToolLock = new object();

        public MaintenanceMonitor(IDeviceInfoBase info)
        {
            mInfo = info;

            // The cadence of this check does not need to be too high. This only needs to run once per minute.
            mUpdateAllThrottler = new Throttler(UpdateAllMaintenanceStatusChanges, 60000);
            // Queues a first full pass at startup, so statuses that went stale while the station
            // was off are corrected without waiting for an event.
            mUpdateAllThrottler.RequestAction(false);

            mInfo.EventManager.GetEvent<DateChangedEvent>().Subscribe(OnDateChangedEvent, ThreadOption.BackgroundThread, true);
            // A single-tool change gets an immediate targeted check, while date and master changes
            // go through the throttled full pass.
            mInfo.EventManager.GetEvent<Events.ToolMaintenanceUpdateEvent>().Subscribe(UpdateMaintenanceStatusForSingleTool, ThreadOption.BackgroundThread, true);

            mInfo.EventManager.GetEvent<Events.MasterMaintenanceUpdateEvent>().Subscribe(OnMasterMaintenanceChangedEvent, ThreadOption.BackgroundThread, true);
        }

        public void Dispose()
        {
            mUpdateAllThrottler?.Dispose();

            mInfo.EventManager.GetEvent<Events.MasterMaintenanceUpdateEvent>().Unsubscribe(OnMasterMaintenanceChangedEvent);
            mInfo.EventManager.GetEvent<Events.ToolMaintenanceUpdateEvent>().Unsubscribe(UpdateMaintenanceStatusForSingleTool);
            mInfo.EventManager.GetEvent<DateChangedEvent>().Unsubscribe(OnDateChangedEvent);
        }

        private void OnDateChangedEvent(dynamic data)
        {
            mUpdateAllThrottler.RequestAction(true);
        }

        private void OnMasterMaintenanceChangedEvent(List<int> masterToolIdList)
        {
            mUpdateAllThrottler.RequestAction(true);
        }

        /// <summary>
        /// Full reconciliation in both directions: a status is added where the schedule calls for
        /// it and it is missing, and cleared where it is present but no longer called for.
        /// </summary>
        private void UpdateAllMaintenanceStatusChanges()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.MaintenanceMonitor_UpdateAllMaintenanceStatusChanges, mInfo, () =>
            {
                Log.Write("Updating Maintenance Status");

                List<WcfToolStatusUpdate> statusUpdates = new List<WcfToolStatusUpdate>();
                using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    dbConnection.Open();

                    // The schedule is compared in local time, while the status timestamps are
                    // stamped in UTC.
                    DateTime localTime = DateTime.Now;
                    DateTime utcTime = DateTime.UtcNow;

                    WcfToolMaintenanceGetter maintenanceGetter = new WcfToolMaintenanceGetter(dbConnection, null, null);
                    WcfToolStatusGetter statusGetter = new WcfToolStatusGetter(dbConnection, null, null);

                    // Get all tools with a maintenance required status and check if they still need it
                    List<int> warnedTools = maintenanceGetter.FilterByWarnedMaintenances(localTime).Select(tm => tm.ToolId).Distinct().ToList();
                    // No Distinct here, so a tool holding the status twice stays duplicated in
                    // this list. Except removes duplicates from its result, so it still yields one
                    // update per tool.
                    List<int> maintenanceRequiredTools = statusGetter.FilterByStatusType(ToolStatuses.MaintenancePending).Select(ts => ts.ToolID).ToList();
                    foreach (int toolId in warnedTools.Except(maintenanceRequiredTools))
                    {
                        // isClearing is false, so the status is added.
                        statusUpdates.Add(CreateToolStatusUpdate(toolId, ToolStatuses.MaintenancePending, false, utcTime));
                    }
                    foreach (int toolId in maintenanceRequiredTools.Except(warnedTools))
                    {
                        // isClearing is true, so the status is cleared because the maintenance is
                        // no longer in its warning window.
                        statusUpdates.Add(CreateToolStatusUpdate(toolId, ToolStatuses.MaintenancePending, true, utcTime));
                    }

                    // Get all tools with an expired maintenance status and check if they still need it
                    List<int> overdueTools = maintenanceGetter.FilterByOverdueMaintenances(localTime).Select(tm => tm.ToolId).Distinct().ToList();
                    List<int> maintenanceExpiredTools = statusGetter.FilterByStatusType(ToolStatuses.MaintenanceOverdue).Select(ts => ts.ToolID).ToList();
                    foreach (int toolId in overdueTools.Except(maintenanceExpiredTools))
                    {
                        statusUpdates.Add(CreateToolStatusUpdate(toolId, ToolStatuses.MaintenanceOverdue, false, utcTime));
                    }
                    foreach (int toolId in maintenanceExpiredTools.Except(overdueTools))
                    {
                        statusUpdates.Add(CreateToolStatusUpdate(toolId, ToolStatuses.MaintenanceOverdue, true, utcTime));
                    }
                }

                if (statusUpdates.Count > 0)
                {
                    // Need to create a WcfToolChangeUpdate for each tool to update
                    List<WcfToolChangeUpdate> toolChangeUpdates = new List<WcfToolChangeUpdate>();
                    List<WcfToolChangeUpdate> masterToolChangeUpdates = new List<WcfToolChangeUpdate>();
                    // A tool can get both a Required and an Expired update in one pass, so updates
                    // are grouped into a single change per tool.
                    foreach (var updatesForToolGroup in statusUpdates.GroupBy(su => su.ToolStatus.ToolID))
                    {
                        WcfToolChangeUpdate toolChangeUpdate = new WcfToolChangeUpdate(updatesForToolGroup.Key, null, null, updatesForToolGroup.ToArray());
                        // Ids of 100000 and above go into one batch and all lower ids into a
                        // separate batch. Only the batch of lower ids has its NotFound
                        // failure tolerated.
                        if (updatesForToolGroup.Key >= 100000)
                        {
                            toolChangeUpdates.Add(toolChangeUpdate);
                        }
                        else
                        {
                            masterToolChangeUpdates.Add(toolChangeUpdate);
                        }
                    }

                    if (toolChangeUpdates.Count > 0)
                    {
                        new ToolChangeLocalUpdater(toolChangeUpdates, mInfo.DeviceLocation.Id, mInfo.UserDefinedFieldCache)
                            .Execute(-1, mInfo.EventManager, mInfo.DbConnectionString, true);
                    }

                    if (masterToolChangeUpdates.Count > 0)
                    {
                        // Any other validation error is rethrown to ExceptionDisplayHandler. The
                        // batch of ids at or above 100000 has no catch, so its errors always
                        // propagate.
                        try
                        {
                            new ToolChangeLocalUpdater(masterToolChangeUpdates, mInfo.DeviceLocation.Id, mInfo.UserDefinedFieldCache)
                                .Execute(-1, mInfo.EventManager, mInfo.DbConnectionString, true);
                        }
                        catch (ToolControlValidationException t)
                        {
                            if (t.ValidationErrors.Any(ve => ve.Type == ValidationErrorTypes.NotFound))
                            {
                                // This can happen if any tool was just mapped to a new master
                                // But that code occurs when that mapping happens, so this is a valid race condition
                                mUpdateAllThrottler.RequestAction(false);
                            }
                            else
                            {
                                throw;
                            }
                        }
                    }
                }
            });
        }

        /// <summary>
        /// The lock serialises concurrent single-tool events, so two checks cannot read the same
        /// stale status and submit duplicate add or clear updates.
        /// </summary>
        private void UpdateMaintenanceStatusForSingleTool(int toolId)
        {
            lock (mUpdateMaintenanceStatusForSingleToolLock)
            {
                ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.MaintenanceMonitor_UpdateMaintenanceStatusForSingleTool, mInfo, () =>
                {
                    List<WcfToolStatusUpdate> statusUpdates = new List<WcfToolStatusUpdate>();
                    using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        dbConnection.Open();

                        DateTime localTime = DateTime.Now;
                        DateTime utcTime = DateTime.UtcNow;

                        WcfToolMaintenanceGetter maintenanceGetter = new WcfToolMaintenanceGetter(dbConnection, null, null);
                        List<WcfToolStatus> currentStatuses = new WcfToolStatusGetter(dbConnection, null, null)
                            .FilterByToolId(toolId);

                        // Determine if the tool still has a maintenance required status and needs it
                        bool maintenanceRequired = currentStatuses.Any(s => s.StatusID == (int)ToolStatuses.MaintenancePending);
                        bool maintenanceResultsRequired = maintenanceGetter.FilterByWarnedMaintenances(localTime).Any(tm => tm.ToolId == toolId);
                        if (maintenanceRequired != maintenanceResultsRequired)
                        {
                            // Passing the current state as isClearing clears a status that is
                            // present and adds one that is absent.
                            statusUpdates.Add(CreateToolStatusUpdate(toolId, ToolStatuses.MaintenancePending, maintenanceRequired, utcTime));
                        }

                        // Determine if the tool still has an expired maintenance status and needs it
                        bool maintenanceExpired = currentStatuses.Any(s => s.StatusID == (int)ToolStatuses.MaintenanceOverdue);
                        bool expirationResultsRequired = maintenanceGetter.FilterByOverdueMaintenances(localTime).Any(tm => tm.ToolId == toolId);
                        if (maintenanceExpired != expirationResultsRequired)
                        {
                            statusUpdates.Add(CreateToolStatusUpdate(toolId, ToolStatuses.MaintenanceOverdue, maintenanceExpired, utcTime));
                        }
                    }

                    if (statusUpdates.Count > 0)
                    {
                        List<WcfToolChangeUpdate> updates = new List<WcfToolChangeUpdate>
                    {
                        new WcfToolChangeUpdate(toolId, null, null, statusUpdates.ToArray())
                    };

                        try
                        {
                            new ToolChangeLocalUpdater(updates, mInfo.DeviceLocation.Id, mInfo.UserDefinedFieldCache)
                                .Execute(-1, mInfo.EventManager, mInfo.DbConnectionString, true);
                        }
                        catch (ToolControlValidationException t)
                        {
                            // These can happen if a tool is re-assigned, but we got a tool update before we were notified that the tool was assigned.
                            // Since the re-assigning process will trigger this method again, we don't need to retry this change.
                            Log.Write(string.Format("Ignoring error caused by assumed remap: {0}", t));
                        }
                    }
                }, null);
            }
        }

        /// <summary>
        /// Every generated update is tagged AutomatedMaintenanceEventGenerator with no extra
        /// detail, and timeUTC is stored as the status time.
        /// </summary>
        private WcfToolStatusUpdate CreateToolStatusUpdate(int toolId, ToolStatuses statusType, bool isClearing, DateTime timeUTC)
        {
            return new WcfToolStatusUpdate(new WcfToolStatus(toolId, (int)statusType, timeUTC), null, StatusLogReasons.AutomatedMaintenanceEventGenerator, isClearing);
        }
    }
}
