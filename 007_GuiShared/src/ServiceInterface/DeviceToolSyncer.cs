/*
 * Uploads local tool records to the service in batches of 100 and then remaps the local rows using
 * the service's replies. SyncWithService reads every pending update on one short-lived connection,
 * then hands each batch to ToolUpdateToServiceHandleInfoConflict. That method calls UpdateTools.
 * If the service faults with NotUnique errors on Tag, ColorIdTag or CustomerId, it clears that
 * field on the update, adds an InfoConflict status and event logs, and retries once. Each batch's
 * results and logs are written back inside its own TransactionScope, so a batch that throws stops
 * the loop while earlier batches stay committed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Transactions;
using Common;
using Database;
using Database.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using static Common.Log;

namespace GuiShared.ServiceInterface
{
    /// <summary>
    /// All work to sync tools with service when resuming join service
    /// </summary>
    public class DeviceToolSyncer
    {
        public void SyncWithService(IDeviceService service, System.Data.Common.DbConnectionStringBuilder dbConnectionString, int employeeId, IUserDefinedFieldCacheProvider udfCache)
        {
            Log.Write("About to sync tools to service");
            List<WcfToolUpdate> localToolInfoReq;
            // This connection is disposed before the loop, so no connection stays open while the
            // service is being called.
            using (var dbConnection = DalFactory.GetDbConnection(dbConnectionString))
            {
                dbConnection.Open();
                localToolInfoReq = new DeviceToolSyncDb(dbConnection, employeeId, udfCache).GetToolSyncInfoForService();
            }
            int numToSync = localToolInfoReq.Count;
            Log.Write($"Syncing {numToSync} local tools to service in batches of {100}");
            // With 250 pending tools, idx takes the values 0, 100 and 200, and Skip/Take yields
            // batches of 100, 100 and 50. With zero tools the loop never runs and only the log
            // lines are written.
            for (int idx = 0; idx < numToSync; idx = idx + 100)
            {
                List<WcfToolUpdate> batchOfToolsToSync = localToolInfoReq.Skip(idx).Take(100).ToList();
                Log.Write($"Syncing local tools starting at index {idx}");

                List<WcfEventLog> logs;
                // Only the logs are kept here; the retry flag is ignored. syncResults is set
                // whenever this call returns normally, either from the first call or from the
                // corrected retry.
                logs = ToolUpdateToServiceHandleInfoConflict(batchOfToolsToSync, service, out List<WcfToolUpdate> syncResults).logs;
                // The connection is opened inside the scope so that it enlists in the transaction.
                // If RemapDeviceTools throws, Complete is never reached and this batch's local
                // changes roll back.
                using (var scope = new TransactionScope())
                {
                    using (var dbConnection = DalFactory.GetDbConnection(dbConnectionString))
                    {
                        dbConnection.Open();
                        new DeviceToolSyncDb(dbConnection, employeeId, udfCache).RemapDeviceTools(syncResults, logs, true);
                    }
                    scope.Complete();
                }
            }
            Log.Write("Done syncing tools to service");
        }

        /// <summary>
        /// Given a set of tool updates, calls service to sync with info. Service will provide us with the information it has about tools, which may be
        /// conflicting with info we here in this device have. If that's the case, we'll clear the conflicting info (after logging), and retry the call to service. 
        /// The update to the caller of this function applies the new info to the device data similarly in SNYC_TOOLS_FROM_SERVICE after device initiates this as a pull job.
        /// </summary>
        /// <param name="syncResults">List of tool updates returned by service</param>
        /// <param name="toolUpdates">toolUpdates This device's list of tools requesting to sync</param>
        public static (bool syncUploadRetryNeeded, List<WcfEventLog> logs) ToolUpdateToServiceHandleInfoConflict(List<WcfToolUpdate> toolUpdates, IDeviceService service, out List<WcfToolUpdate> syncResults)
        {
            var syncUploadRetryNeeded = false;
            var handleConflictLogs = new List<WcfEventLog>();
            // The out parameter must be assigned on every path that returns, and the try block may
            // not reach its assignment.
            syncResults = null;
            try
            {
                syncResults = service.UpdateTools(toolUpdates);
            }
            catch (FaultException<CustomFault> exc)
            {
                // Only faults that carry validation errors are corrected. A fault without them
                // becomes a ToolControlException carrying the service's condition.
                if (exc.Detail.ValidationErrors != null && exc.Detail.ValidationErrors.Length > 0)
                {
                    Log.Write(Log.Type.Warning, $"Received {exc.Detail.ValidationErrors.Length} validation errors from service, attempting to correct");
                    syncUploadRetryNeeded = true;
                    // One timestamp is shared by every status and log created while handling this
                    // fault.
                    DateTime now = DateTime.UtcNow;
                    foreach (ValidationError validationError in exc.Detail.ValidationErrors)
                    {
                        Log.Write(validationError.LogInfo());
                        // The first error that is not NotUnique aborts the whole batch. Any fields
                        // already cleared for earlier errors stay cleared on the update objects.
                        if (validationError.Type == ValidationErrorTypes.NotUnique)
                        {
                            // The error is matched by ToolID against ItemId, and only the first
                            // matching update is corrected.
                            var problemToolUpdate = toolUpdates.FirstOrDefault(ltu => ltu.ToolID == validationError.ItemId);
                            if (problemToolUpdate != null )
                            {
                                string fieldName;
                                switch (validationError.Field)
                                {
                                    case FieldTypes.Tag:
                                        problemToolUpdate.Tool.Tag = null;
                                        fieldName = GUIStrings.Tag;
                                        break;
                                    case FieldTypes.ColorIdTag:
                                        problemToolUpdate.Tool.ColorTag = null;
                                        fieldName = GUIStrings.ColorIdTag;
                                        break;
                                    case FieldTypes.CustomerId:
                                        problemToolUpdate.Tool.CustomerID = null;
                                        fieldName = GUIStrings.CustomerId;
                                        break;
                                    // Only Tag, ColorIdTag and CustomerId can be cleared; a NotUnique
                                    // on any other field cannot be fixed here.
                                    default:
                                        Log.Write(Log.Type.Error, "Unexpected field identified as NotUnique");
                                        throw new ToolControlException(new ConditionInfo(ConditionCodes.RuleViolation, ConditionLocations.SYNC_RESOLVE_CONFLICT_UNEXPECTED_FIELD, validationError.Field.ToString()));
                                }
                                // One cleared-info log is written per corrected field. It records
                                // whether the tool sits in a pocket (PocketID is non-null), the
                                // conflicting owner and the service's violation value.
                                handleConflictLogs.Add(ToolSyncLogBuilder.InfoClearedDueToConflict(now, problemToolUpdate.Tool.DeviceLocationID, problemToolUpdate.Tool.HomeLocationID, problemToolUpdate.Tool.PocketID != null, problemToolUpdate.ToolID, validationError.UniqueOwnerId, fieldName, validationError.ViolationValue));
                                // A null ToolStatuses counts as having no conflict status. A tool
                                // with errors on both Tag and CustomerId therefore gets one
                                // InfoConflict status and one status log, but two cleared-info
                                // logs.
                                if (problemToolUpdate.ToolStatuses?.Any(s => s.StatusID == (int)ToolStatuses.InfoConflict && s.ToolID == problemToolUpdate.ToolID) != true) //if this tool doesn't already have a conflict status, add one
                                {
                                    // The existing statuses are copied into a list, the new one is
                                    // appended, and the result is stored back as an array.
                                    List<WcfToolStatus> toolStatuses = (problemToolUpdate.ToolStatuses?.ToList()) ?? new List<WcfToolStatus>();
                                    toolStatuses.Add(new WcfToolStatus(problemToolUpdate.ToolID, (int)ToolStatuses.InfoConflict, now, (int?)null, null));
                                    problemToolUpdate.ToolStatuses = toolStatuses.ToArray();
                                    handleConflictLogs.Add(ToolStatusLogBuilder.Added(null, null, problemToolUpdate.ToolID, problemToolUpdate.Tool.HomeLocationID, null, (int)ToolStatuses.InfoConflict, new EventLogInfo
                                    {
                                        DeviceLocationId = problemToolUpdate.Tool.DeviceLocationID
                                    }, now));
                                }
                            }
                            else
                            {
                                Log.Write(Log.Type.Error, "Could not find toolID to correct validation error");
                                throw new ToolControlException(new ConditionInfo(ConditionCodes.RuleViolation, ConditionLocations.SYNC_RESOLVE_CONFLICT_NO_TOOL_ID, validationError.ItemId.ToString()));
                            }
                        }
                        else
                        {
                            throw new ToolControlValidationException(exc.Detail.Condition.Location, exc.Detail.ValidationErrors.ToList());
                        }
                    }
                    Log.Write("Retrying inventory sync");
                    // There is only one retry. Any fault on it, including new validation errors,
                    // becomes a ToolControlException with the retry's condition.
                    try
                    {
                        syncResults = service.UpdateTools(toolUpdates);
                    }
                    catch (FaultException<CustomFault> retryExc)
                    {
                        throw new ToolControlException(retryExc.Detail.Condition);
                    }
                }
                else
                {
                    throw new ToolControlException(exc.Detail.Condition);
                }
            }
            catch (CommunicationObjectFaultedException coExc)
            {
                Log.Write(Log.Type.Error, coExc.Message);
                throw;
            }
            catch (CommunicationObjectAbortedException coExc)
            {
                Write(Log.Type.Error, coExc.Message);
                throw;
            }
            catch (Exception exc)
            {
                Log.Write(exc);
                throw;
            }
            // The flag is true only when corrections were made and the retry succeeded. The log
            // list is empty when the first call succeeded.
            return (syncUploadRetryNeeded, handleConflictLogs);
        }
    }
}
