/*
 * Receives server push notifications for either an admin client or a device client and applies
 * each one to the local database through a GUI updater object. Most callbacks wrap their payload
 * in an updater and hand it to the private ExecuteUpdater. ExecuteUpdater runs the work inside the
 * service wrapper's TryCallbackRequest and, when asked, passes a handler that forwards the
 * resulting ConditionInfo to the optional result callback. A few callbacks only publish their
 * payload on the shared event manager. The device-only callbacks throw NotSupportedException on an
 * admin instance. The display manager passed in supplies the connection string, event manager,
 * device location info and user-defined field cache that all handlers share.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using GuiShared.GuiUpdaters;
using Database;
using Database.ChangeLogging;
using Database.Update;
using Common;

namespace GuiShared.ServiceInterface
{
    /// <summary>
    /// WCF dispatches these callbacks on its own threads rather than marshalling them to the
    /// captured UI synchronization context.
    /// </summary>
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class ServiceCallbacks : IAdminClientServiceCallback, IDeviceServiceCallback
    {
        /// <summary>
        /// Supplies the connection string, event manager, device event info, field cache and
        /// service wrapper used by the handlers.
        /// </summary>
        private readonly IDisplayManagerBase mInfo;
        /// <summary>
        /// Compared with incoming device serial numbers and passed to DeviceGuiUpdater; set to
        /// "ADMIN" when no serial was given.
        /// </summary>
        private readonly string mMySerialNumber;
        /// <summary>
        /// True only when a serial number was supplied; the device-only callbacks check it and
        /// throw when it is false.
        /// </summary>
        private readonly bool mIsDevice;
        /// <summary>
        /// Optional sink for condition results; when it is null, results are dropped by the
        /// null-conditional invoke.
        /// </summary>
        private readonly Action<ConditionLocations, ConditionInfo> mSetResult;

        /// <summary>
        /// A null serial number makes this an admin instance, and any non-null value makes it a
        /// device instance.
        /// </summary>
        public ServiceCallbacks(IDisplayManagerBase info, string mySerialNumber = null, Action<ConditionLocations, ConditionInfo> setResult = null)
        {
            mInfo = info;
            mSetResult = setResult;

            if (mySerialNumber == null)
            {
                mMySerialNumber = "ADMIN";
                mIsDevice = false;
            }
            else
            {
                mMySerialNumber = mySerialNumber;
                mIsDevice = true;
            }
        }

        /// <summary>
        /// This is the default path for plain callbacks: no responsible employee (-1), event logs
        /// not saved, result reported and no validation. It is virtual, so a subclass can intercept
        /// every single-argument update.
        /// </summary>
        protected virtual void ExecuteUpdater(IGuiUpdaterManager manager)
        {
            ExecuteUpdater(manager, -1, false, true);
        }

        /// <summary>
        /// When setCommResult is false, null is passed instead of the handler, so mSetResult is not
        /// invoked for that call. When validate is true, ValidateUpdate runs against the database
        /// before ManageUpdate.
        /// </summary>
        private void ExecuteUpdater(IGuiUpdaterManager manager, int responsibilityEmployeeId, bool saveEventLogs, bool setCommResult, bool validate = false)
        {
            //try-catch needed to place exceptions on condition
            mInfo.ServiceWrapper.TryCallbackRequest(ConditionLocations.ServiceCallbacks, setCommResult ? (Action<ConditionInfo>)(cInfo =>
            {
                mSetResult?.Invoke(ConditionLocations.ServiceCallbacks, cInfo);
            }) : null, () =>
            {
                try
                {
                    // The update is logged before any work, so a failing update still leaves its
                    // type and info in the log.
                    Log.Write(manager.GetUpdateType() + ": " + manager.GetUpdateInfo());
                    if (validate)
                    {
                        // If ValidateUpdate throws, ManageUpdate is skipped and the catch block
                        // below enriches or wraps the exception.
                        manager.ValidateUpdate(mInfo.DbConnectionString);
                    }

                    // The log is stamped with UTC now and the responsible employee; the plain
                    // callbacks pass -1.
                    LogInfo log = new LogInfo(mInfo.DbConnectionString, responsibilityEmployeeId, DateTime.UtcNow);
                    manager.ManageUpdate(log, mInfo.EventManager, saveEventLogs);
                }
                catch (Exception e)
                {
                    // The updater's previous state is added so the condition shows what was in
                    // place before the failed change.
                    string message = $"Update request failed. Previous = {manager.GetPreviousInfo()}";
                    // A ToolControlException keeps its own condition: the message is appended to
                    // its Details on a new line, or becomes the Details when they are empty. The
                    // same exception is then rethrown with its stack intact.
                    if (e is ToolControlException toolControlException)
                    {
                        if (!string.IsNullOrEmpty(toolControlException.Condition.Details))
                        {
                            toolControlException.Condition.Details += Environment.NewLine + message;
                        }
                        else
                        {
                            toolControlException.Condition.Details = message;
                        }

                        throw;
                    }
                    else
                    {
                        // Any other exception becomes a ServerError condition at the updater's
                        // location. The condition carries the original message, the previous state
                        // and the update info, and the original exception is kept as the inner
                        // exception.
                        throw new ToolControlException(new ConditionInfo(ConditionCodes.ServerError, manager.ConditionLocation, e.Message + Environment.NewLine + message + Environment.NewLine + $"Update = {manager.GetUpdateInfo()}"), e);
                    }
                }
            });
        }

        public void OnCertificationUpdated(WcfCertification update)
        {
            ExecuteUpdater(new CertificationGuiUpdater(update));
        }

        public void OnDefaultToolsUpdated(List<WcfDefaultTool> updateList)
        {
            ExecuteUpdater(new DefaultToolGuiUpdater(updateList));
        }

        public void OnDeviceUpdated(WcfDeviceUpdate update)
        {
            // For this instance's own serial, PcInfo, OsVersion and HwInfo are nulled before the
            // updater sees the update. If the update or its device is null, the null-conditional
            // chain skips this step and the update still reaches the updater.
            if (update?.Device?.SerialNumber == mMySerialNumber)
            {
                update.Device.PcInfo = null;
                update.Device.OsVersion = null;
                update.Device.HwInfo = null;
            }

            // The third argument is true for an admin instance and false for a device.
            ExecuteUpdater(new DeviceGuiUpdater(update, mMySerialNumber, !mIsDevice, mInfo.UserDefinedFieldCache));
        }

        public void OnDeviceDrawerSyncUpdated(WcfDeviceDrawerSyncInfo update)
        {
            ExecuteUpdater(new DeviceDrawerSyncGuiUpdater(update));
        }

        public void OnEmployeeUpdated(WcfEmployeeUpdate update)
        {
            ExecuteUpdater(new EmployeeGuiUpdater(update));
        }

        public void OnEventLogsUpdated(WcfEventLog[] updateArray)
        {
            // Event logs are not written by this instance; the array is only published to
            // EventUpdateEvent subscribers.
            mInfo.EventManager.GetEvent<Events.EventUpdateEvent>().Publish(updateArray);
        }
        
        public void OnFileTransferRequest(WcfFileTransferRequest request)
        {
            // This is device-only: an admin instance throws before any updater is built.
            if (!mIsDevice)
            {
                throw new NotSupportedException();
            }

            ExecuteUpdater(new FileTransferGuiRequester(request, -1));
        }

        public void OnFileTransferComplete(WcfFileTransferRequest request)
        {
            // The request is wrapped in a one-element array for the subscribers.
            mInfo.EventManager.GetEvent<Events.FileTransferRequestUpdateEvent>().Publish(new[] { request });
        }

        public void OnGroupUpdated(WcfGroupUpdate update)
        {
            ExecuteUpdater(new GroupGuiUpdater(update));
        }

        /// <summary>
        /// Loads the issued tool, patches only the arguments that have values, and applies the
        /// result as a single tool change with validation, saved event logs and a reported result.
        /// </summary>
        public void OnIssuedToolChangeUpdate(int toolId, int? employeeId, int? locationId, int? locationIdToClear, DateTime? issuedTime, int respEmpId)
        {
            if (!mIsDevice)
            {
                throw new NotSupportedException();
            }

            WcfIssuedTool issuedTool;
            // This connection serves only the lookup and is disposed before ExecuteUpdater runs.
            using (var con = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                con.Open();
                issuedTool = new IssuedToolDb(con).GetById(toolId);
            }

            // A tool with no issued record ends the call after a log line, with nothing thrown or
            // reported.
            if (issuedTool == null)
            {
                Log.Write($"Ignoring update request for not issued tool: {nameof(toolId)}={toolId}");
                return;
            }

            if (issuedTime.HasValue)
            {
                issuedTool.IssuedTime = issuedTime.Value;
            }

            if (employeeId.HasValue)
            {
                issuedTool.EmployeeId = employeeId.Value;
            }

            //the issued tool is not checked in yet so we need to modify it
            if (locationIdToClear.HasValue)
            {
                //Only clear if location to remove is the same as present location
                if (issuedTool.LocationId == locationIdToClear)
                {
                    // GenericId is cleared together with the location. For example, a stored
                    // LocationId of 7 with locationIdToClear 7 sets both to null, while
                    // locationIdToClear 5 leaves them unchanged.
                    issuedTool.LocationId = null;
                    issuedTool.GenericId = null;
                }
            }

            // This runs after the clear, so a new location wins over a clear in the same call. For
            // example, stored 7, clear 7, locationId 9 ends with LocationId 9. Zero or negative
            // means no location, and GenericId is cleared in every case.
            if (locationId.HasValue)
            {
                if (locationId <= 0)
                {
                    issuedTool.LocationId = null;
                }
                else
                {
                    issuedTool.LocationId = locationId.Value;
                }

                issuedTool.GenericId = null;
            }

            // Only the issued-tool part of the change update is filled; every other slot is null.
            List<WcfToolChangeUpdate> updateList = new List<WcfToolChangeUpdate>
            {
                new WcfToolChangeUpdate(toolId, null, new WcfIssuedToolUpdate(issuedTool, respEmpId), null, null, null, null, null, null, null, null, null)
            };

            // A fresh EventLogInfo carries just this device's location and parent location.
            EventLogInfo mEventInfo = new EventLogInfo
            {
                DeviceLocationId = mInfo.EventInfo.DeviceLocationId,
                DeviceParentLocationId = mInfo.EventInfo.DeviceParentLocationId
            };
            // Arguments: the responsible employee, event logs saved, result reported, and
            // validation on.
            ExecuteUpdater(new ToolChangeLocalUpdater(updateList, mEventInfo, mInfo.UserDefinedFieldCache), respEmpId, true, true, true);
        }

        public void OnLocalFileServerUpdated(WcfLocalFileServer update)
        {
            ExecuteUpdater(new LocalFileServerGuiUpdater(update));
        }

        public void OnLocationUpdated(WcfLocationUpdate update)
        {
            // When mInfo.EventInfo is null, -2 is passed as the device location.
            ExecuteUpdater(new LocationGuiUpdater(update, mIsDevice, mInfo.UserDefinedFieldCache, mInfo.EventInfo?.DeviceLocationId ?? -2));
        }

        public void OnLocationContactUpdated(WcfIdRelation update)
        {
            ExecuteUpdater(new LocationContactGuiUpdater(update));
        }

        public void OnLocationGenericUpdate(WcfLocationGeneric update)
        {
            ExecuteUpdater(new LocationGenericGuiUpdater(update));
        }
        
        public void OnLocationTemplateUpdated(WcfTemplateUpdate update)
        {
            ExecuteUpdater(new TemplateGuiUpdater(update));
        }

        public void OnMaintenanceTypeUpdated(WcfMaintenanceType update)
        {
            ExecuteUpdater(new MaintenanceTypeGuiUpdater(update));
        }

        public void OnMasterToolsUpdated(List<WcfMasterToolUpdate> updateList)
        {
            // On a device, the updater gets this device's location and saves event logs. On an
            // admin instance, the location is null and the default path is used.
            if (mIsDevice)
            {
                ExecuteUpdater(new MasterToolGuiUpdater(updateList, mInfo.EventInfo.DeviceLocationId, mInfo.UserDefinedFieldCache), responsibilityEmployeeId: -1, saveEventLogs: true, setCommResult: true);
            }
            else
            {
                ExecuteUpdater(new MasterToolGuiUpdater(updateList, null, mInfo.UserDefinedFieldCache));
            }
        }
       
        public void OnNotificationsUpdated(WcfNotificationUpdate update)
        {
            ExecuteUpdater(new NotificationGuiUpdater(update));
        }

        public void OnParametersUpdated(WcfServiceParameters update)
        {
            ExecuteUpdater(new ServiceParameterGuiUpdater(update));
        }

        public void OnProfileUpdated(WcfProfile update)
        {
            ExecuteUpdater(new ProfilesGuiUpdater(update));
        }
        
        public void OnProfilesGrantingUpdated(WcfProfilesGrantingUpdate update)
        {
            ExecuteUpdater(new ProfilesGrantingGuiUpdater(update));
        }
        
        public void OnReportUpdated(WcfReport update)
        {
            ExecuteUpdater(new ReportGuiUpdater(update));
        }

        public void OnScheduledReportsUpdated(WcfScheduledReport update)
        {
            ExecuteUpdater(new ScheduledReportGuiUpdater(update));
        }
        
        public void OnShiftUpdated(WcfShift update)
        {
            ExecuteUpdater(new ShiftGuiUpdater(update));
        }
        
        public void OnStatusTypeUpdated(WcfStatusType update)
        {
            ExecuteUpdater(new StatusTypeGuiUpdater(update));
        }
        
        public void OnToolUpdated(WcfToolUpdate update)
        {
            ExecuteUpdater(new ToolGuiUpdater(update, mInfo.UserDefinedFieldCache));
        }
        
        /// <summary>
        /// eventLogInfo must not be null, because its device location fields are overwritten with
        /// this device's own. The result is not reported, since setCommResult is false.
        /// </summary>
        public void OnToolChangeUpdate(List<WcfToolChangeUpdate> updates, int respEmpId, EventLogInfo eventLogInfo)
        {
            if (!mIsDevice)
            {
                throw new NotSupportedException();
            }

            eventLogInfo.DeviceLocationId = mInfo.EventInfo.DeviceLocationId;
            eventLogInfo.DeviceParentLocationId = mInfo.EventInfo.DeviceParentLocationId;

            ExecuteUpdater(new ToolChangeLocalUpdater(updates, eventLogInfo, mInfo.UserDefinedFieldCache), respEmpId, true, false, true);
        }

        public void OnToolInstanceMasterUpdate(int toolId, int newMasterToolId, int respEmpId)
        {
            if (!mIsDevice)
            {
                throw new NotSupportedException();
            }

            // mInfo.EventInfo itself is passed, not a copy built here as in the other tool-change
            // handlers.
            ExecuteUpdater(new ToolInstanceMasterToolGuiUpdater(toolId, newMasterToolId, mInfo.EventInfo, mInfo.UserDefinedFieldCache), respEmpId, true, false, true);
        }

        public void OnPocketUpdated(WcfPocket update)
        {
            ExecuteUpdater(new PocketGuiUpdater(update));
        }

        public void OnPocketChangeUpdate(WcfPocket update, int respEmpId)
        {
            if (!mIsDevice)
            {
                throw new NotSupportedException();
            }

            ExecuteUpdater(new PocketChangeLocalUpdater(update), respEmpId, true, false, true);
        }

        public void OnToolResponsibilityUpdate(WcfToolResponsibilityUpdate update, int respEmpId)
        {
            if (!mIsDevice)
            {
                throw new NotSupportedException();
            }

            // Event logs are saved only when update.IsReleasing is true, and no result is
            // reported.
            ExecuteUpdater(new ToolResponsibilityLocalUpdater(update, mInfo.EventInfo.DeviceLocationId, mInfo.UserDefinedFieldCache), respEmpId, update.IsReleasing, false, true);
            // This publishes false on ServiceConnectionPulseEvent after the updater call returns.
            mInfo.EventManager.GetEvent<Events.ServiceConnectionPulseEvent>().Publish(false);
        }

        public void OnToolResponsibilityUpdateComplete(int toolId, int deviceLocationId)
        {
            mInfo.EventManager.GetEvent<Events.ToolResponsibilityUpdateEvent>().Publish(toolId);
        }

        public void OnUnitUpdated(WcfUnit update)
        {
            ExecuteUpdater(new UnitsGuiUpdater(update));
        }

        public void OnVerificationUpdated(WcfVerificationUpdate update)
        {
            ExecuteUpdater(new VerificationGuiUpdater(update));
        }

        public void OnLocationTreeUpdated(WcfLocationClosure[] update)
        {
            ExecuteUpdater(new LocationTreeGuiUpdater(update));
        }

        public void OnAuditTypeUpdated(WcfAuditTypeUpdate update)
        {
            ExecuteUpdater(new AuditTypeGuiUpdater(update));
        }

        public void OnCustomizationUpdated(WcfCustomizationUpdate update)
        {
            ExecuteUpdater(new CustomizationGuiUpdater(update));
        }

        public void OnUserDefinedFieldUpdated(WcfUserDefinedField update)
        {
            ExecuteUpdater(new UserDefinedFieldGuiUpdater(update));
        }

        public void OnSeatAttendantLoginRequest(int respEmpId)
        {
            if (!mIsDevice)
            {
                throw new NotSupportedException();
            }

            // The attendant login log is built for this device's location with respEmpId as the
            // current employee. It is stored through EventLogGuiUpdater with logs saved and no
            // result reported.
            EventLogInfo mEventInfo = new EventLogInfo
            {
                DeviceLocationId = mInfo.EventInfo.DeviceLocationId,
                DeviceParentLocationId = mInfo.EventInfo.DeviceParentLocationId,
                CurrentEmployeeId = respEmpId
            };
            WcfEventLog log = AccessLogBuilder.ToolCribAttendantLogin(mEventInfo);
            ExecuteUpdater(new EventLogGuiUpdater(new List<WcfEventLog> { log }), respEmpId, true, false);
        }

        public void OnSeatAttendantLogoutRequest(int respEmpId)
        {
            if (!mIsDevice)
            {
                throw new NotSupportedException();
            }

            // Same as the login request, but builds the attendant logout log instead.
            EventLogInfo mEventInfo = new EventLogInfo
            {
                DeviceLocationId = mInfo.EventInfo.DeviceLocationId,
                DeviceParentLocationId = mInfo.EventInfo.DeviceParentLocationId,
                CurrentEmployeeId = respEmpId
            };
            WcfEventLog log = AccessLogBuilder.ToolCribAttendantLogout(mEventInfo);
            ExecuteUpdater(new EventLogGuiUpdater(new List<WcfEventLog> { log }), respEmpId, true, false);
        }

        public void OnSeatSessionStartRequest(EventLogInfo eventInfo, int sessionEmpId)
        {
            if (!mIsDevice)
            {
                throw new NotSupportedException();
            }

            // The caller's eventInfo is modified in place to carry this device's location and
            // parent location.
            eventInfo.DeviceLocationId = mInfo.EventInfo.DeviceLocationId;
            eventInfo.DeviceParentLocationId = mInfo.EventInfo.DeviceParentLocationId;

            WcfEventLog log = AccessLogBuilder.SessionStarted(eventInfo, sessionEmpId, null);
            EventLogGuiUpdater updater = new EventLogGuiUpdater(new List<WcfEventLog> { log });
            // CurrentEmployeeId.Value throws InvalidOperationException when it is empty, after the
            // log has already been built.
            ExecuteUpdater(updater, eventInfo.CurrentEmployeeId.Value, true, false);
        }

        public void OnSeatSessionCompleteRequest(EventLogInfo eventInfo, int sessionEmpId)
        {
            if (!mIsDevice)
            {
                throw new NotSupportedException();
            }

            eventInfo.DeviceLocationId = mInfo.EventInfo.DeviceLocationId;
            eventInfo.DeviceParentLocationId = mInfo.EventInfo.DeviceParentLocationId;

            // The log object is kept because its EventTime is reused for the pending record below.
            WcfEventLog log = AccessLogBuilder.SessionCompleted(eventInfo, sessionEmpId);
            EventLogGuiUpdater updater = new EventLogGuiUpdater(new List<WcfEventLog> { log });
            ExecuteUpdater(updater, eventInfo.CurrentEmployeeId.Value, true, false);

            // The pending Session record is written after the log updater runs and uses
            // the log's own EventTime. SessionID must be non-null.
            using (var con = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                con.Open();
                PendingUpdateDb pdb = new PendingUpdateDb(con);
                // The pending Session update is tagged with this device's location id.
                pdb.UpdateForDevice(new WcfPendingUpdate(PendingUpdateTypes.Session, eventInfo.SessionID.Value, log.EventTime)
                {
                    LocationId = mInfo.EventInfo.DeviceLocationId
                });
            }
        }

        public void OnToolQuantityMonitorUpdated(WcfToolQuantityMonitor update)
        {
            ExecuteUpdater(new ToolQuantityMonitorGuiUpdater(update));
        }

        public void OnCompartmentUpdated(List<WcfCompartmentUpdate> update)
        {
            // The whole list of compartment updates goes to a single updater.
            ExecuteUpdater(new CompartmentGuiUpdater(update));
        }

        public void OnWorkOrderWhiteListUpdated(WcfWorkOrderWhiteListUpdate update)
        {
            ExecuteUpdater(new WorkOrderWhiteListGuiUpdater(update));
        }

        public void OnAutomationUpdated(WcfAutomation update)
        {
            ExecuteUpdater(new AutomationGuiUpdater(update));
        }

        public void OnIssueRuleUpdated(WcfIssueRule update)
        {
            ExecuteUpdater(new IssueRuleGuiUpdater(update));
        }

        public void OnCategoryUpdated(WcfCategoryUpdate update)
        {
            ExecuteUpdater(new CategoryGuiUpdater(update));
        }
    }
}
