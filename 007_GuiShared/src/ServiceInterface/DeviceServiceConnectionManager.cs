/*
 * Keeps one device's duplex WCF connection to the tool control service open and pushes locally
 * queued data to it: pending updates, event log batches and file transfer requests. In
 * auto-connect mode a background thread loops through these steps. It runs automations, connects
 * if needed (channel, optional diagnostics, version and token checks), then runs the post-connect
 * downloads, flushes data, and sleeps on a monitor until event handlers or timers pulse it. The
 * IsConnected setter, the cancel flag and the per-kind wait flags are shared by that thread, timer
 * callbacks and event handlers, and together they decide when the loop runs again. Failures arm
 * randomized wait timers and are recorded per location, and that table drives the device's
 * CommunicationError status. A diagnostics subscriber can attach a callback that receives progress
 * monitors for each connect step.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using Common;
using System.Data.Common;
using Database.ChangeLogging;
using Database;
using Database.UpdateManagers;
using ToolControlSystem;
using Common.Timers;
using Database.Update;
using GuiShared.FileManagement;
using Database.Getters;
using Common.EventAggregator;
using Common.EventAggregator.Events;
using System.Transactions;
using GuiShared.GuiUpdaters;
using GuiShared.Automations;
using GuiShared.Diagnostics;
using static GuiShared.Diagnostics.ServiceConnectDiagnosticsVM;
using ToolControlSystem.FileTransfer;
using static GuiShared.Events;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace GuiShared.ServiceInterface
{
    using static GuiShared.Events;

    /// <summary>
    /// Manages connection to the ToolControlService and sending of updates.
    /// When created with immediateConnect=false, simply serves as a pass-through
    /// connection initializer for methods like ConnectToService, no
    /// auto-connect or update process.
    /// 
    /// Responsible for managing state changes in the GUI that are driven by parameters in the device's currently
    /// connected service
    /// 
    /// Should only ever be instantiated locally
    /// </summary>
    public class DeviceServiceConnectionManager
    {
        /// <summary>
        /// Monitor object that the background thread waits on and KickBackgroundProcess pulses. The
        /// pending-data check and the wait decision run while holding it. A pulser must take the
        /// same lock, so a pulse sent between the check and Monitor.Wait cannot slip past the
        /// thread.
        /// </summary>
        readonly object mLockObject = new object();
        bool mIsConnected;
        /// <summary>
        /// Set on each successful connect and cleared once the license and device key downloads
        /// both succeed; PostConnectionDownloadWrapConditions reads it right after a connect.
        /// </summary>
        bool mPostConnectionDownloadPending;
        /// <summary>
        /// Version string of the last downloaded software update; ConnectToService compares the
        /// service's reported version with it so the same update is not fetched twice.
        /// </summary>
        string mSoftwareUpdatePending;
        /// <summary>
        /// These flags are volatile because timer callbacks, event handlers and the background
        /// thread read and write them without a lock. While a wait flag is true, its flush step is
        /// skipped and the loop's wait condition ignores that kind of pending data.
        /// </summary>
        volatile bool mPendingUpdateEventLogConditionWaitActive;
        volatile bool mFileTransferConditionWaitActive;
        /// <summary>
        /// Set through ServicePendingUpdatePauseRequestEvent; FlushTopPriorityPendingUpdate checks
        /// it before sending each pending update.
        /// </summary>
        volatile bool mPendingUpdatePauseRequested;
        /// <summary>
        /// Holds at most one ConditionInfo per location. It is guarded by mCommErrorLockObject
        /// because ServiceCallbacks reports errors through its delegate as well as the flush code
        /// on the background thread.
        /// </summary>
        readonly Dictionary<ConditionLocations, ConditionInfo> mCommunicationErrors = new Dictionary<ConditionLocations, ConditionInfo>();
        readonly object mCommErrorLockObject = new object();
        /// <summary>
        /// Target status of the latest diagnostics request; SendCommDiagnosticsInfo reports the
        /// error table only while this is CommunicationError.
        /// </summary>
        ToolStatuses mDiagnosticsTargetStatus = ToolStatuses.DeviceOffline;

        /// <summary>
        /// Stays null when the constructor returns early for unusable parameters;
        /// GetServiceInterface then logs an error and returns null.
        /// </summary>
        readonly DuplexChannelFactory<IDeviceService> mChannelFactory;
        /// <summary>
        /// Created in ConnectToService from the streaming port the service returns, so
        /// StreamService can only be read after a connect has got that far; each read of
        /// StreamService creates a new channel.
        /// </summary>
        private ChannelFactory<IFileStreamService> mStreamChannelFactory;
        IDeviceServiceCallback mCallbackHandler;

        readonly IDeviceInfoBase mInfo;
        readonly string mSerialNumber;

        /// <summary>
        /// Channel service will connect on
        /// </summary>
        public IDeviceService DeviceService { get; private set; }

        /// <summary>
        /// Service interface to stream files to the device on
        /// </summary>
        public IFileStreamService StreamService => mStreamChannelFactory.CreateChannel();

        /// <summary>
        /// Current connected status to ToolControlService
        /// </summary>
        public bool IsConnected
        {
            get { return mIsConnected; }
            private set
            {
                mIsConnected = value;
                // mAutoConnectionMode is readonly and assigned after the constructor's IsConnected
                // = false, so that first call skips this block and only updates the device status;
                // only later changes drive timers and events.
                if (mAutoConnectionMode)
                {
                    // In auto mode any connect or disconnect stops both condition wait timers and
                    // clears their flags, so flushing starts without delay on the new connection.
                    mFileTransferWaitTimer?.Stop();
                    mFileTransferConditionWaitActive = false;
                    mPendingUpdateEventLogWaitTimer?.Stop();
                    mPendingUpdateEventLogConditionWaitActive = false;
                    if (value)
                    {
                        mRetryTimer?.Stop();
                    }
                    else
                    {
                        mInfo.StreamToken = null;  // invalidate any existing stream token
                        // The retry timer is started here and again by the background loop while
                        // disconnected; OnRetryTimeoutExpired kicks the loop only if still
                        // disconnected and not cancelled.
                        mRetryTimer?.Start();
                    }

                    mInfo.EventManager.GetEvent<ServiceConnectionStatusUpdatedEvent>().Publish(value);
                }

                try
                {
                    // DeviceOffline is on while disconnected: connecting clears it, disconnecting
                    // sets it. Unlike the block above this runs in both modes, and any exception
                    // is only logged so the setter itself does not throw.
                    bool negate = !value;
                    DeviceStatusHelper.UpdateDeviceStatusState(negate, ToolStatuses.DeviceOffline, mInfo, mInfo.Device.ToolId.Value);
                }
                catch (Exception e)
                {
                    Log.Write(e);
                }
            }
        }

        #region retry_connect
        /// <summary>
        /// 30 s is the reconnect delay and also the default interval given to the two condition
        /// wait timers, although their Start calls pass their own randomized interval.
        /// </summary>
        const int RETRY_CONNECT_INTERVAL_MILLISECONDS = 30000;
        OneShotTimer mRetryTimer;
        readonly bool mAutoConnectionMode;
        /// <summary>
        /// Set after the first failed attempt, so the forced IsConnected = false in
        /// ConnectToServiceWrapConditions happens only once.
        /// </summary>
        bool mInitialConnectionAttemptMade;
        #endregion

        OneShotTimer mFileTransferWaitTimer;
        OneShotTimer mPendingUpdateEventLogWaitTimer;

        #region retry data check
        /// <summary>
        /// Started when IsAnyDataPending throws, so the loop repeats the database check after 15 s
        /// instead of waiting for an outside pulse.
        /// </summary>
        OneShotTimer mPendingDataCheckWaitTimer;
        const int RETRY_PENDING_DATA_CHECK_INTERVAL_MILLISECONDS = 15000;
        #endregion

        /// <summary>
        /// Condition code of the last connect attempt. It is passed back into TryServiceOp on the
        /// next attempt, and OnLogRolloverEvent resets it to Success.
        /// </summary>
        ConditionCodes mLastConnectionAttemptResultCode;

        readonly IDeviceServiceConnector mServiceConnector;
        readonly IServiceTimeSyncer mServiceTimeSyncer;

        /// <summary>
        /// If true, no retry will attempt to occur.
        /// </summary>
        volatile bool mCancel;

        AutomationEngine mAutomationEngine;
        DiagnosticTestMonitor mCurrentDiagnosticsMonitor;
        bool? mCommunicationErrorIsActive = null;

        readonly ServiceConnectionParameters mServiceConnectionParams;
        /// <summary>
        /// Non-null while a diagnostics view is subscribed. Its presence adds the time sync and TCP
        /// ping steps to a connect and tells monitors to report progress.
        /// </summary>
        Action<DiagnosticTestMonitor> mDiagnosticsCallback;

        /// <summary>
        /// Manage connect and updates with ToolControlService
        /// </summary>
        /// <param name="serialNumber">serial number of the device</param>
        /// <param name="serviceConnectionParams">parameters necessary for service connection</param>
        /// <param name="info">info about the device</param>
        /// <param name="serviceConnector">The device's service connector</param>
        /// <param name="timeSyncer">The device's service time syncer or null if not applicable.</param>
        /// <param name="immediateConnect"></param>
        public DeviceServiceConnectionManager(string serialNumber,
                                              ServiceConnectionParameters serviceConnectionParams,
                                              IDeviceInfoBase info,
                                              IDeviceServiceConnector serviceConnector,
                                              IServiceTimeSyncer timeSyncer,
                                              bool immediateConnect = true)
        {
            // These fields are set before the parameter check, so an idle instance built from
            // unusable parameters still has mInfo and can report the offline status through
            // IsConnected.
            mInfo = info;
            mSerialNumber = serialNumber;
            mServiceConnector = serviceConnector;
            mServiceTimeSyncer = timeSyncer;

            // Marks the device offline from the start; see the setter for why no timer or event is
            // touched by this first assignment.
            IsConnected = false;

            // Returning here leaves the channel factory, timers, callback handler and
            // subscriptions unset. Timer users go through ?., and TryConnect or Dispose then only
            // pulse a monitor that no thread waits on.
            if (string.IsNullOrWhiteSpace(serialNumber) || !serviceConnectionParams.IsValid())
            {
                Log.Write("Parameters do not support service connection, going idle");
                return;
            }

            mServiceConnectionParams = serviceConnectionParams;

            // ServiceCallbacks gets a delegate into UpdateCommunicationError, so failures seen on
            // the callback side join the same per-location error table.
            mCallbackHandler = new ServiceCallbacks(mInfo, serialNumber, (cLoc, cInfo) => UpdateCommunicationError(cLoc, cInfo));

            // The handlers run on the publisher's thread, and most of them only change a flag and
            // pulse the background thread so the publisher is not held up.
            mInfo.EventManager.GetEvent<ServiceConnectionPulseEvent>().Subscribe(OnServicePulseRequest, ThreadOption.PublisherThread, true);
            mInfo.EventManager.GetEvent<EventUpdateEvent>().Subscribe(OnEventUpdate, ThreadOption.PublisherThread, true);
            mInfo.EventManager.GetEvent<FileTransferRequestUpdateEvent>().Subscribe(OnFileRequestUpdate, ThreadOption.PublisherThread, true);
            mInfo.EventManager.GetEvent<ServiceDiagnosticsRequestEvent>().Subscribe(OnServiceDiagnosticsRequested, ThreadOption.PublisherThread, true);
            mInfo.EventManager.GetEvent<ServicePendingUpdatePauseRequestEvent>().Subscribe(OnServicePendingUpdatePauseRequest, ThreadOption.PublisherThread, true);

            // The factory is built with the callback handler, so every channel created from it can
            // receive service callbacks.
            mChannelFactory = mServiceConnector.MakeDeviceChannelFactory(serviceConnectionParams, mCallbackHandler);

            // The retry and wait timers exist in both modes, but only the background loop and the
            // auto-mode IsConnected setter start them.
            mRetryTimer = new OneShotTimer(OnRetryTimeoutExpired, RETRY_CONNECT_INTERVAL_MILLISECONDS);
            mFileTransferWaitTimer = new OneShotTimer(OnFileTransferConditionWaitTimeoutExpired, RETRY_CONNECT_INTERVAL_MILLISECONDS);
            mPendingUpdateEventLogWaitTimer = new OneShotTimer(OnPendingUpdateEventLogWaitTimerExpired, RETRY_CONNECT_INTERVAL_MILLISECONDS);
            mPendingDataCheckWaitTimer = new OneShotTimer(OnPendingDataCheckWaitTimerExpired, RETRY_PENDING_DATA_CHECK_INTERVAL_MILLISECONDS);

            mAutoConnectionMode = immediateConnect;

            // Without immediate connect no background thread or automation engine exists; the
            // instance then only hands out channels through GetServiceInterface, and kicks have no
            // listener.
            if (immediateConnect)
            {
                mAutomationEngine = new AutomationEngine(info);

                Log.Write("Starting backgroundprocess to connect to service");
                // IsBackground lets the process exit without waiting for this loop; Dispose stops
                // it by setting mCancel and pulsing.
                Thread backGroundThread = new Thread(BackgroundProcess)
                {
                    IsBackground = true,
                    Name = "ServiceConnectionBackgroundThread"
                };

                backGroundThread.Start();

                // Only the auto-connect instance listens for log rollover and connection-faulted
                // events, although Dispose unsubscribes both whatever the mode.
                Log.LogRolloverEvent += OnLogRolloverEvent;
                info.EventManager.GetEvent<ServiceConnectionFaultedEvent>().Subscribe(OnServiceConnectionFaultedEvent, ThreadOption.PublisherThread, true);
            }
            else
            {
                Log.Write("Immediate connect was NOT requested");
            }
        }

        private void OnServicePendingUpdatePauseRequest(bool isPaused)
        {
            Log.Write(Log.Type.Information, $"Setting PendingUpdatePauseRequest to {isPaused}");
            mPendingUpdatePauseRequested = isPaused;
        }

        void OnLogRolloverEvent()
        {
            mLastConnectionAttemptResultCode = ConditionCodes.Success;  // Reset the last status condition error>  Will get logged again if it hasn't recovered.
        }

        public void Dispose()
        {
            // mCancel is set before anything is torn down, so the background loop, woken by the
            // final KickBackgroundProcess, closes the channel and returns instead of trying to
            // connect again.
            mCancel = true;
            Log.LogRolloverEvent -= OnLogRolloverEvent;

            if (mAutomationEngine != null)
            {
                mAutomationEngine.Dispose();
                mAutomationEngine = null;
            }

            // Each timer is disposed and nulled; its callers use ?., so a later call from the
            // background thread finds null and does nothing.
            if (mRetryTimer != null)
            {
                mRetryTimer.Dispose();
                mRetryTimer = null;
            }

            if (mFileTransferWaitTimer != null)
            {
                mFileTransferWaitTimer.Dispose();
                mFileTransferWaitTimer = null;
            }

            if (mPendingUpdateEventLogWaitTimer != null)
            {
                mPendingUpdateEventLogWaitTimer.Dispose();
                mPendingUpdateEventLogWaitTimer = null;
            }

            if (mPendingDataCheckWaitTimer != null)
            {
                mPendingDataCheckWaitTimer.Dispose();
                mPendingDataCheckWaitTimer = null;
            }

            if (mInfo != null)
            {
                mInfo.EventManager.GetEvent<EventUpdateEvent>().Unsubscribe(OnEventUpdate);
                mInfo.EventManager.GetEvent<FileTransferRequestUpdateEvent>().Unsubscribe(OnFileRequestUpdate);
                mInfo.EventManager.GetEvent<ServiceConnectionPulseEvent>().Unsubscribe(OnServicePulseRequest);
                mInfo.EventManager.GetEvent<ServiceConnectionFaultedEvent>().Unsubscribe(OnServiceConnectionFaultedEvent);
                mInfo.EventManager.GetEvent<ServiceDiagnosticsRequestEvent>().Unsubscribe(OnServiceDiagnosticsRequested);
                mInfo.EventManager.GetEvent<ServicePendingUpdatePauseRequestEvent>().Unsubscribe(OnServicePendingUpdatePauseRequest);
            }

            mCallbackHandler = null;
            KickBackgroundProcess();
        }

        public void TryConnect()
        {
            // Only wakes the background loop; with immediateConnect false no thread waits, so this
            // has no effect.
            KickBackgroundProcess();
        }

        public IDeviceService GetServiceInterface()
        {
            // Creates the channel on first call and reuses it afterwards. ConnectToService may
            // replace DeviceService later, and the Closed and Faulted hooks set here lead to
            // BreakConnection.
            if (DeviceService == null)
            {
                if (mChannelFactory != null)
                {
                    DeviceService = mChannelFactory.CreateChannel();
                    DeviceService.Closed += OnChannelClosed;
                    DeviceService.Faulted += OnChannelClosed;

                }
                else
                {
                    Log.Write(Log.Type.Error, "Channel factory does not exist");
                }
            }

            return DeviceService;
        }

        /// <summary>
        /// Invoked when mRetryTimer expires - causes background process to retry
        /// </summary>
        void OnRetryTimeoutExpired()
        {
            // Skips the kick once connected or cancelled; the loop restarts the timer itself if a
            // new attempt fails.
            if (!IsConnected && !mCancel)
            {
                KickBackgroundProcess();
            }
        }

        void OnFileTransferConditionWaitTimeoutExpired()
        {
            // The flag is cleared before the kick so the woken loop counts file transfers as work
            // again; while disconnected nothing is kicked and the flag stays clear for the next
            // connect.
            mFileTransferConditionWaitActive = false;
            if (IsConnected)
            {
                KickBackgroundProcess();
            }
        }

        void OnPendingUpdateEventLogWaitTimerExpired()
        {
            // Same pattern as the file transfer timer, for pending updates and event logs.
            mPendingUpdateEventLogConditionWaitActive = false;
            if (IsConnected)
            {
                KickBackgroundProcess();
            }
        }

        void OnPendingDataCheckWaitTimerExpired()
        {
            // Kicks even while disconnected, because the loop repeats the database check on every
            // pass regardless of connection.
            if (!mCancel)
            {
                KickBackgroundProcess();
            }
        }

        void CloseChannel()
        {
            Log.Write("Channel closing ...");

            // The IDeviceService channel is also an ICommunicationObject, which carries Close and
            // the events. Both callers wrap this in a try, since Close can throw on a faulted
            // channel.
            var dService = (ICommunicationObject)DeviceService;
            dService.Faulted -= OnChannelClosed; //To prevent an infinte loop
            dService.Closed -= OnChannelClosed;

            dService.Close();
            Log.Write("Channel closed");
        }

        void BackgroundProcess()
        {
            // Each pass: exit if cancelled, run pending automations, connect if needed, flush, arm
            // the retry timer if still disconnected, then sleep on mLockObject unless the wait
            // condition finds work.
            while (true)
            {
                if (mCancel)
                {
                    Log.Write("Service connection background process exiting");
                    try
                    {
                        // The channel is closed only while connected; a failed connect has already
                        // closed its channel in ConnectToService.
                        if (IsConnected)
                        {
                            CloseChannel();
                        }
                        else
                        {
                            Log.Write("Channel not connected");
                        }
                    }
                    catch (Exception e)
                    {
                        Log.Write(e);
                    }

                    return;
                }

                // Automations run on every pass, connected or not; the engine is null in non-auto
                // mode, so ?. skips it.
                mAutomationEngine?.ProcessPendingEventLogs();

                if (!IsConnected)
                {
                    // A connect that succeeds is followed at once by the license and device key
                    // downloads, before any flush.
                    ConnectToServiceWrapConditions();
                    if (IsConnected)
                    {
                        PostConnectionDownloadWrapConditions();
                    }
                }

                if (IsConnected)
                {
                    FlushDataToService();
                }

                if (!IsConnected)
                {
                    // Covers the case where the connect attempt failed or a flush broke the
                    // connection; the timer kicks the loop again in 30 s.
                    mRetryTimer?.Start();
                }

                lock (mLockObject)
                {
                    DeviceDataToServicePendingValues anyPending;

                    try
                    {
                        // The check runs under mLockObject, so a KickBackgroundProcess call during
                        // the check waits for the lock and its pulse reaches the Monitor.Wait
                        // below.
                        anyPending = IsAnyDataPending();
                    }
                    catch (Exception e)
                    {
                        Log.Write(Log.Type.Error, $"Failed {nameof(IsAnyDataPending)}: {e}");
                        // Treating the failure as no data lets the loop sleep; the data check
                        // timer wakes it again in 15 s.
                        anyPending = DeviceDataToServicePendingValues.NoData;
                        mPendingDataCheckWaitTimer?.Start();
                    }

                    // Sleeps unless there is work: automation data while automations exist, or,
                    // while connected, a kind of data whose wait flag is clear. Example:
                    // connected, anyPending = FileTransfer only, mFileTransferConditionWaitActive
                    // true; the file part holds, NonFileTransfer is absent so that part holds too,
                    // and the thread waits. With the file flag false the whole condition fails and
                    // the loop runs again at once. While disconnected it waits unless cancelled or
                    // automation data is pending, leaving reconnects to the retry timer.
                    if (!mCancel &&
                        (!(mAutomationEngine?.AutomationsPresent ?? false) ||
                         !anyPending.HasFlag(DeviceDataToServicePendingValues.AutomationPending)) &&
                        (!IsConnected || anyPending == DeviceDataToServicePendingValues.NoData || ((mFileTransferConditionWaitActive || !anyPending.HasFlag(DeviceDataToServicePendingValues.FileTransfer)) && (mPendingUpdateEventLogConditionWaitActive || !anyPending.HasFlag(DeviceDataToServicePendingValues.NonFileTransfer)))))
                    {
                        Monitor.Wait(mLockObject);
                    }

                }
            }
        }

        private void PostConnectionDownloadWrapConditions()
        {
            // Runs only right after a connect, so a failed download is tried again only after the
            // next reconnect, which sets the flag again anyway.
            if (mPostConnectionDownloadPending)
            {
                try
                {
                    //Get and publish new license if available
                    if (new LicenseGetter(mInfo, mInfo.GuiType).ForceGetFromService() != null)
                    {
                        // The event is published only when the service returned a license; a null
                        // result skips the event but still goes on to the device key download.
                        mInfo.EventManager.GetEvent<LicenseRefreshedEvent>().Publish(null);
                    }

                    DeviceKeyGetter.DownloadFromService(mInfo);

                    // Cleared only after both downloads finish; either exception type is logged
                    // and leaves the flag set.
                    mPostConnectionDownloadPending = false;
                }
                catch (ToolControlException e)
                {
                    Log.Write(e);
                }
                catch (Exception e)
                {
                    Log.Write(e);
                }
            }
        }

        DeviceDataToServicePendingValues IsAnyDataPending()
        {
            // Opens its own connection on each call; the returned flags are tested by the loop for
            // automation, file transfer and other pending data.
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                return new EventLogDb(dbConnection, false).IsAnyServiceUpdates();
            }
        }

        DiagnosticTestMonitor GenerateMonitor(DiagnosticTests test, string details)
        {
            // Every monitor made here carries ConditionLocations.ConnectToService, including the
            // comm-error listings built by SendCommDiagnosticsInfo.
            return TestMonitorFactory(test, ConditionLocations.ConnectToService, details);
        }

        /// <summary>
        /// generates a new progress monitor and stores it in mCurrentDiagnosticsMonitor.
        /// </summary>
        /// <param name="test"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        DiagnosticTestMonitor StartDiagnostics(DiagnosticTests test, string details = null)
        {
            // Replaces the current monitor without finishing the previous one; FinishDiagnostics
            // then closes only this latest monitor, so each connect step starts its monitor before
            // doing its work.
            mCurrentDiagnosticsMonitor = GenerateMonitor(test, details);
            mCurrentDiagnosticsMonitor.Start(mDiagnosticsCallback != null);
            mDiagnosticsCallback?.Invoke(mCurrentDiagnosticsMonitor);
            return mCurrentDiagnosticsMonitor;
        }

        void FinishDiagnostics(ConditionCodes result)
        {
            mCurrentDiagnosticsMonitor?.Finish(result, null, mDiagnosticsCallback != null);
        }

        void ConnectToService()
        {
            if (!IsConnected)
            {
                if (DeviceService != null)
                {
                    //ensure no left in faulted channel from previous attemp
                    DeviceService.Closed -= OnChannelClosed;
                    DeviceService.Faulted -= OnChannelClosed;
                }

                StartDiagnostics(DiagnosticTests.ChannelCreate);

                // Shows the connection parameters' display text on the channel-create step while a
                // diagnostics view is attached.
                mCurrentDiagnosticsMonitor.UpdateDetails(mServiceConnectionParams.DisplayDetails);

                DeviceService = mChannelFactory.CreateChannel();
                DeviceService.Closed += OnChannelClosed;
                DeviceService.Faulted += OnChannelClosed;

                FinishDiagnostics(ConditionCodes.Success);

                // Time sync, TCP ping and plain ping run only while a diagnostics view is
                // attached; normal reconnects go straight to Connect.
                if (mDiagnosticsCallback != null)
                {
                    if (mServiceTimeSyncer != null)
                    {
                        var testResult = StartDiagnostics(DiagnosticTests.TimeSync);
                        mServiceTimeSyncer.UpdateTimeSyncStatus(mServiceConnectionParams.ComputerName, testResult);
                    }


                    var tcpResult = StartDiagnostics(DiagnosticTests.TcpPing);

                    // When the TCP ping fails, a plain ping is run for extra information, and a
                    // ServiceConnect monitor is opened so the wrapper's FinishDiagnostics closes
                    // it with the failure. The TCP result's condition is then thrown as the
                    // connect failure.
                    if (!ServiceConnectionDiagnostics.TcpPingTest(mServiceConnectionParams.ComputerName, mServiceConnectionParams.Port, tcpResult))
                    {
                        var tcpresultCondition = mCurrentDiagnosticsMonitor.Result.Condition;

                        var pingResult = StartDiagnostics(DiagnosticTests.Ping);
                        ServiceConnectionDiagnostics.PingTest(mServiceConnectionParams.ComputerName, pingResult);

                        StartDiagnostics(DiagnosticTests.ServiceConnect);
                        throw new ToolControlException(new ConditionInfo(tcpresultCondition, ConditionLocations.ConnectToService));
                    }
                }

                StartDiagnostics(DiagnosticTests.ServiceConnect);
                WcfBasicConnectionInfo result = null;

                // Connect runs before the try below, so an exception from it goes straight to the
                // wrapper without CloseChannel; failures after it do close the channel.
                result = DeviceService.Connect(mSerialNumber, "9.18.1.0403");

                try
                {
                    // Token sign-in happens only when the service reports this build's version; on
                    // a mismatch the connection is used only to fetch the update.
                    if (result.SoftwareVersion == "9.18.1.0403")
                    {
                        try
                        {
                            ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() =>
                            {
                                // The value returned here is not stored, so result keeps the
                                // Connect reply unless the expired-token retry below assigns the
                                // TokenConnect reply.
                                return DeviceService.TokenConnect(mInfo.DeviceParameters.DeviceTokenString, mSerialNumber, "9.18.1.0403");
                            });
                        }
                        catch (ToolControlException tcex)
                        {
                            // Only an expired bearer token gets a retry; any other condition, or a
                            // null new token, rethrows so the outer catch closes the channel.
                            if (tcex.Condition.Condition == ConditionCodes.BearerTokenExpired)
                            {
                                //Retry, requesting new server token
                                string token = DeviceService.JwtTokenRequest(mSerialNumber, -1, null, null);

                                if (token != null)
                                {
                                    //Put the new token in the db
                                    using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                                    {
                                        conn.Open();
                                        new DeviceParametersDb(conn).UpdateSingleParameter(ParameterNamesDevice.DTS, token);
                                    }

                                    //put it in memory
                                    mInfo.DeviceParameters.DeviceTokenString = token;

                                    //Authenticate it w/ the server
                                    DeviceService.JwtTokenAuthenticate(token);

                                    //then retry the connect w/ the token
                                    result = DeviceService.TokenConnect(token, mSerialNumber, "9.18.1.0403");
                                }
                                else
                                {
                                    throw;
                                }
                            }
                            else
                            {
                                throw;
                            }
                        }
                    }

                    FinishDiagnostics(ConditionCodes.Success); //test all good

                    //set up the stream channel regardless of sw mismatch b/c may need it for a download
                    mStreamChannelFactory = mServiceConnector.MakeStreamChannelFactory(mServiceConnectionParams,
                                                                                       result.StreamingPort);
                    if (result.SoftwareVersion != "9.18.1.0403")
                    {
                        StartDiagnostics(DiagnosticTests.SoftwareDownload);

                        // Equals is called on the service's version string, so with no update
                        // pending any mismatch starts a download. When that same version is
                        // already pending, only the diagnostics text changes; IsConnected is set
                        // on neither branch.
                        if (!result.SoftwareVersion.Equals(mSoftwareUpdatePending))
                        {
                            HandleSoftwareMismatch(result.SoftwareVersion);
                            mCurrentDiagnosticsMonitor.UpdateDetails(LocalizedText.GUIStrings.Downloading + " " + LocalizedText.GUIStrings.Complete);
                        }
                        else
                        {
                            mCurrentDiagnosticsMonitor.UpdateDetails(LocalizedText.GUIStrings.Restart + " " + LocalizedText.GUIStrings.Pending);
                        }

                        FinishDiagnostics(ConditionCodes.Success);
                    }
                    else
                    {
                        // A matching version means an earlier pending update no longer applies, so
                        // it is cleared and a null SoftwareUpdatePendingEvent is published.
                        if (!string.IsNullOrEmpty(mSoftwareUpdatePending))
                        {
                            mSoftwareUpdatePending = null;
                            mInfo.EventManager.GetEvent<SoftwareUpdatePendingEvent>().Publish(null);
                        }

                        //request stream token - should ideally be requested after streaming factory is
                        //created, as incoming streams outside of token lifespan are assumed bad
                        Log.Write("Requesting stream token");
                        mInfo.StreamToken = DeviceService.StreamTokenRequest();
                        Log.Write("Requesting service info");
                        // Kept in ServiceInfo for other users; it is replaced on each successful
                        // connect.
                        ServiceInfo = DeviceService.GetServiceInfo();

                        // Triggers the license and device key downloads that the loop runs right
                        // after this method returns.
                        mPostConnectionDownloadPending = true;

                        // Set last, so flushing starts only once the stream token and service info
                        // are in place; the setter also stops the retry timer and publishes the
                        // connected status.
                        IsConnected = true;
                        Log.Write("Connected to Service");
                    }
                }
                catch (Exception)
                {
                    //Ensure a good connection is not left around if something failed
                    try
                    {
                        CloseChannel();
                    }
                    catch (Exception) { }

                    throw;
                }
            }
        }

        /// <summary>
        /// Last successful result from GetServiceInfo for this device or null if
        /// no get has yet been performed.
        /// </summary>
        public WcfServiceInfo ServiceInfo { get; private set; }

        void ConnectToServiceWrapConditions()
        {
            // A sentinel monitor brackets the whole attempt. Each step inside replaces
            // mCurrentDiagnosticsMonitor, so this local keeps the sentinel for the final Finish.
            var monitor = StartDiagnostics(DiagnosticTests.TestStartSentinel);

            // The condition code of the wrapped ConnectToService call becomes the new last result,
            // with the previous value passed in as well; OnLogRolloverEvent sets that previous
            // value back to Success.
            mLastConnectionAttemptResultCode = mInfo.ServiceWrapper.TryServiceOp(ConditionLocations.ConnectToService,
                                                                                 ConnectToService,
                                                                                 out var _,
                                                                                 mLastConnectionAttemptResultCode).Condition;
            // On failure the innermost step's monitor is finished with the failure code before the
            // sentinel; clearing mCurrentDiagnosticsMonitor afterwards tells
            // OnServiceDiagnosticsRequested that no attempt is in progress.
            if (mLastConnectionAttemptResultCode != ConditionCodes.Success)
            {
                //Overall diagnostic test failed
                FinishDiagnostics(mLastConnectionAttemptResultCode);
            }

            monitor.Finish(mLastConnectionAttemptResultCode, null, mDiagnosticsCallback != null);
            mCurrentDiagnosticsMonitor = null;

            // A deactivation answer stops the loop for good through mCancel and asks the
            // application to shut down.
            if (mLastConnectionAttemptResultCode == ConditionCodes.KioskInactiveOrDeleted)
            {
                Log.Write(Log.Type.Information, "Service connection attempt notified device of deactivation. Requesting shutdown.");
                mCancel = true;
                mInfo.EventManager.GetEvent<ShutdownRequestEvent>().Publish(new ShutdownRequestInfo(ShutdownTypes.DeactivatedFromService, $"{nameof(ConnectToServiceWrapConditions)}"));
            }
            else if (!mInitialConnectionAttemptMade && mLastConnectionAttemptResultCode != ConditionCodes.Success)
            {
                // Only the first failure forces IsConnected = false again; in auto mode that
                // publishes the disconnected status once and starts the retry timer, which later
                // failures get from the background loop instead.
                mInitialConnectionAttemptMade = true;
                IsConnected = false;
            }
        }

        void HandleSoftwareMismatch(string newSoftwareVersion)
        {
            // A null result or a Success condition lets the download go ahead; any other condition
            // is thrown and ends the connect attempt as a failure.
            var compatConditionInfo = UpdateFileGetter.CheckForUpdateCompatibility("9.18.1.0403",
                                                                                   newSoftwareVersion,
                                                                                   mInfo);

            if (compatConditionInfo != null && compatConditionInfo.Condition != ConditionCodes.Success)
            {
                throw new ToolControlException(compatConditionInfo);
            }

            Log.Write($"Downloading software update for version {newSoftwareVersion}");
            // The download runs synchronously on the background thread through a new stream
            // channel and the current StreamToken.
            var updateGetter = new UpdateFileGetter(mInfo.ApplicationType.GetUpdateFileType(),
                                                    new StreamingInfoBasic(StreamService, mInfo.StreamToken));
            updateGetter.Execute();


            Log.Write("Software update download complete, publishing pending update event");
            mCancel = true; //Stop the service connection bg process before making new recorded file
            // Recording the version lets a later connect that sees the same version skip a second
            // download.
            mSoftwareUpdatePending = newSoftwareVersion;
            mInfo.EventManager.GetEvent<SoftwareUpdatePendingEvent>().Publish(newSoftwareVersion);
        }

        void OnFileRequestUpdate(object[] obj)
        {
            // A new file transfer request clears the file wait flag, so it is tried on the next
            // pass instead of after the 2 to 5 minute wait.
            mFileTransferConditionWaitActive = false;
            OnEventUpdate(obj);
        }

        void OnEventUpdate(object[] obj)
        {
            // Kicks only while connected; while disconnected the new data waits for the flush
            // after the next reconnect.
            if (IsConnected)
            {
                KickBackgroundProcess();
            }
        }

        void OnServicePulseRequest(bool bypassTimer)
        {
            //Release client wait timers if it doesn't appear time has passed since they were activated.
            if (bypassTimer)
            {
                mFileTransferConditionWaitActive = false;
                mPendingUpdateEventLogConditionWaitActive = false;
            }

            // A bypass also kicks while disconnected, giving an immediate reconnect attempt. The
            // wait timers keep running, and when they fire they only clear the flags again and
            // kick.
            if (IsConnected || bypassTimer)
            {
                KickBackgroundProcess();
            }
        }

        /// <summary>
        /// Sends future pending updates to the service
        /// </summary>
        void FlushDataToService()
        {
            // One database connection serves the whole flush. Each pass sends updates and event
            // logs first, and the loop repeats while a file transfer was sent or failed. A failure
            // sets the file wait flag, so the next FlushFileTransferWrapConditions returns false
            // and the loop ends.
            using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                dbConnection.Open();
                var workToDo = true;

                while (workToDo && !mCancel)
                {
                    FlushUpdatesAndEventLogsWrapConditions(dbConnection);
                    // A broken connection during the update flush ends the loop without trying
                    // file transfers.
                    if (IsConnected)
                    {
                        //not using WrapConditions b/c it handles its own
                        workToDo = FlushFileTransferWrapConditions(dbConnection);
                    }
                    else
                    {
                        workToDo = false;
                    }
                }
            }
        }

        /// <summary>
        /// Flushes all pending updates until table is empty
        /// </summary>
        /// <param name="dbConnection"></param>
        /// <param name="eventLogRefreshRequired">
        /// indicates that event logs need to be refreshed due to pending updates that will change the tool name
        /// </param>
        void FlushPendingUpdates(DbConnection dbConnection, out bool eventLogRefreshRequired)
        {
            eventLogRefreshRequired = false;

            while (!mCancel)  // Needs to break out when polling thread has been signaled to stop to exit.
            {
                var updated = FlushTopPriorityPendingUpdate(dbConnection, out var eventLogsNeedUpdating);
                // The flag is OR-combined, so one remapping update anywhere in the drain tells the
                // caller to refetch its event log batch.
                eventLogRefreshRequired |= eventLogsNeedUpdating;

                if (!updated)
                {
                    break; //table is empty
                }
            }
        }

        /// <summary>
        /// Returns true if an update was flushed
        /// </summary>
        /// <param name="dbConnection"></param>
        /// <returns></returns>
        bool FlushTopPriorityPendingUpdate(DbConnection dbConnection, out bool idRemapRequired)
        {
            idRemapRequired = false;
            var pendingUpdateDb = new PendingUpdateDb(dbConnection);
            // Only the single highest-priority record is handled per call; the caller loops until
            // this returns false.
            var priorityPendingUpdate = pendingUpdateDb.GetTopPriority();

            if (priorityPendingUpdate != null)
            {
                //Pause pending updates to service for automated robot testing
                if (mPendingUpdatePauseRequested)
                {
                    Thread.Sleep(1000);  //We'll do another loop, but artificially pause here so we don't occupy too much CPU
                    return true;  //truthy to say "there may be more pending updates" even though we didn't really do anything
                }
                try
                {
                    switch (priorityPendingUpdate.UpdateType)
                    {
                        case PendingUpdateTypes.DefaultTool:
                            // For this type ToolId carries the default tool's id, checked here,
                            // while UpdateId is the key used for the lookup below.
                            if (priorityPendingUpdate.ToolId >= 100000)
                            {
                                //Non-local ids are never valid on kiosk/console because they can't be activated
                                Log.Write(Log.Type.Error, $"Invalid pending update, devices cannot modify non-local default tools.  Deleting: {priorityPendingUpdate.LogInfo()}");
                                pendingUpdateDb.Delete(priorityPendingUpdate);
                            }
                            else
                            {
                                // A null default means the local default was removed after the
                                // record was queued, so the record is simply deleted.
                                var defaultTool = new WcfDefaultToolGetter(dbConnection).GetByPrimaryKey(priorityPendingUpdate.UpdateId);

                                if (defaultTool == null)
                                {
                                    //must be deleted from the device
                                    pendingUpdateDb.Delete(priorityPendingUpdate);
                                }
                                else if (defaultTool.MasterIdDefault < 100000)
                                {
                                    //Forget about the custom default- sync out other defaults from service to console instead
                                    //(prevents duplicate customs being created by users when they don't notice when already synced)
                                    var syncer = new DevicePartNumberSyncer();
                                    var changedMasterToolIds = syncer.SyncWithService(DeviceService,
                                                                                      mInfo.DbConnectionString,
                                                                                      mInfo.DeviceLocation.Id,
                                                                                      mInfo.UserDefinedFieldCache);

                                    //Change the tool's true default dependency to the base default immediately
                                    mInfo.EventManager.GetEvent<MasterToolUpdateEvent>().Publish((changedMasterToolIds, null));
                                }
                                else
                                {
                                    //Service is uninformed about new customs, tell it now
                                    var filtered = new WcfDefaultToolGetter(dbConnection).FilterByPartNumberAndIssueBehavior(defaultTool.PartNumber, defaultTool.IssueBehavior);
                                    // Max picks the highest id among defaults sharing the part
                                    // number and issue behavior. Example: filtered ids 5 and 9
                                    // with defaultTool.Id 9 sends default 9 with AddDefaultTool;
                                    // with defaultTool.Id 5, the existing record 9 is used and
                                    // nothing is sent.
                                    var newestExistingId = filtered.Max(d => d.Id);

                                    //don't duplicate if service already has new default
                                    WcfDefaultTool addedDefault;
                                    if (newestExistingId == defaultTool.Id)
                                    {
                                        addedDefault = ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() => DeviceService.AddDefaultTool(defaultTool));
                                    }
                                    else
                                    {
                                        addedDefault = filtered.First(d => d.Id == newestExistingId);
                                    }

                                    // The remap runs in a TransactionScope with this connection
                                    // enlisted. A failed remap throws before the Delete, so the
                                    // record stays for the next attempt.
                                    using (var transaction = new TransactionScope())
                                    {
                                        dbConnection.EnlistTransaction(Transaction.Current);
                                        new DevicePartNumberSyncDb(dbConnection, mInfo.DeviceLocation.Id, mInfo.UserDefinedFieldCache).RemapDefaultTool(defaultTool.Id, addedDefault);
                                        transaction.Complete();
                                    }

                                    pendingUpdateDb.Delete(priorityPendingUpdate);
                                }
                            }
                            break;

                        case PendingUpdateTypes.DrawerTraining:
                            // For this type UpdateId carries the drawer number and ToolId the
                            // responsible employee id.
                            var drawerNumber = priorityPendingUpdate.UpdateId;
                            // Drawer numbers above 14 are only logged and then reach the Delete
                            // below with nothing sent.
                            if (drawerNumber > 14)
                            {
                                Log.Write(Log.Type.Error, $"Invalid pending update, drawer number exceeds max value.  Deleting: {priorityPendingUpdate.LogInfo()}");
                            }
                            else
                            {
                                var responsibleEmployeeId = priorityPendingUpdate.ToolId;
                                var deviceToolSyncDb = new DeviceToolSyncDb(dbConnection, responsibleEmployeeId, mInfo.UserDefinedFieldCache);
                                var devicePocketSyncInfo = deviceToolSyncDb.GetDrawerSyncInfoForService(drawerNumber, mInfo.DeviceLocation.Id);

                                // The service call, the pocket remap and the cache event all run
                                // inside the wrapper, so a service fault skips the remap and the
                                // Delete.
                                ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() =>
                                {
                                    Log.Write($"About to sync drawer {drawerNumber} to service, employeeId {responsibleEmployeeId}");
                                    Log.Write($"Syncing {devicePocketSyncInfo.PocketInfo.Count} pockets with {devicePocketSyncInfo.PalletInfo?.Count ?? 0} pallet relationships to service");
                                    var data = DeviceService.SyncDeviceDrawer(devicePocketSyncInfo, responsibleEmployeeId);
                                    Log.Write($"Service returned drawer sync data, processing...");
                                    using (var transaction = new TransactionScope())
                                    {
                                        dbConnection.EnlistTransaction(Transaction.Current);
                                        new DeviceToolSyncDb(dbConnection, responsibleEmployeeId, mInfo.UserDefinedFieldCache).RemapDevicePockets(data);
                                        transaction.Complete();
                                    }
                                    mInfo.EventManager.GetEvent<InvalidateCachedPocketsForDrawerDataEvent>().Publish(drawerNumber);
                                    Log.Write("Done syncing drawer to service");
                                });
                            }

                            pendingUpdateDb.Delete(priorityPendingUpdate);
                            break;
                        case PendingUpdateTypes.Parameters:
                            var parameterDb = new DeviceParametersDb(dbConnection);
                            // Every parameter whose IsBackedUp is true is read and sent in one
                            // call, so a single record backs up the whole set.
                            var backedUpParameters = Enum.GetValues(typeof(ParameterNamesDevice)).Cast<ParameterNamesDevice>().Where(pn => pn.IsBackedUp()).Select(pn => parameterDb.Get(pn)).ToList();

                            ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() =>
                            {
                                DeviceService.BackupDeviceParameters(backedUpParameters);
                            });

                            pendingUpdateDb.Delete(priorityPendingUpdate);
                            break;
                        case PendingUpdateTypes.Compartment:
                            // No Delete follows; the handler receives pendingUpdateDb and the
                            // service, and removal of the record is left to it.
                            CompartmentPendingUpdateHandler.Execute(dbConnection, pendingUpdateDb, DeviceService);

                            break;
                        case PendingUpdateTypes.Pocket:
                            // A pocket, signature or drawer row that no longer exists locally
                            // sends nothing, and the record is still deleted.
                            var pocket = new WcfPocketGetter(dbConnection).GetByPrimaryKey(priorityPendingUpdate.UpdateId);

                            if (pocket != null)
                            {
                                ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() =>
                                {
                                    DeviceService.UpdatePocket(pocket);
                                });
                            }
                            
                            pendingUpdateDb.Delete(priorityPendingUpdate);
                            break;
                        case PendingUpdateTypes.PocketSignature:
                            var pocketSignature = new PocketSignaturesDb(dbConnection,mInfo.DeviceLocation.Id).GetByPocketId(priorityPendingUpdate.UpdateId);
                            if (pocketSignature != null)
                            {
                                var pocketSignatures = new List<WcfPocketSignature>() { pocketSignature };
                                ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() =>
                                {
                                    DeviceService.UpdatePocketSignatures(pocketSignatures);
                                });
                            }
                            pendingUpdateDb.Delete(priorityPendingUpdate);
                            break;
                        case PendingUpdateTypes.DrawerData:
                            var drawerData = new DrawerDataDb(dbConnection).GetByDrawerNumber(priorityPendingUpdate.UpdateId);

                            if (drawerData != null)
                            {
                                ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() =>
                                {
                                    DeviceService.UpdateDrawerData(drawerData);
                                });
                            }
                            pendingUpdateDb.Delete(priorityPendingUpdate);
                            break;
                        case PendingUpdateTypes.Tool:
                        case PendingUpdateTypes.ToolIssue:
                        case PendingUpdateTypes.ToolStatus:
                        case PendingUpdateTypes.ToolQuantityChange:
                        case PendingUpdateTypes.ToolMaintenanceChange:
                        case PendingUpdateTypes.ToolAssignedEmployeeChange:
                        case PendingUpdateTypes.ToolPocketChange:
                        case PendingUpdateTypes.KitToolChange:
                            // All tool-related types go through one handler that combines every
                            // pending record for that tool into a single update.
                            HandleToolPendingUpdate(priorityPendingUpdate.ToolId, pendingUpdateDb, dbConnection, out idRemapRequired);
                            break;
                        case PendingUpdateTypes.ToolRelease:
                            //Generated by kiosk when tool no longer assigned
                            var tool = new WcfToolGetter(dbConnection).GetByPrimaryKey(priorityPendingUpdate.ToolId);
                            if (tool != null)
                            {
                                tool.Deactivated = true;
                                new ToolUpdater(new WcfToolUpdate() { ToolID = priorityPendingUpdate.ToolId, Tool = tool },
                                                mInfo.UserDefinedFieldCache,
                                                false,
                                                false
                                                ).ManageUpdate(new LogInfo(dbConnection, -1, DateTime.UtcNow));
                            }
                            ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() =>
                            {
                                DeviceService.ToolResponsibilityUpdateComplete(priorityPendingUpdate.ToolId);
                            });

                            pendingUpdateDb.Delete(priorityPendingUpdate);
                            break;

                        case PendingUpdateTypes.ToolRequest:
                            // This type reuses fields: UpdateId is the responsible employee,
                            // LocationId the new home location, and ToolId the requested top tool.
                            var responsibleId = priorityPendingUpdate.UpdateId;
                            var newHomeLocationId = priorityPendingUpdate.LocationId;
                            var requestedTools = ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() =>
                            {
                                //We need all tools up front to manage responsibility connection
                                var tools= new List<WcfToolUpdate>();
                                // Depth-first fetch in which each kit child is added before its
                                // parent. Example: parent 7 with kit child 8 gives the list [8,
                                // 7].
                                void GetTool(int toolId)
                                {
                                    var t = DeviceService.GetToolUpdate(toolId);
                                    if(t.KitTools!=null)
                                    {
                                        foreach(var kit in t.KitTools)
                                        {
                                            GetTool(kit.ChildId.Value);
                                        }
                                    }
                                    tools.Add(t);
                                }
                                GetTool(priorityPendingUpdate.ToolId);
                                return tools;
                            });
                            var logInfo = new LogInfo(dbConnection, responsibleId, DateTime.UtcNow);

                            //create event logs relating to responsibilty connect BEFORE inserting actual responsible logs.
                            var eventLogs = ToolResponsibilityRequester.LogChanges(logInfo, requestedTools.Select(t => t.Tool).ToList(),
                                                                                   new WcfToolResponsibilityUpdate(requestedTools.Select(t => t.ToolID).ToList(),
                                                                                                                   newHomeLocationId,
                                                                                                                   true)
                                                                                   );

                            //Send requested tool info to device
                            requestedTools.ForEach(t =>
                            {
                                // Tools are moved to this device and the new home location in
                                // memory before being sent to the service and stored locally.
                                t.Tool.DeviceLocationID = mInfo.DeviceLocation.Id;
                                t.Tool.HomeLocationID = newHomeLocationId;

                                //Update the recognition info
                                if (t.KitTools != null)
                                {
                                    foreach(var kit in t.KitTools)
                                    {
                                        kit.TopParentId = kit.ParentId;
                                    }
                                }

                            });

                            try
                            {
                                // The service is updated before the local database; if the service
                                // call fails nothing local changes and the record stays for the
                                // next pass.
                                ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() =>
                                {
                                    DeviceService.UpdateTools(requestedTools.Select(t => new WcfToolUpdate() { ToolID = t.ToolID, Tool = t.Tool }).ToList());
                                    DeviceService.ToolResponsibilityUpdateComplete(priorityPendingUpdate.ToolId);
                                });

                                //create entry in db tables
                                using (var transaction = new TransactionScope())
                                {
                                    // Tool rows, the top-parent refresh, the event logs built
                                    // earlier and the record's Delete commit together or not at
                                    // all.
                                    dbConnection.EnlistTransaction(Transaction.Current);
                                    requestedTools.ForEach(t =>
                                    {
                                        var updater = new ToolUpdater(t, mInfo.UserDefinedFieldCache, false, false);
                                        updater.ManageUpdate(logInfo);
                                    });
                                    //assume whole tree changed to new creating responsible and insert into the item loggin tool heirarchy
                                    new ToolsParentChildDb(dbConnection).RefreshAllTopParentIds();
                                    new EventLogDb(logInfo.DbConnection, false).AddEventLogs(eventLogs);
                                    pendingUpdateDb.Delete(priorityPendingUpdate);
                                    transaction.Complete();
                                }
                                //Tell gui to refresh its view of responsibility
                                requestedTools.ForEach(t =>
                                {
                                    // GUI events fire only after the commit, so views reload data
                                    // that is already stored.
                                    ToolGuiUpdater.FireEvents(mInfo.EventManager, t);
                                });

                                mInfo.EventManager.GetEvent<EventUpdateEvent>().Publish(eventLogs.ToArray());
                            }
                            catch (ToolControlValidationException tcve)
                            {
                                if (tcve.ValidationErrors.Any(e => e.Type == ValidationErrorTypes.NotUnique && e.Field == FieldTypes.SerialNumber))
                                {
                                    //In extreme cases where an auger has been replaced well after an ally and thumb drive, multiple trees may be using the
                                    //same serial number.  Just delete the old tree's responbility update because it can't be resolved, by the device anyway.
                                    Log.Write(tcve);
                                    pendingUpdateDb.Delete(priorityPendingUpdate);
                                }
                                else
                                {
                                    throw;
                                }
                            }

                            break;

                        case PendingUpdateTypes.BatteryStatus:
                            var batteryUpdates = new WcfBatteryGetter(dbConnection).GetAll();
                            ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() =>
                            {
                                DeviceService.ReportBatteryStatus(batteryUpdates);
                            });
                            pendingUpdateDb.Delete(priorityPendingUpdate);
                            break;

                        case PendingUpdateTypes.Session:
                            ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() =>
                            {
                                DeviceService.ReportSession(new WcfSession(mInfo.DeviceLocation.Id,
                                                                           priorityPendingUpdate.UpdateId,
                                                                           mInfo.Device.SerialNumber,
                                                                           ArchiveImageFileOps.GetTimeStampString(priorityPendingUpdate.TimeUpdated)
                                ));
                            });
                            pendingUpdateDb.Delete(priorityPendingUpdate);
                            break;
                        case PendingUpdateTypes.DrawerRoiScaling:
                            var roiDrawerNumber = priorityPendingUpdate.UpdateId;
                            if (roiDrawerNumber > 14)
                            {
                                Log.Write(Log.Type.Error, $"Invalid pending update, drawer number exceeds max value.  Deleting: {priorityPendingUpdate.LogInfo()}");
                            }
                            else
                            {
                                var drawerRoiSyncInfo = new DeviceToolSyncDb(dbConnection, -1, mInfo.UserDefinedFieldCache).GetDrawerSyncInfoForService(roiDrawerNumber, mInfo.DeviceLocation.Id);
                                ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() =>
                                {
                                    DeviceService.UpdateDrawerRois(drawerRoiSyncInfo);
                                });
                            }
                            pendingUpdateDb.Delete(priorityPendingUpdate);
                            break;
                        case PendingUpdateTypes.Device:
                            // When mInfo.Device is null a fixed key is used for the lookup; no
                            // matching row means only the record is deleted.
                            var deviceInfo = new WcfDeviceGetter(dbConnection).GetByPrimaryKey(mInfo.Device?.SerialNumber ?? "z");
                            if (deviceInfo != null)
                            {
                                // LastConnect and SoftwareVersion are set on the object sent to
                                // the service; nothing here writes them to the local database.
                                deviceInfo.LastConnect = DateTime.UtcNow;
                                deviceInfo.SoftwareVersion = "9.18.1.0403";
                                ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() =>
                                {
                                    DeviceService.DeviceUpdate(new WcfDeviceUpdate() { Device = deviceInfo});
                                });
                            }
                            pendingUpdateDb.Delete(priorityPendingUpdate);
                            break;
                        default:
                            Log.Write(Log.Type.Error, "Deleting unexpected pending update: " + priorityPendingUpdate.LogInfo());
                            pendingUpdateDb.Delete(priorityPendingUpdate);
                            break;
                    }
                }
                catch (CommunicationObjectFaultedException e)
                {
                    Log.Write(Log.Type.Error, "Pending update request failed: " + priorityPendingUpdate.LogInfo() + ": " + e.Message);
                    throw;
                }
                catch (CommunicationObjectAbortedException e)
                {
                    Log.Write(Log.Type.Error, "Pending update request failed: " + priorityPendingUpdate.LogInfo() + ": " + e.Message);
                    throw;
                }
                catch (ToolControlException e)
                {
                    Log.Write(Log.Type.Error, "Pending update request failed: " + priorityPendingUpdate.LogInfo() + "\n Service threw " + e.Message);
                    throw;
                }
                catch (Exception e)
                {
                    Log.Write(Log.Type.Error, $"Pending update request failed: {priorityPendingUpdate.LogInfo()}\n Unexpected exception: {e}");
                    throw;
                }

                return true;
            }

            return false;
        }

        WcfToolUpdate CombinePendingUpdatesForSingleTool(DbConnection dbConnection, List<WcfPendingUpdate> updates, int toolId)
        {
            // For ids below 100000 the whole local tool row is the payload, and the non-Tool
            // records are removed from the caller's list itself. HandleToolPendingUpdate then
            // deletes only the Tool-type records still in that list.
            var toolGetter = new WcfToolGetter(dbConnection);
            var result = new WcfToolUpdate { ToolID = toolId };

            /***********BASE VALUES BRANCH*********************/
            // Add in all of the tools tables values as they are the base for all updates.
            // Different handlers can choose later to override this base if also a part of the update
            if (toolId < 100000)
            {
                //get the base from changes to the tools table
                result.Tool = toolGetter.GetByPrimaryKey(toolId);

                //if the tool no longer exists, it must have been merged on the service.
                //assume deactivated.
                if (result.Tool == null)
                {
                    // A zero MasterToolID is set only to fill the non-nullable field on the
                    // deactivated placeholder.
                    result.Tool = new WcfTool(toolId)
                    {
                        Deactivated = true,
                        MasterToolID = 0  //this field is not nullable but is not needed by the response
                    };
                }
                else
                {
                    //Since we are overriding the whole tool apply with a base from the device, kill intermediates
                    updates.RemoveAll(u => u.UpdateType != PendingUpdateTypes.Tool);
                }
            }
            else
            {
                // For ids of 100000 and above, each update type fills only its own field of
                // result; types with no record keep their defaults, and repeated records of one
                // type reload the same data.
                foreach (var u in updates)
                {
                    switch (u.UpdateType)
                    {

                        case PendingUpdateTypes.Tool:
                            result.Tool = toolGetter.GetByPrimaryKey(toolId);
                            if (result.Tool == null)
                            {
                                //Device tool deleted before sync
                                result.Tool = new WcfTool(toolId)
                                {
                                    Deactivated = true,
                                    MasterToolID = 0  //this field is not nullable but is not needed by the response
                                };
                            }
                            break;

                        case PendingUpdateTypes.ToolIssue:
                            result.UpdateIssuedTool = true;
                            result.IssuedTool = new IssuedToolDb(dbConnection).GetById(toolId);
                            break;

                        case PendingUpdateTypes.ToolMaintenanceChange:
                            result.ToolMaintenances = new WcfToolMaintenanceGetter(dbConnection).FilterByToolId(toolId).ToArray();
                            break;

                        case PendingUpdateTypes.ToolPocketChange:
                            result.PocketIdUpdate = new WcfToolGetter(dbConnection).GetByPrimaryKey(toolId).PocketID ?? -1;
                            break;
                        case PendingUpdateTypes.ToolQuantityChange:
                            result.QuantityUpdate = new WcfToolGetter(dbConnection).GetByPrimaryKey(toolId).Quantity;
                            break;

                        case PendingUpdateTypes.ToolStatus:
                            result.ToolStatuses = new WcfToolStatusGetter(dbConnection).FilterByToolId(toolId).ToArray();
                            break;

                        case PendingUpdateTypes.KitToolChange:
                            result.KitTools = new WcfToolsParentChildGetter(dbConnection).FilterByParentId(toolId).ToArray();
                            break;

                        case PendingUpdateTypes.ToolAssignedEmployeeChange:
                            result.AssignedEmployeeIds = new AssignedToolsGetter(dbConnection).FilterByToolId(toolId).Select(at => at.Id2).ToArray();
                            break;
                    }
                }
            }

            return result;
        }
 
        void HandleToolPendingUpdate(int toolId, PendingUpdateDb pendingUpdateDb, DbConnection dbConnection, out bool idRemapRequired)
        {
            //get all pending updates for this tool from the db
            var allUpdatesForTool = pendingUpdateDb.GetAllUpdatesForToolID(toolId);

            //All tool responsibility requests for the same top parent tool will arrive together
            //in a user-driven response to ToolRequest.  These should be reported to service
            //in one indivisible batch.
            allUpdatesForTool = allUpdatesForTool.Where(u => u.UpdateType != PendingUpdateTypes.ToolRelease && u.UpdateType != PendingUpdateTypes.ToolRequest).ToList();

            //combine them all into one WcfToolUpdate that contains all the updates for this tool
            var toolUpdates = new List<WcfToolUpdate>
            {
                CombinePendingUpdatesForSingleTool(dbConnection, allUpdatesForTool, toolId)
            };

            var priorityUpdate = toolUpdates.First();
            // Ids below 100000 get new ids from the service and must be remapped. Example: toolId
            // 42 sets this true and 150000 sets it false, unless a recursive call below overwrites
            // it.
            idRemapRequired = toolId < 100000;

            //if it's a new tool refers to a local parent/child or logger tool, need to action the parent/child/logger first
            var toolParentId = priorityUpdate.Tool?.ParentToolID;
            // Dependencies go first. A local parent, kit child or logging tool is handled by a
            // recursive call, and this method returns without deleting this tool's records, so
            // they are picked up on a later pass. The out value then reflects the dependency.
            if (toolParentId != null && toolParentId < 100000)
            {
                Log.Write($"Pending tool update for {toolId} has un-synced parent id {toolParentId.Value}.  Syncing parent instead.");
                HandleToolPendingUpdate(toolParentId.Value, pendingUpdateDb, dbConnection, out idRemapRequired);
                return;
            }

            if (priorityUpdate.KitTools != null)
            {
                var firstNonLocalKitTool = priorityUpdate.KitTools.FirstOrDefault(kt => kt.ChildId < 100000);
                if (firstNonLocalKitTool != null)
                {
                    Log.Write($"Pending kit tool update for {toolId} has un-synced child id {firstNonLocalKitTool.ChildId.Value}.  Syncing child instead.");
                    HandleToolPendingUpdate(firstNonLocalKitTool.ChildId.Value, pendingUpdateDb, dbConnection, out idRemapRequired);
                    return;
                }
            }

            // With IssuedTool null both comparisons are lifted: null != toolId is true but null <
            // 100000 is false, so the branch is skipped. It is taken only for a logging tool id
            // below 100000 other than the tool itself.
            if (priorityUpdate.IssuedTool?.LoggingToolId != toolId && priorityUpdate.IssuedTool?.LoggingToolId < 100000)
            {
                Log.Write($"Pending tool update for {toolId} has un-synced logging tool id {priorityUpdate.IssuedTool.LoggingToolId}.  Syncing parent instead.");
                HandleToolPendingUpdate(priorityUpdate.IssuedTool.LoggingToolId, pendingUpdateDb, dbConnection, out idRemapRequired);
                return;
            }

            try
            {
                var toolUpdatesToSend = toolUpdates; //Might need to be modified if there are conflicting local to remote updates we decide to discard
                // The conflict handler returns a pair, a flag asking for the remap and the event
                // logs to insert, and the list that should be stored locally.
                var handledIdMappings = DeviceToolSyncer.ToolUpdateToServiceHandleInfoConflict(toolUpdates,
                                                                                               DeviceService,
                                                                                               out toolUpdatesToSend);
                var skipPendingUpdateDelete = handledIdMappings.Item1;
                var eventLogsToInsert       = handledIdMappings.Item2;

                using (var transaction = new TransactionScope())
                {
                    // Deleting the records and remapping ids share one transaction, so a failed
                    // remap leaves every record in place for the next pass.
                    dbConnection.EnlistTransaction(Transaction.Current);
                    //remove all the pending updates for this tool from the update table in a single action
                    foreach (var u in allUpdatesForTool)
                    {
                        pendingUpdateDb.Delete(u);
                    }

                    //This must happen after deleting pending updates, because Service changed all related pendingupdates to match the new ids before responding
                    if (idRemapRequired || skipPendingUpdateDelete)
                    {
                        new DeviceToolSyncDb(dbConnection, -1, mInfo.UserDefinedFieldCache).RemapDeviceTools(toolUpdatesToSend,
                                                                                                             eventLogsToInsert,
                                                                                                             !priorityUpdate.Tool.Deactivated);
                    }

                    transaction.Complete();
                }

                // Events are published only after the commit and only when a remap ran, because
                // only then can ids have changed.
                if (idRemapRequired || skipPendingUpdateDelete)
                {
                    //Service may merge the tool in some cases, causing id changes.  refresh master toolconfig
                    var toolToUse = toolUpdatesToSend.First();
                    // The first sent tool is read again after the remap to get its MasterToolID
                    // for the master tool event.
                    var serviceToolId = new WcfToolGetter(dbConnection).GetByPrimaryKey(toolToUse.Tool.ID).MasterToolID;
                    mInfo.EventManager.GetEvent<MasterToolUpdateEvent>().Publish((new List<int> { serviceToolId }, null)); 

                    //the original id may now be deactivated.  thus, getting rid of the old id here
                    mInfo.EventManager.GetEvent<ToolUpdateEvent>().Publish(new List<int> { toolToUse.Tool.ID, toolId });

                    //To make Tool Maintenance gui refresh toolintervalleft 
                    //Only happens the first time a tool is synced to server.  also sends when first time item maint attached to new tool sync to server
                    if (idRemapRequired && !priorityUpdate.Tool.Deactivated)
                    {
                        mInfo.EventManager.GetEvent<ToolMaintenanceUpdateEvent>().Publish(toolToUse.Tool.ID);
                    }
                }
            }
            catch (ToolControlValidationException tcve)
            {
                if (tcve.ValidationErrors.Any(e => e.Type == ValidationErrorTypes.NotUnique && e.Field == FieldTypes.SerialNumber))
                {
                    //In extreme cases where an auger has been replaced well after an ally and thumb drive, multiple trees may be using the
                    //same serial number.  Just delete the old tree's responbility update because it can't be resolved, by the device anyway.
                    Log.Write(tcve);
                    allUpdatesForTool.ForEach(u => pendingUpdateDb.Delete(u));
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        ///  Flushes pending file transfer block, and executes retry/wait logic when necessary.
        ///  Only call when connection is known to be up.
        ///  
        ///  If the method returns because no transfers are pending, no condition handling is done.
        /// </summary>
        /// <param name="dbConnection"></param>
        /// <returns>
        ///  True if a transfer block was flushed or a transfer attempt failed
        /// </returns>
        bool FlushFileTransferWrapConditions(DbConnection dbConnection)
        {
            // While the wait flag is set this returns false at once, which ends
            // FlushDataToService's loop.
            if (!mFileTransferConditionWaitActive)
            {
                try
                {
                    var moreFileTransfersPending = FlushFileTransfer(dbConnection);
                    // Each successful call clears any FileTransferRequests error, including calls
                    // where no transfer was pending.
                    UpdateCommunicationError(ConditionLocations.FileTransferRequests, new ConditionInfo(ConditionCodes.Success, ConditionLocations.FileTransferRequests));
                    return moreFileTransfersPending;
                }

                catch (ToolControlException tcex)
                {
                    // Every failure arms the 2 to 5 minute wait before its code is looked at. True
                    // is returned so FlushDataToService makes one more pass, which then stops at
                    // the wait flag.
                    StartFileTransferConditionWaitTimer();

                    switch (tcex.Condition.Condition)
                    {
                        //  Filter out these since we expect them and shouldn't mess with the communication error status:

                        case ConditionCodes.FileNotFoundException:    //  Likely applies to images at this point, no files available to send, since the kiosk isn't used yet.
                        case ConditionCodes.DownloadFileNotRequested: //  Same as above
                            break;

                        default:
                            UpdateCommunicationError(ConditionLocations.FileTransferRequests, tcex.Condition);
                            break;
                    }

                    return true;
                }

                catch (Exception)
                {
                    StartFileTransferConditionWaitTimer();
                    // Non-service exceptions are recorded as GuiException at this location.
                    UpdateCommunicationError(ConditionLocations.FileTransferRequests, new ConditionInfo(ConditionCodes.GuiException, ConditionLocations.FileTransferRequests));
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Takes the top request for this serial number, performs it, and deletes it unless an
        /// exception was rethrown. Exceptions caught without a rethrow drop the request: bad
        /// arguments, absent files or folders, not implemented or not supported, and three service
        /// condition codes. Communication faults, access errors and other codes keep the request
        /// for a later retry.
        /// </summary>
        bool FlushFileTransfer(DbConnection dbConnection)
        {

            // Stays null when PerformFileTransferRequest throws, so a dropped request runs no
            // follow-up action.
            Action<IEventAggregator> postFileTransferAction = null;

            var fileTransferDb = new FileTransferRequestDb(dbConnection);
            var priorityFileTransfer = fileTransferDb.GetTopPriority(mSerialNumber);
            if (priorityFileTransfer == null)
            {
                return false;
            }

            try
            {
                postFileTransferAction = DeviceFileTransferrer.PerformFileTransferRequest(priorityFileTransfer, mInfo);

                switch (priorityFileTransfer.Type)
                {
                    case FileTypes.Log:
                    {
                        if (priorityFileTransfer.DownloadFromService)  //upload request
                        {
                            priorityFileTransfer.SerialNumber = mSerialNumber;  //from the service maybe different from device's serial number
                            ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() =>
                            {
                                DeviceService.FileTransferComplete(priorityFileTransfer);
                            });
                        }

                        break;
                    }

                    case FileTypes.BadgeScannerConfig:
                        // After a badge scanner configuration transfer the event lets listeners
                        // load the new format.
                        mInfo.EventManager.GetEvent<BadgeFormatFileDownloaded>().Publish(null);
                        break;
                }
            }
            catch (ArgumentException e)
            {
                WriteExceptionDataToLog(e, priorityFileTransfer);
            }
            catch (FileNotFoundException e)
            {
                WriteExceptionDataToLog(e, priorityFileTransfer);
            }
            catch (DirectoryNotFoundException e)
            {
                WriteExceptionDataToLog(e, priorityFileTransfer);
            }
            catch (NotImplementedException e)
            {
                WriteExceptionDataToLog(e, priorityFileTransfer);
            }
            catch (NotSupportedException e)
            {
                WriteExceptionDataToLog(e, priorityFileTransfer);
            }
            catch (CommunicationObjectFaultedException e)
            {
                WriteExceptionDataToLog(e, priorityFileTransfer, false);
                throw;
            }
            catch (UnauthorizedAccessException e)
            {
                WriteExceptionDataToLog(e, priorityFileTransfer, false);
                // Access errors become an UnauthorizedAccess condition, which
                // FlushFileTransferWrapConditions reports as a communication error.
                throw new ToolControlException(new ConditionInfo(ConditionCodes.UnauthorizedAccess, ConditionLocations.DeviceFileTransferrer));
            }
            catch (CommunicationObjectAbortedException e)
            {
                WriteExceptionDataToLog(e, priorityFileTransfer, false);
                throw;
            }
            catch (ToolControlException e)
            {
                switch (e.Condition.Condition)
                {
                    case ConditionCodes.DownloadFileNotFound:
                    case ConditionCodes.FileAlreadyExists:
                    case ConditionCodes.GuiException:
                        Log.Write(Log.Type.Error, $"Service threw {e.Message}, deleting transfer request: {priorityFileTransfer.LogInfo()}");
                        break;
                    default:
                    {
                        Log.Write(Log.Type.Error, $"Service threw {e.Message}\n Transfer request will retry later: {priorityFileTransfer.LogInfo()}");
                        throw;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Write(Log.Type.Error, $"Unexpected exception: {e}\n Transfer request will retry later: {priorityFileTransfer.LogInfo()}");
                throw;
            }

            // The request is deleted before its follow-up action runs, so an exception from that
            // action cannot repeat the transfer.
            fileTransferDb.Delete(priorityFileTransfer.ID);

            postFileTransferAction?.Invoke(mInfo.EventManager);

            return true;  //we may have more file transfers to do
        }

        void WriteExceptionDataToLog(Exception e, WcfFileTransferRequest request, bool isDeleting=true)
        {
            // The rethrowing paths pass false, which leaves the word deleting out of the message.
            Log.Write(Log.Type.Error, e.Message + ", " + (isDeleting ? "deleting" : "") + " transfer request: " + request.LogInfo());
        }

        void StartFileTransferConditionWaitTimer()
        {
            mFileTransferConditionWaitActive = true;
            // Random.Next excludes its upper bound, so the wait is 120 to 299 seconds. Example:
            // 180 starts the timer at 180000 ms, overriding its 30 s default.
            var waitSeconds = new Random().Next(120, 300);  //Stagger connections to avoid file lock collisions (kiosk device image asksfor) - intentionally 2 to 5 mins
            mFileTransferWaitTimer.Start(waitSeconds * 1000);

            Log.Write(Log.Type.Information, $"Starting timer for {waitSeconds} seconds until retrying file transfer again");
        }

        void StartPendingUpdateEventLogConditionWaitTimer()
        {
            // Same randomized 2 to 5 minute wait, gating pending updates and event logs instead of
            // file transfers.
            mPendingUpdateEventLogConditionWaitActive = true;
            var waitSeconds = new Random().Next(120, 300);  //Stagger connections to avoid file lock collisions (kiosk device image asksfor) - intentionally 2 to 5 mins
            mPendingUpdateEventLogWaitTimer.Start(waitSeconds * 1000);

            Log.Write(Log.Type.Information, $"Starting timer for {waitSeconds} seconds until retrying updates or event logs again");
        }

        /// <summary>
        /// Pushes all data in the events log and pending update tables and handles conditions
        /// </summary>
        /// <param name="dbConnection"></param>
        void FlushUpdatesAndEventLogsWrapConditions(DbConnection dbConnection)
        {
            // Each pass fetches an event batch, then drains pending updates. If any update
            // remapped ids, the batch is dropped and fetched again so it carries the new ids;
            // otherwise it is sent, and an empty batch clears the error and returns. Example: a
            // remap makes the pass loop, the next pass sends the batch, and a third pass finds it
            // empty and returns.
            if (!mPendingUpdateEventLogConditionWaitActive)
            {
                try
                {
                    var eventDb = new EventLogDb(dbConnection, true);
                    while (true)
                    {
                        var eventBatch = eventDb.GetNextBatch(mAutomationEngine?.AutomationsPresent ?? false);
                        FlushPendingUpdates(dbConnection, out var eventLogRefreshRequired);

                        if (!eventLogRefreshRequired)
                        {
                            if (eventBatch.Count > 0)
                            {
                                FlushEventLogBatch(eventBatch, eventDb);
                            }
                            else
                            {
                                UpdateCommunicationError(ConditionLocations.EventLogAndPendingUpdates, new ConditionInfo(ConditionCodes.Success, ConditionLocations.EventLogAndPendingUpdates));
                                return;
                            }
                        }

                        // Success is recorded after each pass that sent a batch or refetched, so
                        // an earlier error clears as soon as data flows again.
                        UpdateCommunicationError(ConditionLocations.EventLogAndPendingUpdates,
                                                 new ConditionInfo(ConditionCodes.Success, ConditionLocations.EventLogAndPendingUpdates));
                    }
                }
                catch (CommunicationObjectFaultedException)
                {
                    //Assume this was detected by OnServiceFaulted, which will break the connection
                    //Give them a chance to retry before doing a timed wait
                    BreakConnection();
                }

                catch (CommunicationObjectAbortedException)
                {
                    // Channel-level failures only break the connection without a wait timer, so
                    // the loop reconnects after the 30 s retry rather than the 2 to 5 minute wait.
                    BreakConnection();
                }

                catch (ProtocolException)
                {
                    BreakConnection();
                }

                catch (ToolControlException tcex)
                {
                    //ToolControlException was thrown, Service has deemed it's pending updates are invalid.
                    //This is expected to happen in tug of war conditions when device and service both have a pending update for the same item.  
                    StartPendingUpdateEventLogConditionWaitTimer();

                    //Pointless to report in the log as a communication error if this is an indication of a condition we don't know
                    //how to reslove and already handle locally resolving internally
                    switch (tcex.Condition.Condition)
                    {
                        case ConditionCodes.PendingUpdateDeleteDueToPocketAssignment:
                            break;
                        default:
                            UpdateCommunicationError(ConditionLocations.EventLogAndPendingUpdates, tcex.Condition);
                            break;
                    }
                }
                catch (Exception e)
                {
                    StartPendingUpdateEventLogConditionWaitTimer();
                    // Unexpected exceptions are reported as GuiException with the exception
                    // message attached.
                    var ci = new ConditionInfo(ConditionCodes.GuiException, ConditionLocations.EventLogAndPendingUpdates, e.Message);
                    UpdateCommunicationError(ConditionLocations.EventLogAndPendingUpdates, ci);
                }
            }
        }

        void FlushEventLogBatch(List<WcfEventLog> eventBatch, EventLogDb eventDb)
        {
            try
            {
                //Remove unknow kiosk roi ids that can occur under valid circumstances
                eventBatch.ForEach(eb =>
                {
                    if (eb.RoiID < 100000)
                    {
                        eb.RoiID = null;
                    }
                });

                ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() =>
                {
                    DeviceService.ReportEventLog(eventBatch);
                });
                // Example: a batch with ids 40 to 49 deletes every stored row with id 49 or lower.
                eventDb.DeleteIdAndBelow(eventBatch.Max(eb => eb.ID));  //only delete eventslogid clause where service received.  retry may cause duplicates service side.
            }
            catch (CommunicationObjectFaultedException e)
            {
                Log.Write(Log.Type.Error, e.Message);
                throw;
            }
            catch (CommunicationObjectAbortedException e)
            {
                Log.Write(Log.Type.Error, e.Message);
                throw;
            }
            catch (ToolControlException e)
            {
                Log.Write(Log.Type.Error, $"Service threw {e.Message}");
                throw;

            }
            catch(Exception e)
            {
                Log.Write(e);
                throw;
            }
        }


        void OnChannelClosed(object sender, EventArgs e)
        {
            // Closed and Faulted can both fire for one channel; BreakConnection acts only while
            // connected, so the second call changes nothing.
            if (IsConnected)
            {
                Log.Write("Channel closed or faulted");
            }

            BreakConnection();
        }

        void OnServiceConnectionFaultedEvent(object obj)
        {
            Log.Write(Log.Type.Error, $"Service connection faulted");
            // Another component can publish this event to force a disconnect, which starts the
            // auto-mode retry path.
            BreakConnection();
        }

        void BreakConnection()
        {
            if (IsConnected)
            {
                Log.Write("Service connection broken");
                IsConnected = false;
            }
        }

        /// <summary>
        /// Tracks at most one error per location. A Success condition clears it. The device status
        /// only flips on a change between none and some errors, and starts with a null state so the
        /// first call always sets it.
        /// </summary>
        void UpdateCommunicationError(ConditionLocations cLocation, ConditionInfo cInfo)
        {
            lock (mCommErrorLockObject)
            {
                if (mCommunicationErrors.ContainsKey(cLocation))
                {
                    if (cInfo.Condition == ConditionCodes.Success)
                    {
                        mCommunicationErrors.Remove(cLocation);
                    }
                    else
                    {
                        mCommunicationErrors[cLocation] = cInfo;
                    }
                }
                else if (cInfo.Condition != ConditionCodes.Success)
                {
                    mCommunicationErrors.Add(cLocation, cInfo);
                }

                // Example: a FileTransferRequests failure adds one entry, and count 1 turns
                // CommunicationError on. A later Success there removes it, and count 0 turns the
                // status off. A second failing location keeps the status on until both succeed.
                if (mCommunicationErrors.Count > 0)
                {
                    if (mCommunicationErrorIsActive != true)
                    {
                        //Change communication error state from inactive to active
                        DeviceStatusHelper.UpdateDeviceStatusState(true, ToolStatuses.CommunicationError, mInfo, mInfo.Device.ToolId.Value);
                        mCommunicationErrorIsActive = true;
                    }
                }
                else
                {
                    if (mCommunicationErrorIsActive != false)
                    {
                        //Change communication error state from active to inactive
                        DeviceStatusHelper.UpdateDeviceStatusState(false, ToolStatuses.CommunicationError, mInfo, mInfo.Device.ToolId.Value);
                        mCommunicationErrorIsActive = false;
                    }
                }

                // Runs inside the lock. SendCommDiagnosticsInfo takes the same lock again, which
                // Monitor allows for the thread that already holds it.
                SendCommDiagnosticsInfo();
            }
        }

        void SendCommDiagnosticsInfo()
        {
            // Reports only when the diagnostics view asked for CommunicationError: a sentinel,
            // then either a no-errors line or one info monitor per location.
            if (mDiagnosticsCallback != null && mDiagnosticsTargetStatus == ToolStatuses.CommunicationError)
            {
                lock (mCommErrorLockObject)
                {
                    mDiagnosticsCallback?.Invoke(GenerateMonitor(DiagnosticTests.TestStartSentinel, ""));
                    if (mCommunicationErrors.Count == 0)
                    {
                        mDiagnosticsCallback?.Invoke(GenerateMonitor(DiagnosticTests.TestInfo,
                                                                     "No comm errors found"));
                    }
                    else
                    {
                        foreach (var commError in mCommunicationErrors)
                        {
                            mDiagnosticsCallback?.Invoke(GenerateMonitor(DiagnosticTests.TestInfo,
                                                                         $"{commError.Key}\n" +
                                                                         $"{commError.Value.DevInfo()}"));
                        }
                    }
                }
            }
        }

        void OnServiceDiagnosticsRequested((Action<DiagnosticTestMonitor>, ToolStatuses) request)
        {
            // A null callback unsubscribes and returns the device to normal mode. subscribeRequest
            // is true only when no callback was held before, so the progress replay below happens
            // once per subscription.
            var (callback, targetStatus) = request;

            mDiagnosticsTargetStatus = targetStatus;
            var subscribeRequest = mDiagnosticsCallback == null;
            mDiagnosticsCallback = callback;

            if (callback != null)
            {
                // Placing device into a mode where it won't send cycle updates - just diagnostics
                mInfo.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>()
                     .Publish(DeviceOperatingModes.ServiceConnectionDiagnostics);
            }
            else
            {
                mInfo.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>()
                     .Publish(DeviceOperatingModes.Normal);
            }

            // For DeviceOffline an answer comes straight back if connected, an update is pending
            // or the loop is cancelled. Otherwise a new subscriber gets the in-progress monitor or
            // an OK line, and the loop is kicked to try a connect with diagnostics.
            if (mDiagnosticsTargetStatus == ToolStatuses.DeviceOffline) //service connect diagnostics
            {
                if (IsConnected)
                {
                    mDiagnosticsCallback?.Invoke(GenerateMonitor(DiagnosticTests.TestInfo,
                                                                 LocalizedText.GUIStrings.ServiceConnection + " " +
                                                                 LocalizedText.GUIStrings.OK));
                    return;
                }

                if (!string.IsNullOrEmpty(mSoftwareUpdatePending))
                {
                    mDiagnosticsCallback?.Invoke(GenerateMonitor(DiagnosticTests.TestInfo,
                                                                 LocalizedText.GUIStrings.SoftwareUpdate + $" (9.18.1.0403 => {mSoftwareUpdatePending}) " +
                                                                 LocalizedText.GUIStrings.Pending));
                    return;
                }

                if (mCancel)
                {
                    mDiagnosticsCallback?.Invoke(GenerateMonitor(DiagnosticTests.TestInfo,
                                                                 LocalizedText.GUIStrings.ServiceConnection + " " +
                                                                 LocalizedText.GUIStrings.Cancelled));
                    return;
                }

                if (subscribeRequest)
                {
                    if (mCurrentDiagnosticsMonitor != null)
                    {
                        mDiagnosticsCallback?.Invoke(GenerateMonitor(DiagnosticTests.TestInfo,
                                                                     LocalizedText.GUIStrings.Diagnostics + " " +
                                                                     LocalizedText.GUIStrings.ServiceConnection + " " +
                                                                     LocalizedText.GUIStrings.InProcess));

                        mDiagnosticsCallback?.Invoke(mCurrentDiagnosticsMonitor); //last status update
                    }
                    else
                    {
                        mDiagnosticsCallback?.Invoke(GenerateMonitor(DiagnosticTests.TestInfo,
                                                                     LocalizedText.GUIStrings.Diagnostics + " " +
                                                                     LocalizedText.GUIStrings.OK));
                    }
                }

                if (mDiagnosticsCallback != null)
                {
                    KickBackgroundProcess();
                }
            }
            else if (mDiagnosticsTargetStatus == ToolStatuses.CommunicationError)
            {
                SendCommDiagnosticsInfo();
            }
            else
            {
                mDiagnosticsCallback?.Invoke(GenerateMonitor(DiagnosticTests.TestInfo,
                                                             $"Requested status {mDiagnosticsTargetStatus} not supported for service diagnostics"));
            }
        }

        void KickBackgroundProcess()
        {
            // A pulse with no waiting thread has no effect, but the loop checks the pending state
            // under this same lock before each wait, so the work is still seen.
            lock (mLockObject)
            {
                Monitor.Pulse(mLockObject);
            }
        }
    }
}
