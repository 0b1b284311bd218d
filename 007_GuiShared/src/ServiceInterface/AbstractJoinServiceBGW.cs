/*
 * Joins this device to a service on a BackgroundWorker thread and turns the outcome into a cancel
 * flag or an error. OnDoWork wraps JoinService, which runs a fixed sequence: open the service
 * channel, send the join request, open the streaming channel, check the software version, fetch
 * the stream token and the license, then ask (or decide automatically) whether to restore a backup
 * or merge. It finishes with the token handshake, then either restores from backup or syncs in
 * merge mode, then downloads device keys and stores connection info. Dialog callbacks record the
 * user's choice in mIsRestore and mDeactivateBackup and release the worker through a
 * ManualResetEvent; the later steps read those fields. mStreamService and mInfo.StreamToken must
 * be set before any streaming download runs. Subclasses supply the connector, kit handler and time
 * syncer.
 */
using System;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.ServiceModel.Channels;
using System.Threading;
using System.Transactions;
using Common;
using Database;
using Database.Getters;
using Database.Update;
using static GuiShared.Events;
using GuiShared.FileManagement;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace GuiShared.ServiceInterface
{
    /// <summary>
    /// Abstract worker that subclasses finish by supplying the service connector, kit handler and
    /// time syncer used during the join.
    /// </summary>
    [DesignerCategory("Code")]
    public abstract class AbstractJoinServiceBGW : BackgroundWorker
    {
        #region Protected Fields

        /// <summary>
        /// Device context shared by every step: database connection string, parameter caches,
        /// stream token, event manager, and the owner passed to dialogs.
        /// </summary>
        protected IDeviceInfoBase mInfo;
        /// <summary>
        /// Credentials and connection parameters for the join. The same object is saved to the
        /// database before a restart and again after a successful connect.
        /// </summary>
        protected JoinServiceInfo mJoinInfo;
        /// <summary>
        /// Service reply to JoinServiceStart, set in JoinService. Later steps read the token,
        /// backup flag, streaming port, joining location and joining serial number from it.
        /// </summary>
        protected WcfDeviceJoinServiceInfo mServiceJoinResponseInfo;
        /// <summary>
        /// Starts as the serial number given to the constructor. After a merge sync it may be
        /// replaced by the joining serial number returned by the service.
        /// </summary>
        protected string mDeviceSerialNumber;

        #endregion

        #region Private Fields

        /// <summary>
        /// Created in JoinService and released in Dispose.
        /// </summary>
        private DeviceServiceConnectionManager mConnectionManager;
        private IDeviceServiceConnector mServiceConnector;
        /// <summary>
        /// When true, JoinService stops after the version check, prompts for a restart and throws
        /// RestartRequired instead of finishing the join.
        /// </summary>
        private readonly bool mRestartRequired;
        /// <summary>
        /// Streaming channel opened on the port the service returns. The license, update, backup
        /// file and device key downloads all go through it.
        /// </summary>
        private IFileStreamService mStreamService;
        /// <summary>
        /// Nothing in this class sets this handle, so each WaitOne(1000) on it works as a
        /// one-second pause between cancellation checks.
        /// </summary>
        private readonly AutoResetEvent mCallbackWaitHandle = new AutoResetEvent(false);
        /// <summary>
        /// Set only by OnBackupRestoreResponse when restore is chosen. The base IsRestore returns
        /// it.
        /// </summary>
        private bool mIsRestore;
        /// <summary>
        /// True only when the user declines restore and then accepts the scrap prompt. It is passed
        /// to the merge sync.
        /// </summary>
        private bool mDeactivateBackup;

        #endregion

        #region Protected Methods

        /// <summary>
        /// WorkerReportsProgress must be true or ReportProgress, used by Report, throws
        /// InvalidOperationException. WorkerSupportsCancellation lets CancellationPending become
        /// true for the polling loops.
        /// </summary>
        protected AbstractJoinServiceBGW(IDeviceInfoBase info, string deviceSerialNumber, JoinServiceInfo joinInfo, bool restartRequired)
        {
            WorkerReportsProgress = true;
            WorkerSupportsCancellation = true;
            mJoinInfo = joinInfo;
            mDeviceSerialNumber = deviceSerialNumber;
            mInfo = info;
            mRestartRequired = restartRequired;
        }

        protected abstract IDeviceServiceConnector CreateServiceConnector();

        protected abstract IJoinServiceKitHandler CreateKitHandler();

        protected abstract IServiceTimeSyncer CreateTimeSyncer();

        /// <summary>
        /// Any exception from disposing the connection manager is logged, so base.Dispose still
        /// runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                mConnectionManager?.Dispose();
                mConnectionManager = null;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// TryServiceOp returns a condition. ProcessCancelled becomes e.Cancel. Any other
        /// non-success goes to DoWorkErrorHandler with the returned exception, or with a new one
        /// built from the condition when none was returned.
        /// </summary>
        protected override void OnDoWork(DoWorkEventArgs e)
        {
            var conditionInfo = mInfo.ServiceWrapper.TryServiceOp(ConditionLocations.JoinService_387,
                JoinService, out var ex);
            if (conditionInfo.Condition == ConditionCodes.ProcessCancelled)
            {
                e.Cancel = true;
            }
            else if (conditionInfo.Condition != ConditionCodes.Success)
            {
                DoWorkErrorHandler(ex ?? new ToolControlException(conditionInfo));
            }
        }

        /// <summary>
        /// By default the exception is rethrown, and BackgroundWorker passes it to
        /// RunWorkerCompleted as Error. Subclasses may override to handle it differently.
        /// </summary>
        protected virtual void DoWorkErrorHandler(ToolControlException tce) => throw tce;

        /// <summary>
        /// Read twice in JoinService: once before the backup dialogs, when the base value is still
        /// false, and once after the handshake to choose restore or merge. An override can force
        /// restore from the start.
        /// </summary>
        protected virtual bool IsRestore => mIsRestore;

        /// <summary>
        /// The group id is sent as the percentProgress argument, so progress handlers must read
        /// ProgressPercentage as a ReportProgressGroupingIds value (1 to 3), not as a percentage.
        /// Each report is followed by a 100 ms sleep on the worker thread.
        /// </summary>
        protected void Report(ReportProgressGroupingIds group, string message)
        {
            ReportProgress((int)group, message);
            Thread.Sleep(100);
        }

        #endregion

        #region Private Methods

        #region Main Thread

        /// <summary>
        /// Each step throws on failure, so the first failing step ends the join and later steps
        /// never run. The service channel must be open before JoinServiceStart, and the streaming
        /// channel needs the port from that reply.
        /// </summary>
        private void JoinService()
        {
            mServiceConnector = CreateServiceConnector();
            // The connection manager is kept in a field so Dispose can release it even when a
            // later step throws.
            mConnectionManager = new DeviceServiceConnectionManager(mDeviceSerialNumber, mJoinInfo.ServiceConnectionParams, mInfo, mServiceConnector, CreateTimeSyncer());

            if (IsRestore)
            {
                Report(ReportProgressGroupingIds.Connecting, GUIStrings.Connecting + ": " + GUIStrings.Restore);
            }
            else
            {
                Report(ReportProgressGroupingIds.Connecting, GUIStrings.Connecting);
            }

            var serviceInterface = mConnectionManager.GetServiceInterface();
            ConnectToServiceAsync((IChannel)serviceInterface);

            // The reply is kept in mServiceJoinResponseInfo because the dialog callbacks,
            // handshake and sync steps all read it.
            mServiceJoinResponseInfo = JoinServiceInitiate(serviceInterface);
            Log.Write(mServiceJoinResponseInfo.LogInfo());

            mStreamService = mServiceConnector.MakeStreamChannelFactory(mJoinInfo.ServiceConnectionParams,
                mServiceJoinResponseInfo.ConnectionInfo.StreamingPort).CreateChannel();

            // Returns only when the service runs the same software. A mismatch always ends in an
            // exception, because DownloadSoftwareUpdate throws on every path.
            HandleSoftwareCompatibility(mServiceJoinResponseInfo);

            mInfo.UserDefinedFieldCache?.RefreshCache();

            // The restart prompt is launched before the throw. The throw ends the worker while the
            // prompt stays on screen until the user acknowledges it.
            if (mRestartRequired)
            {
                RestartToLeaveOldService();
                throw new ToolControlException(new ConditionInfo(ConditionCodes.RestartRequired, ConditionLocations.Join_ExceptionOccurred_23));
            }

            // The stream token must exist before DownloadLicenseFile, because the license is
            // fetched through StreamingInfoBasic using mInfo.StreamToken.
            GetStreamingToken(serviceInterface);

            if (!DownloadLicenseFile())
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.ServiceNotLicensed, ConditionLocations.Join_ExceptionOccurred_23));
            }

            DeviceKeyGetter.Delete();
            bool cancelled = false;
            // The worker blocks here until ProcessServiceResponse, or one of the dialog callbacks
            // it starts, calls Set. Every outcome path ends in Set, and the cancel paths first
            // flip the captured cancelled flag.
            var proceedEvent = new ManualResetEvent(false);
            ProcessServiceResponse(() =>
            {
                cancelled = true;
            }, proceedEvent);
            proceedEvent.WaitOne();
            if (cancelled)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.JoinService_387));
            }

            // Runs only after the restore, merge or cancel decision, so a cancelled join never
            // stores the device token.
            TokenHandshake(serviceInterface);

            var serviceInfo = serviceInterface.GetServiceInfo();
            if (IsRestore)
            {
                Report(ReportProgressGroupingIds.Synchronizing, GUIStrings.Synchronization + ": " + GUIStrings.Restore);
                // Restore path: backup files and the database come from the service. The
                // pending-update and file-request queues are not filled.
                DownloadFromServiceBackup(serviceInfo);
                Report(ReportProgressGroupingIds.Synchronizing, null);
            }
            else
            {
                Report(ReportProgressGroupingIds.Synchronizing, GUIStrings.Synchronization);
                // Merge path: local data is synced with the service, then pending updates and file
                // transfer requests are queued for later data windows.
                SyncDeviceDataWithService(serviceInterface, serviceInfo);
                AddPendingUpdateForAsyncDataTransfer();
                AddFileTransferRequestsForBackups();
                Report(ReportProgressGroupingIds.Synchronizing, null);
            }

            // The connection and credentials are saved only after the data step succeeds.
            DeviceKeyGetter.DownloadFromService(new StreamingInfoBasic(mStreamService, mInfo.StreamToken));
            StoreServiceInfoAfterConnect();

            ClearMacAddresses();
        }

        /// <summary>
        /// Three cases. In auto-recovery mode a backup is restored without asking, and a missing
        /// backup cancels the join. With a backup at a location type that supports the merge
        /// option, a Yes/No/Cancel dialog decides. Otherwise the join proceeds straight to merge.
        /// </summary>
        private void ProcessServiceResponse(Action cancelCallback,
            ManualResetEvent proceedEvent)
        {
            if (mJoinInfo.IsAutoDbRecoveryMode)
            {
                if (mServiceJoinResponseInfo.BackupIsAvailable)
                {
                    // Only exit case for auto recovery is successful backup/restore operation
                    OnBackupRestoreResponse(true, cancelCallback, proceedEvent, true);
                }
                else
                {
                    Report(ReportProgressGroupingIds.Connecting, GUIStrings.BackupNotFound);
                    // With no backup there is nothing to recover from, so the join is cancelled.
                    // Set must still run or the worker waits forever at WaitOne.
                    cancelCallback?.Invoke();
                    proceedEvent.Set();
                }
            }
            else if (mServiceJoinResponseInfo.BackupIsAvailable &&
                     mInfo.DeviceLocation.LocationType.SupportsServiceJoinMergeOption())
            {
                Report(ReportProgressGroupingIds.Connecting, GUIStrings.DeviceBackupAvailable);
                var btns = new System.Collections.Generic.List<ScreenObjectSelectorDisplay>
                {
                    new ScreenObjectSelectorDisplay(GUIStrings.Yes, () =>
                    {
                        OnBackupRestoreResponse(true, cancelCallback, proceedEvent, false);
                    }, mInfo, isPartOfDialog: true),
                    new ScreenObjectSelectorDisplay(GUIStrings.No, () =>
                    {
                        OnBackupRestoreResponse(false, cancelCallback, proceedEvent, false);
                    }, mInfo, isPartOfDialog: true),
                    new ScreenObjectSelectorDisplay(GUIStrings.Cancel, () =>
                    {
                        cancelCallback?.Invoke();
                        proceedEvent.Set();
                    }, mInfo, isPartOfDialog: true)
                };
                // Launch returns without waiting; the chosen button's callback later completes the
                // decision on the event.
                new DialogMultiButtonVM(mInfo, GUIStrings.ServiceJoinBackupAvailablePrompt, btns).Launch();
            }
            else
            {
                Report(ReportProgressGroupingIds.Connecting, GUIStrings.ServiceJoinAccepted);
                proceedEvent.Set();
            }
        }

        /// <summary>
        /// Yes means restore and releases the worker at once. No opens a second prompt about
        /// scrapping the previous tools, so the worker stays blocked until that chain ends. The
        /// last argument only changes the wording of the progress message.
        /// </summary>
        private void OnBackupRestoreResponse(bool response,
            Action cancelCallback,
            ManualResetEvent proceedEvent,
            bool wasAutoAcceptedByRestore)
        {
            if (response)
            {
                mIsRestore = true;
                Report(ReportProgressGroupingIds.Connecting, GUIStrings.ServiceJoinAccepted + "\n" + (wasAutoAcceptedByRestore ? GUIStrings.AttemptingRecovery : GUIStrings.UserSelected) + ": " + GUIStrings.Restore + " " + GUIStrings.Backup);
                proceedEvent.Set();

            }
            else
            {
                new DialogOverlayVM(GUIStrings.ServiceJoinBackupScrapPrompt,
                    mInfo,
                    r => OnBackupScrapResponse(r, cancelCallback, proceedEvent)).Launch();
            }
        }

        /// <summary>
        /// Accepting the scrap prompt sets mDeactivateBackup and proceeds with merge. Declining
        /// resets it to false and asks whether to leave the backup active.
        /// </summary>
        private void OnBackupScrapResponse(bool response, Action cancelCallback, ManualResetEvent proceedEvent)
        {
            if (response)
            {
                Report(ReportProgressGroupingIds.Connecting, GUIStrings.ServiceJoinAccepted + ": "
                                                             + GUIStrings.DeviceBackupAvailable + "\n"
                                                             + GUIStrings.UserSelected + ": "
                                                             + GUIStrings.No + " "
                                                             + GUIStrings.Restore + ", "
                                                             + GUIStrings.ScrapPreviousTools);
                mDeactivateBackup = true;
                proceedEvent.Set();
            }
            else
            {
                mDeactivateBackup = false;
                new DialogOverlayVM(GUIStrings.ServiceJoinBackupLeaveActivePrompt,
                    mInfo,
                    r => OnBackupLeaveActiveResponse(r, cancelCallback, proceedEvent)).Launch();
            }
        }

        /// <summary>
        /// Yes proceeds with merge and keeps the previous tools. No cancels the join. Either way
        /// Set releases the worker, and that ends the dialog chain.
        /// </summary>
        private void OnBackupLeaveActiveResponse(bool response,
            Action cancelCallback,
            ManualResetEvent proceedEvent)
        {
            if (response)
            {
                Report(ReportProgressGroupingIds.Connecting, GUIStrings.ServiceJoinAccepted + ": "
                                                             + GUIStrings.DeviceBackupAvailable + "\n"
                                                             + GUIStrings.UserSelected + ": "
                                                             + GUIStrings.No + " "
                                                             + GUIStrings.Restore + ", "
                                                             + GUIStrings.PreservePreviousTools);
            }
            else
            {
                Report(ReportProgressGroupingIds.Connecting, GUIStrings.ServiceJoinAccepted + ": "
                                                             + GUIStrings.DeviceBackupAvailable + "\n"
                                                             + GUIStrings.UserSelected + ": "
                                                             + GUIStrings.No + " "
                                                             + GUIStrings.Restore + ", "
                                                             + GUIStrings.Cancel);
                // Called directly, not with ?., unlike the other cancel paths. JoinService always
                // passes a non-null callback.
                cancelCallback();
            }
            proceedEvent.Set();
        }

        /// <summary>
        /// BeginOpen starts the open without blocking. The loop checks for cancellation about once
        /// per second, and EndOpen then raises any error from the open itself.
        /// </summary>
        private void ConnectToServiceAsync(IChannel serviceChannel)
        {
            Report(ReportProgressGroupingIds.Connecting, GUIStrings.Connecting);

            var connectResult = serviceChannel.BeginOpen(null, null);
            while (!connectResult.IsCompleted)
            {
                if (CancellationPending)
                {
                    Log.Write(Log.Type.Warning,
                        "User cancelled join service process");
                    // OperationCanceledException leaves the worker here; how it maps to a
                    // condition depends on TryServiceOp.
                    throw new OperationCanceledException("User cancelled operation");
                }

                mCallbackWaitHandle.WaitOne(1000);
            }

            serviceChannel.EndOpen(connectResult);
        }

        /// <summary>
        /// Badge credentials send the badge value with a null hash. Any other credential type sends
        /// the user name with the hashed login.
        /// </summary>
        private WcfDeviceJoinServiceInfo JoinServiceInitiate(IDeviceService serviceInterface)
        {
            Report(ReportProgressGroupingIds.Connecting, GUIStrings.JoinRequest);

            return serviceInterface.JoinServiceStart(mDeviceSerialNumber, 
                "9.18.1.0403", (int)mJoinInfo.CredentialType,
                mJoinInfo.CredentialType == AuthenticationCredentialTypes.Badge
                    ? mJoinInfo.BadgeCredential
                    : mJoinInfo.UserNameCredential, 
                mJoinInfo.CredentialType == AuthenticationCredentialTypes.Badge
                    ? null
                    : mJoinInfo.HashedUserLogin);
        }

        /// <summary>
        /// The device version string is compared for exact equality with the service's. On a
        /// mismatch, a non-null, non-success compatibility result aborts. Otherwise the credentials
        /// are saved so the join can resume, and the update is downloaded.
        /// </summary>
        private void HandleSoftwareCompatibility(WcfDeviceJoinServiceInfo serviceJoinResponse)
        {
            // check if we're connecting to service with matching software
            if (serviceJoinResponse.ConnectionInfo.SoftwareVersion == "9.18.1.0403")
            {
                Log.Write("Software version 9.18.1.0403 matches service");
                return;
            }

            Log.Write("Service software version " + serviceJoinResponse.ConnectionInfo.SoftwareVersion + " does not match device version 9.18.1.0403");

            // verify they're within the same software set (e.g. upgrading software version, but still use same serverset),
            // don't proceed if they are not, or if they are from a serverset that isn't upgradeable at all
            var updateCompatibility = UpdateFileGetter.CheckForUpdateCompatibility("9.18.1.0403",
                                                                                            serviceJoinResponse.ConnectionInfo.SoftwareVersion,
                                                                                            mInfo);
            // A null compatibility result is treated like success and continues to the update
            // download.
            if (updateCompatibility != null && updateCompatibility.Condition != ConditionCodes.Success)
            {
                throw new ToolControlException(updateCompatibility);
            }

            StoreCredentialsForRestart();
            DownloadSoftwareUpdate(serviceJoinResponse.ConnectionInfo.SoftwareVersion);
        }

        /// <summary>
        /// The credentials are saved before the prompt, so the join can resume after the
        /// reinitialize that the acknowledgement triggers.
        /// </summary>
        private void RestartToLeaveOldService()
        {
            Log.Write("Initiating required restart");
            StoreCredentialsForRestart();
            new MessageOverlayVM(GUIStrings.RestartRequiredAutoResume, mInfo, OnRequiredRestartAcknowledged).Launch();
        }

        /// <summary>
        /// Publishing WindowReinitializeRequestEvent is the only effect of acknowledging the
        /// restart message.
        /// </summary>
        private void OnRequiredRestartAcknowledged()
        {
            Log.Write("User input");
            mInfo.EventManager.GetEvent<WindowReinitializeRequestEvent>().Publish(new ReinitCustomInfo());
        }

        /// <summary>
        /// The connection opened inside the TransactionScope joins its transaction. If the store
        /// throws, Complete is skipped and the write rolls back.
        /// </summary>
        protected virtual void StoreCredentialsForRestart()
        {
            Log.Write("Saving join info to database to resume after software update or required restart");
            using (var scope = new TransactionScope())
            {
                using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    conn.Open();

                    DeviceServiceResumeJoin.StoreCredentialsForRestart(mJoinInfo, conn);
                    scope.Complete();
                }
            }
            Log.Write("DONE Saving join info to database to resume after software update or required restart");
        }

        /// <summary>
        /// The token is written to the DTS device parameter first, then confirmed with the service,
        /// then copied into the in-memory parameters. If the service call throws, the database
        /// already holds the token but the cache does not.
        /// </summary>
        private void TokenHandshake(IDeviceService serviceChannel)
        {
            Log.Write("Storing device token");
            using (DbConnection connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();

                new DeviceParametersDb(connection).UpdateSingleParameter(ParameterNamesDevice.DTS,
                    mServiceJoinResponseInfo.DeviceToken);
            }

            Log.Write("Calling service to confirm token storage");
            serviceChannel.JwtTokenAuthenticate(mServiceJoinResponseInfo.DeviceToken);
            // note that both the database and parameter cache must be updated so that the
            // CatalogOrderPendingUpdater can use the token without restarting the device
            mInfo.DeviceParameters.DeviceTokenString = mServiceJoinResponseInfo.DeviceToken;
            Log.Write("Token handshake completed");
        }

        /// <summary>
        /// Sets mInfo.StreamToken, which every later StreamingInfoBasic in this class depends on.
        /// </summary>
        private void GetStreamingToken(IDeviceService serviceChannel)
        {
            Log.Write("Requesting stream token");
            mInfo.StreamToken = serviceChannel.StreamTokenRequest();
            Log.Write("Stream token received");
        }

        /// <summary>
        /// The database write is transactional and its failure propagates. The recovery file is
        /// best effort: its errors are only logged and the join still succeeds.
        /// </summary>
        protected virtual void StoreServiceInfoAfterConnect()
        {
            Log.Write("Saving connection info to database");
            using (var scope = new TransactionScope())
            {
                using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    conn.Open();

                    DeviceServiceResumeJoin.StoreCredentialsForConnect(mJoinInfo, conn);
                    scope.Complete();
                }
            }
            Log.Write("DONE Saving connection info to database");

            Log.Write("Saving connection info to recovery file");
            try
            {
                var recoveryInfo = new DeviceRecoveryInfo(mDeviceSerialNumber, mJoinInfo.ServiceConnectionParams);
                recoveryInfo.WriteToFile();
                Log.Write("DONE Saving connection info to recovery file");
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Data pieces that don't require regular streaming are device info and compartment info.
        /// Add pending updates to the device to synchronize on the next earliest device window.
        /// </summary>
        protected virtual void AddPendingUpdateForAsyncDataTransfer()
        {
            // Example: with a location type that has compartments and three compartments in the
            // database, the list holds five entries: the device entry, the entry numbered -2, and
            // one per compartment.
            Log.Write("Adding PendingUpdate for async data transfers");
            Report(ReportProgressGroupingIds.Synchronizing, GUIStrings.Synchronization + ": " + GUIStrings.DeviceInfo);
            using (DbConnection connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();

                // Separately from the list below, DeviceParametersDb records a pending update for
                // the device parameters.
                new DeviceParametersDb(connection).AddPendingUpdate();
                var pending = new System.Collections.Generic.List<WcfPendingUpdate>()
                {
                    new WcfPendingUpdate
                    {
                        TimeUpdated = DateTime.UtcNow,
                        LocationId = mServiceJoinResponseInfo.JoiningLocationId,
                        UpdateType = PendingUpdateTypes.Device
                    }
                };

                if (mInfo.DeviceLocation.LocationType.HasCompartments())
                {
                    pending.Add(new WcfPendingUpdate(PendingUpdateTypes.Compartment, -2, DateTime.UtcNow)
                    {
                        LocationId = mServiceJoinResponseInfo.JoiningLocationId,
                    });

                    // Add pending update for each compartment
                    foreach (var compartment in new WcfCompartmentGetter(connection).GetAll())
                    {
                        pending.Add(new WcfPendingUpdate(PendingUpdateTypes.Compartment, compartment.CompartmentNumber, DateTime.UtcNow)
                        {
                            LocationId = mServiceJoinResponseInfo.JoiningLocationId,
                        });
                    }
                }

                // All entries are written in one call, each tagged with the joining location id
                // from the service reply.
                new PendingUpdateDb(connection).UpdateForDevice(pending, DateTime.UtcNow);
            }
            Log.Write("DONE");
        }

        /// <summary>
        /// Add requests to the SQL cache for large backup files to download durign next
        /// device data window, or in this session if the download is currently available.
        /// </summary>
        protected virtual void AddFileTransferRequestsForBackups()
        {
            // Only the requests are stored here. The transfers happen later through the stored
            // requests.
            Log.Write("START");
            Report(ReportProgressGroupingIds.Synchronizing, GUIStrings.Backup + ": " + GUIStrings.Files);
            using (DbConnection connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();

                var fileXfrReqDb = new FileTransferRequestDb(connection);

                ((FileTypes[])Enum.GetValues(typeof(FileTypes)))
                    .Where(t => t.IsBackedUpFromDevice(mInfo.DeviceParameters.HardwareConfig))
                    .ToList()
                    .ForEach(t =>
                    {
                        // indexed files are on device only
                        if (t.IsDrawerIndexed())
                        {
                            // Drawer-indexed types get one request per index from 1 to 14. Other
                            // types get a single request with index 0. Example: two indexed types
                            // and three plain types produce 2×14+3 = 31 requests.
                            for (int i = 1; i <= 14; ++i)
                            {
                                fileXfrReqDb.Add(new WcfFileTransferRequest
                                {
                                    Type = t,
                                    SerialNumber = mServiceJoinResponseInfo.JoiningSerialNumber,
                                    TypeIndex = i
                                });
                            }
                        }
                        // non-indexed files are on serivce only
                        else
                        {
                            fileXfrReqDb.Add(new WcfFileTransferRequest
                            {
                                Type = t,
                                SerialNumber = mServiceJoinResponseInfo.JoiningSerialNumber,
                                TypeIndex = 0
                            });
                        }
                    });
            }
            Log.Write("DONE");
        }

        /// <summary>
        /// Every path out of this method throws: cancel gives OperationCanceledException, a failed
        /// download gives its condition, an accepted update gives RestartRequired, and a declined
        /// one gives IncorrectSoftwareVersion.
        /// </summary>
        private void DownloadSoftwareUpdate(string newSoftwareVersion)
        {
            Report(ReportProgressGroupingIds.StopMessages, GUIStrings.Downloading + ": " + GUIStrings.SoftwareUpdate + " (" + newSoftwareVersion + ")");
            Log.Write("Downloading software update " + newSoftwareVersion);

            // downloadResult stays null until either the error callback stores the failure
            // condition or the task body stores Success after Execute. The loop below polls for it
            // about once per second.
            ConditionInfo downloadResult = null;
            ErrorHandlerFactory.BackgroundTaskWithErrorCallback(ConditionLocations.JoinService_DownloadUpdate_1657, (e) =>
                downloadResult = e, () =>
            {
                new UpdateFileGetter(mInfo.ApplicationType.GetUpdateFileType(),
                    new StreamingInfoBasic(mStreamService, mInfo.StreamToken)).Execute();
                downloadResult = new ConditionInfo(ConditionCodes.Success, ConditionLocations.JoinService_DownloadUpdate_1657);
            });
            while (downloadResult is null)
            {
                // Do not show see UpdateDownloadCantCancel here because we don't
                // need to show the update operation to the GUI, that will occur on startup
                if (CancellationPending)
                {
                    Log.Write(Log.Type.Warning,
                        "User cancelled join service process");
                    throw new OperationCanceledException("User cancelled operation");
                }
                mCallbackWaitHandle.WaitOne(1000);
            }
            if (downloadResult.Condition != ConditionCodes.Success)
            {
                throw new ToolControlException(downloadResult);
            }

            Report(ReportProgressGroupingIds.StopMessages, GUIStrings.Downloading + ": " + GUIStrings.SoftwareUpdate + " (" + newSoftwareVersion + ") " + GUIStrings.Complete);

            // Null means no answer yet. The dialog callback sets it to true or false, and the loop
            // below waits for that while still honouring cancellation.
            bool? updateAccepted = null;
            new DialogOverlayVM(string.Format(GUIStrings.VerifySoftwareUpdate, 
                "9.18.1.0403", newSoftwareVersion), mInfo, 
                response =>
                {
                    if (response)
                    {
                        Log.Write("Update accepted");
                        // Accepting publishes a shutdown request carrying the new version and
                        // update file type. This worker then ends with RestartRequired.
                        mInfo.EventManager.GetEvent<ShutdownRequestEvent>()
                            .Publish(new ShutdownRequestInfo("Join Service", newSoftwareVersion,
                                mInfo.ApplicationType.GetUpdateFileType()));
                    }
                    else
                    {
                        Log.Write("Update NOT accepted, will let process continue to failure");
                    }
                    updateAccepted = response;
                }).Launch();

            while (updateAccepted == null)
            {
                // Do not show see UpdateDownloadCantCancel here because we don't
                // need to show the update operation to the GUI, that will occur on startup

                if (CancellationPending)
                {
                    Log.Write(Log.Type.Warning,
                        "User cancelled join service process");
                    throw new OperationCanceledException("User cancelled operation");
                }
                mCallbackWaitHandle.WaitOne(1000);
            }

            if (updateAccepted.Value)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.RestartRequired, ConditionLocations.Join_ExceptionOccurred_23));
            }
            else
            {
                Report(ReportProgressGroupingIds.StopMessages, GUIStrings.Downloading + ": " + GUIStrings.SoftwareUpdate + " (" + newSoftwareVersion + ") " + GUIStrings.Cancelled);
                throw new ToolControlException(new ConditionInfo(ConditionCodes.IncorrectSoftwareVersion, ConditionLocations.JoinService_UpdateCancelled_1659, GUIStrings.SoftwareUpdate + ": " + GUIStrings.Cancelled));
            }
        }

        /// <summary>
        /// Returns false both for a null result and for any exception other than
        /// UnauthorizedAccessException, and JoinService turns false into ServiceNotLicensed. A
        /// permission error instead becomes FilePermissionsError.
        /// </summary>
        private bool DownloadLicenseFile()
        {
            Report(ReportProgressGroupingIds.Connecting, GUIStrings.License + ": " + GUIStrings.Downloading);
            try
            {
                return new LicenseGetter(new StreamingInfoBasic(mStreamService, mInfo.StreamToken), mInfo.GuiType)
                    .ForceGetFromService() != null;
            }
            catch (UnauthorizedAccessException e)
            {
                Log.Write(e);
                throw new ToolControlException(new ConditionInfo(ConditionCodes.FilePermissionsError, ConditionLocations.Join_ExceptionOccurred_23));
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            return false;
        }
        /// <summary>
        /// Backup files are downloaded before the database restore. Any file error other than a
        /// missing file aborts before the database is touched.
        /// </summary>
        private void DownloadFromServiceBackup(WcfServiceInfo serviceInfo)
        {
             DownloadFilesFromBackup(mStreamService);
            Report(ReportProgressGroupingIds.Synchronizing, GUIStrings.Restore + ": " + GUIStrings.Database);
            try
            {
                // The restore gets a five-minute transaction timeout. On any exception Complete is
                // skipped, so the restore rolls back, the user-defined field cache is reloaded,
                // and the exception is rethrown.
                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required, TimeSpan.FromMinutes(5)))
                {
                    using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        conn.Open();
                        JoinServiceOperations.SyncDatabaseWithServiceBackupMode(conn,
                            mServiceJoinResponseInfo, mDeviceSerialNumber, mStreamService, mInfo, 
                            serviceInfo, Report);
                    }

                    scope.Complete();
                }
            }
            catch (Exception)
            {
                Log.Write("Refreshing user defined field cache after error syncing db");
                mInfo.UserDefinedFieldCache?.RefreshCache();
                throw;
            }
        }

        /// <summary>
        /// Uses the same type selection and indexing (1 to 14 for drawer-indexed types, 0
        /// otherwise) as AddFileTransferRequestsForBackups, but downloads right away from the
        /// service.
        /// </summary>
        protected virtual void DownloadFilesFromBackup(IFileStreamService streamInterface)
        {
            Report(ReportProgressGroupingIds.Synchronizing, GUIStrings.Restore + ": " + GUIStrings.Files);
            ((FileTypes[]) Enum.GetValues(typeof(FileTypes)))
                .Where(t => t.IsBackedUpFromDevice(mInfo.DeviceParameters.HardwareConfig))
                .ToList()
                .ForEach(t =>
                {
                    // indexed files are on device only
                    if (t.IsDrawerIndexed())
                    {
                        for (int i = 1; i <= 14; ++i)
                        {
                            DownloadFileFromBackup(
                                streamInterface,
                                new WcfFileTransferRequest
                                {
                                    Type = t,
                                    SerialNumber = mServiceJoinResponseInfo.JoiningSerialNumber,
                                    TypeIndex = i,
                                    DownloadFromService = true
                                });
                        }
                    }
                    // non-indexed files are on serivce only
                    else
                    {
                        DownloadFileFromBackup(
                            streamInterface,
                            new WcfFileTransferRequest
                            {
                                Type = t,
                                SerialNumber = mServiceJoinResponseInfo.JoiningSerialNumber,
                                TypeIndex = 0,
                                DownloadFromService = true
                            });
                    }
                });
        }

        /// <summary>
        /// A file the service does not have is logged as a warning and skipped, so a partial backup
        /// still restores. Any other ToolControlException is rethrown and aborts the restore.
        /// </summary>
        private void DownloadFileFromBackup(IFileStreamService streamInterface, WcfFileTransferRequest fileInfo)
        {
            try
            {
                DeviceFileTransferrer.PerformFileTransferRequest(fileInfo,
                    new StreamingInfoBasic(streamInterface, mInfo.StreamToken));
            }
            catch (ToolControlException ex)
            {
                if (ex.Condition.Condition == ConditionCodes.FileDoesNotExist)
                {
                    Log.Write(Log.Type.Warning,
                        $"{fileInfo.Type} ({fileInfo.TypeIndex}): File does not exist at service");
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Unlike the restore path, this sync runs without a TransactionScope in this method. The
        /// mDeactivateBackup value chosen in the dialogs is passed through here.
        /// </summary>
        protected virtual void SyncDeviceDataWithService(IDeviceService serviceInterface,
            WcfServiceInfo serviceInfo)
        {
            Report(ReportProgressGroupingIds.Synchronizing, GUIStrings.Preparing);
            using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();

                JoinServiceOperations.SyncDatabaseWithServiceMergeMode(conn, 
                    mServiceJoinResponseInfo, mDeviceSerialNumber, 
                    serviceInterface, mStreamService, serviceInfo,
                    mInfo, mDeactivateBackup, Report, CreateKitHandler());
            }

            // Adopts the serial number the service returned for the joining device, keeping the
            // current value when the reply has none.
            mDeviceSerialNumber = mServiceJoinResponseInfo.JoiningSerialNumber ?? mDeviceSerialNumber;
        }

        #endregion

        #region Background Thread

        /// <summary>
        /// Writes the MacAddresses device parameter with a null value. This is the last step of a
        /// successful join.
        /// </summary>
        private void ClearMacAddresses()
        {
            using (DbConnection connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();

                new Database.Update.DeviceParametersDb(connection).Add(new System.Collections.Generic.List<WcfParameter>
                { new WcfParameter(ParameterNamesDevice.MacAddresses, null) });
            }
        }

        /// <summary>
        /// Group ids passed to ReportProgress as the progress number. Connecting is 1,
        /// Synchronizing is 2 and StopMessages is 3. Reporting a group with a null message is used
        /// after each sync phase.
        /// </summary>
        public enum ReportProgressGroupingIds
        {
            Connecting = 1,
            Synchronizing,
            StopMessages
        }

        #endregion

        #endregion
    }
}
