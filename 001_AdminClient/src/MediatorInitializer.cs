/*
 * Connects the admin client to its service, handles a client/service version mismatch, and after
 * login rebuilds the local database and starts scanner hardware. Start opens the service and
 * stream proxies, then either offers a software update or hands the results to the mediator and
 * shows the login screen. FinishInitAfterLogin picks up on a background task when login completes.
 * It synchronizes the database, then initializes scanners. Every path ends with the callback
 * receiving an AdminMediatorServiceResults and Finished being raised. The update path passes a new
 * results object rather than the shared mInitResults.
 */
using Common;
using Database;
using Database.Update;
using GuiShared;
using GuiShared.BadgeScanners;
using GuiShared.FileManagement;
using GuiShared.ServiceInterface;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.ServiceModel;
using ToolControlGUI.AdminClient;
using ToolControlGUI.HardwareInterfaces.Zebra;
using ToolControlGUI.ServiceInterface;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace AdminClient
{
    /// <summary>
    /// Gathers the outcome of one initialization run. Result starts as Success and is replaced by
    /// the first failure's condition, and the other fields are filled in step by step as
    /// connections and devices come up.
    /// </summary>
    public class AdminMediatorServiceResults
    {
        public ConditionInfo Result;
        public WcfAdminConnectionInfo ConnectionInfo;
        public IAdminClientService ServiceInterface;
        public IFileStreamService StreamInterface;
        /// <summary>
        /// Left null on a reinitialization, because InitializeScannerPeripherals returns before
        /// creating the list. A scanner that fails to start is only logged and is not added.
        /// </summary>
        public List<IDisposable> ScannerInterfaces;
        /// <summary>
        /// Set only when login succeeds, from the user name passed to FinishInitAfterLogin.
        /// </summary>
        public string UserNameToLogIn;
    }
    
    // The reason we no longer put all the init logic in the mediator is because, that way, when it gets new stuff it keeps coming back as reinit
    public class MediatorInitializer : IStatusOverlayProvider
    {
        /// <summary>
        /// Sent to the service in AdminConnect and compared for exact string equality with the
        /// version the service reports. Any difference leads to the compatibility check and the
        /// update prompt.
        /// </summary>
        private const string ClientSoftwareVersion = "9.18.1.0403";
        private const string CacheFileName = "AdminClient";

        /// <summary>
        /// Carries localized progress text (connecting, synchronizing, downloading, scanner init),
        /// including messages forwarded from DbSyncer.
        /// </summary>
        public event Action<string> StatusUpdated;

        /// <summary>
        /// Raised right after mCallback on every completion path, including failures and both
        /// update answers.
        /// </summary>
        public event Action Finished;

        private readonly Mediator mMediator;
        private readonly AdminServiceConnectionInfo mServiceConnectInfo;
        private readonly Action<AdminMediatorServiceResults> mCallback;
        /// <summary>
        /// When true, scanner setup is skipped.
        /// </summary>
        private readonly bool mIsReinit;
        /// <summary>
        /// Chooses between an in-memory database cache and deleting and recreating the on-disk
        /// cache file during SynchronizeDb.
        /// </summary>
        private readonly bool mInMemoryDb;

        /// <summary>
        /// Shared by Start, FinishInitAfterLogin and SynchronizeDb. Start creates it, and the login
        /// continuation later fills and reports the same instance.
        /// </summary>
        private AdminMediatorServiceResults mInitResults;

        private WcfAdminConnectionInfo mConnectionInfo;
        /// <summary>
        /// Kept so SynchronizeDb can flush callbacks that were queued while the database was being
        /// rebuilt.
        /// </summary>
        private ServiceInterface.AdminServiceCallbacks mServiceCallbackMgr;

        public MediatorInitializer(Mediator mediator, AdminServiceConnectionInfo serviceConnectInfo, Action<AdminMediatorServiceResults> callback,
            bool isReinit, bool inMemoryDb)
        {
            mMediator = mediator;
            mServiceConnectInfo = serviceConnectInfo;
            mCallback = callback;
            mIsReinit = isReinit;
            mInMemoryDb = inMemoryDb;
        }

        public void Start()
        {
            try
            {
                // Created before any work so the catch blocks below always have an object whose
                // Result they can overwrite.
                mInitResults = new AdminMediatorServiceResults()
                {
                    Result = new ConditionInfo() { Condition = ConditionCodes.Success },
                };

                Log.Write($"{nameof(mMediator.ApplicationType)}: {mMediator.ApplicationType}");

                if (mIsReinit)
                {
                    Log.Write("Reinitializing service connection");
                }

                // Fills ServiceInterface, ConnectionInfo and StreamInterface on mInitResults as it
                // goes. If it throws partway, the callback still gets whatever was set before the
                // failure.
                mConnectionInfo = InitialServiceConnection(mInitResults);

                if(mConnectionInfo.ConnectionInfo.SoftwareVersion != ClientSoftwareVersion)
                {
                    // A null return is treated as compatible. Only a non-null, non-Success
                    // condition aborts with an exception, which the catch below turns into the
                    // result.
                    ConditionInfo verify = UpdateFileGetter.CheckForUpdateCompatibility(ClientSoftwareVersion,
                        mConnectionInfo.ConnectionInfo.SoftwareVersion, mMediator);
                    if(verify != null && verify.Condition != ConditionCodes.Success)
                    {
                        throw new ToolControlException(verify);
                    }

                    Log.Write("Software update required");
                    // The callback and Finished are deferred to OnSoftwareUpdateResponse, which
                    // runs when the user answers this dialog.
                    new DialogOverlayVM(string.Format(GUIStrings.VerifySoftwareUpdate, ClientSoftwareVersion, mConnectionInfo.ConnectionInfo.SoftwareVersion), mMediator, (response) => OnSoftwareUpdateResponse(response, mInitResults.StreamInterface)).Launch();

                    // Returns without invoking the callback, because the dialog's response handler
                    // reports the outcome instead.
                    return; // we're done here
                }

                mMediator.AssignServiceInfo(mInitResults);
                // Completion continues in FinishInitAfterLogin once the login screen reports a
                // user name and result.
                mMediator.ShowLogIn(mConnectionInfo.AuthenticationType, FinishInitAfterLogin);
                // The success path returns here, so the callback below runs only for failures
                // caught in this method.
                return;
            }
            catch (ToolControlException tce)
            {
                Log.Write(tce);
                mInitResults.Result = tce.Condition;
            }
            catch(Exception e)
            {
                Log.Write(e);
                mInitResults.Result = new ConditionInfo(ConditionCodes.UnexpectedException, ConditionLocations.Mediator_Launcher, null);
            }

            // Reached only after an exception, with Result already replaced by the failure
            // condition.
            mCallback?.Invoke(mInitResults);
            Finished?.Invoke();
        }

        private WcfAdminConnectionInfo InitialServiceConnection(AdminMediatorServiceResults initResults)
        {
            StatusUpdated?.Invoke(GUIStrings.ConnectingToService);

            ServiceConnectorFramework connector = new ServiceConnectorFramework();

            Log.Write("Generating service proxy");
            // The callback manager gets the mediator so service-initiated callbacks can be routed
            // to it. Callbacks arriving before the database is ready are released later by Flush
            // in SynchronizeDb.
            mServiceCallbackMgr = new ServiceInterface.AdminServiceCallbacks(mMediator);
            IAdminClientService serviceInterface = connector.MakeAdminProxyConnection(mServiceConnectInfo, mServiceCallbackMgr);
            initResults.ServiceInterface = serviceInterface;
            // Both Closed and Faulted only log during initialization. The handlers are removed
            // after a successful login sync.
            serviceInterface.Closed += OnChannelClosed;
            serviceInterface.Faulted += OnChannelClosed;

            Log.Write("Registering with service");
            // TryServiceOp_Exception wraps the call for the MediatorInitializer_AdminConnect
            // location. Any failure surfaces as an exception that Start catches.
            WcfAdminConnectionInfo connectionInfo = mMediator.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.MediatorInitializer_AdminConnect, () => serviceInterface.AdminConnect("hello world", ClientSoftwareVersion));
            // Overwrites the URL in the service info with the computer name the user selected.
            connectionInfo.ServiceInfo.ConnectionURL = mServiceConnectInfo.ComputerName;
            Log.Write(connectionInfo.LogInfo());
            initResults.ConnectionInfo = connectionInfo;

            Log.Write("Generating stream proxy...");
            // The stream proxy can only be built after AdminConnect, because the streaming port
            // comes from the service's connection info.
            IFileStreamService streamInterface = connector.MakeStreamProxyConnection(mServiceConnectInfo, connectionInfo.ConnectionInfo.StreamingPort);
            initResults.StreamInterface = streamInterface;

            return connectionInfo;
        }

        private void FinishInitAfterLogin(String userName, ConditionInfo result)
        {
            // Runs the post-login work as a background task so the database sync and device setup
            // do not block the caller.
            ErrorHandlerFactory.BackgroundTaskWithDisplayHandler(ConditionLocations.Mediator_ResetIfChanged_Login, mMediator, () =>
            {
                // A failed or cancelled login skips sync and scanner setup and passes the login's
                // own condition through as the result.
                if (result.Condition == ConditionCodes.Success)
                {
                    try
                    {
                        mInitResults.UserNameToLogIn = userName; 

                        // If this throws, the handler removal and scanner setup below are skipped,
                        // and the catch records the failure as Result.
                        SynchronizeDb();

                        // We're just going to handle these at the manager level now...doing it here, gets overwritten by the mediator if it reinits
                        mInitResults.ServiceInterface.Closed -= OnChannelClosed;
                        mInitResults.ServiceInterface.Faulted -= OnChannelClosed;

                        // Must follow SynchronizeDb, because the badge scanner format is read from
                        // the freshly built database.
                        InitializeScannerPeripherals();
                    }
                    catch (ToolControlException ce)
                    {
                        Log.Write(ce);
                        mInitResults.Result = ce.Condition;
                    }
                    catch (Exception e)
                    {
                        Log.Write(e);
                        mInitResults.Result = new ConditionInfo(ConditionCodes.UnexpectedException, ConditionLocations.Mediator_ResetIfChanged_Login);
                    }
                }
                else
                {
                    mInitResults.Result = result;
                }

                // Called once for both login success and failure, after Result has been set by
                // whichever branch ran.
                mCallback?.Invoke(mInitResults);
                Finished?.Invoke();
            }, null);
        }

        private void SynchronizeDb()
        {
            Log.Write("Syncing db... ");
            StatusUpdated?.Invoke(GUIStrings.Synchronization);

            // The in-memory option skips all file handling. The on-disk option removes any
            // previous cache so tables are created from scratch each time.
            if (mInMemoryDb)
            {
                DalFactory.OpenInMemoryCache(mMediator.DbConnectionString);
            }
            else
            {
                String cacheDir = new FileTypesLocator(new WcfFileTransferRequest() { Type = FileTypes.DatabaseFile, FileName = CacheFileName}).FullPath;
                // When the file exists, its directory exists too, so only the missing-file case
                // needs the directory created.
                if (File.Exists(cacheDir))
                {
                    Log.Write("Deleting SQLITE file");
                    File.Delete(cacheDir);
                }
                else if (!Directory.Exists(Path.GetDirectoryName(cacheDir)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(cacheDir));
                }
            }

            // The connection is used for both table creation and the sync and is disposed before
            // callbacks are flushed.
            using (DbConnection conn = DalFactory.GetDbConnection(mMediator.DbConnectionString))
            {
                conn.Open();

                Log.Write("Creating dB tables");
                // Creates the admin target's tables on the empty database before DbSyncer fills
                // them from the service.
                var tableCreate = new TableCreation(conn, TableCreation.DatabaseTargets.Admin);
                tableCreate.CreateDatabaseTablesFromScratch();
                Log.Write("dB tables created");

                DbSyncer syncer = new DbSyncer(mMediator);
                // Forwards the syncer's progress text through this class's StatusUpdated for the
                // duration of the sync only.
                syncer.StatusUpdated += OnDbSyncerStatusUpdated;
                syncer.SyncWithService(mInitResults.StreamInterface, conn, mConnectionInfo.ServiceInfo);
                syncer.StatusUpdated -= OnDbSyncerStatusUpdated;
            }

            Log.Write("Starting flush of queued callbacks");
            // Runs after the sync so queued service callbacks apply to a fully populated database.
            mServiceCallbackMgr?.Flush();
            Log.Write("done!");
        }

        private void InitializeScannerPeripherals()
        {
            // On reinit, ScannerInterfaces stays null instead of becoming an empty list.
            if(mIsReinit)
            {
                Log.Write("Re-init, skipping scanner interfaces");
                return;
            }

            // Each scanner is set up in its own try block so a failure in one does not prevent the
            // other. These failures are only logged and never change Result.
            mInitResults.ScannerInterfaces = new List<IDisposable>();

            try
            {
                Log.Write("Init badge scanner");
                StatusUpdated?.Invoke(GUIStrings.Initializing + ": " + GUIStrings.BadgeScanner);
                WcfBadgeScannerFormat response;
                using (DbConnection conn = DalFactory.GetDbConnection(mMediator.DbConnectionString))
                {
                    conn.Open();
                    // Opens a separate short-lived connection to read the badge scanner format
                    // that the sync just stored.
                    response = new ServiceParametersDb(conn).GetBadgeScannerFormat();
                }
                mInitResults.ScannerInterfaces.Add(new RFIDeasBadgeScanner(mMediator, false, response));
            }
            catch (Exception e)
            {
                Log.Write(e);
            }

            try
            {
                Log.Write("Init Zebra scanner");
                StatusUpdated?.Invoke(GUIStrings.Initializing + ": " + GUIStrings.TagScanner);
                mInitResults.ScannerInterfaces.Add(ScannerFactory.HandheldScanner(mMediator.EventManager));
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
        }

        private void OnSoftwareUpdateResponse(Boolean response, IFileStreamService streamInterface)
        {
            // Any exception here is turned into a new results object holding only the error
            // condition, followed by Finished. The connection fields set earlier in Start are not
            // included.
            ExceptionHelper.ExceptionHandlerErrorCallback(ConditionLocations.MediatorInitializer_UpdateResponse, (e) => { mCallback?.Invoke(new AdminMediatorServiceResults() {Result = e}); Finished?.Invoke(); }, () =>
            {
                if(response)
                {
                    Log.Write("Update accepted");
                    FileTypes fileType = mMediator.ApplicationType.GetUpdateFileType();

                    StatusUpdated?.Invoke(GUIStrings.Downloading + ": " + GUIStrings.UpdateVersion );
                    // Download errors are logged inside Execute and do not stop the updater launch
                    // below.
                    new UpdateFileGetter(fileType, new StreamingInfoBasic(streamInterface, mMediator.StreamToken)).Execute(); // this will log any errors, but theyre not the end of the world
                    SoftwareUpdater.Launch(fileType, false);
                    // Reports UpdateAccepted on a new results object, so the caller receives no
                    // service or stream interface on this path.
                    mCallback?.Invoke(new AdminMediatorServiceResults() { Result = new ConditionInfo(ConditionCodes.UpdateAccepted, ConditionLocations.MediatorInitializer_UpdateResponse) });
                    Finished?.Invoke();
                }
                else
                {
                    Log.Write("Update NOT accepted, shutdown!!!");
                    // Declining leaves the client unable to continue with a mismatched version, so
                    // the run ends with UpdateNotAccepted.
                    mCallback?.Invoke(new AdminMediatorServiceResults() { Result = new ConditionInfo(ConditionCodes.UpdateNotAccepted, ConditionLocations.MediatorInitializer_UpdateResponse) });
                    Finished?.Invoke();
                }
            });
        }

        private void OnDbSyncerStatusUpdated(String obj)
        {
            StatusUpdated?.Invoke(obj);
        }

        /// <summary>
        /// Handles both Closed and Faulted. It only logs, and it stays attached only until a
        /// successful login sync removes it.
        /// </summary>
        private void OnChannelClosed(object sender, EventArgs e)
        {
            Log.Write("Detected closed/faulted channel");
        }
    }
}
