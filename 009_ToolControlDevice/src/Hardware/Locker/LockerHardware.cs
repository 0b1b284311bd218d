/*
 * Runs a locker device. It brings up a real or simulated hardware layer, unlocks the door when a
 * user logs in, and follows the door and lock sensor changes. Once a logged-in user's door is
 * closed and locked again, it scans RFID tags to work out which tools were taken or returned.
 * LogIn arms flags and a timer and sends the unlock command; OnDoorStatusUpdatedEvent completes
 * the login when the door opens and starts the scan chain on close-and-lock. That chain is open
 * relay, scan, verification, summary screen, then OnUserOkResponse, which finalizes, rescans or
 * reopens the door before closing the relay. The door status, flags and timers are shared under
 * mLockObject and exist only after OnInitializeComplete has run, so Initialize must finish before
 * LogIn can do more than fail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GuiShared;
using static GuiShared.Events;
using GuiShared.Device.Hardware;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.Commands;
using static ToolControlDevice.Hardware.Toolbox.ToolDetectionMonitor;
using ToolControlDevice.Audit;
using ToolControlSystem.EventLog.Events.Device;
using static ToolControlDevice.Events;
using ToolControlDevice.Hardware.RfidReaders;
using ToolControlDevice.Hardware.Locker.UserControls;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Devices;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Verifications;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Database.DisplayClasses;
using ThingMagic;
using Common;
using Common.Timers;
using GuiShared.Device.Hardware.BatteryStatus;
using ToolControlDevice.Hardware.Locker;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.Device.Login;
using GuiShared.GuiUpdaters;

namespace ToolControlDevice.Hardware.Locker
{
    public class LockerHardware : IMainHwInterface
    {

        /// <summary>
        /// Always false, and LogOut throws; the end of a session is signalled instead by publishing
        /// RfidHardwareReadyForLogout once scan results are accepted.
        /// </summary>
        public bool SupportsLogout
        {
            get { return false; }
        }

        public Action TroubleshootingMenuProvider
        {
            get
            {
                // The lambda reads Info and HardwareLayer when the menu is launched, so it uses
                // whatever hardware layer exists at that moment rather than the one at the time
                // the property was read.
                return () => new LockerTroubleshootingMenuVM(Info, HardwareLayer).Launch();
            }
        }

        public Action SystemChangesMenuProvider
        {
            get
            {
                return () => new LockerSystemChangesMenuVM(Info, HardwareLayer).Launch();
            }
        }

        /// <summary>
        /// Decides in InitializeHardwareLayer whether a LockerHALMock with a simulator window or a
        /// real HwAbstractionLayer is built.
        /// </summary>
        public bool IsSimulator { get; }

        public IDeviceInfo Info { get; private set; }

        public WcfDeviceParameters DeviceParameters { get; private set; }

        /// <summary>
        /// Starts as a failure so any LogIn before a completed initialization is sent to
        /// HandleInitializeError instead of unlocking.
        /// </summary>
        public ConditionInfo InitializeResult { get; private set; } = new ConditionInfo(ConditionCodes.CommandFailure, ConditionLocations.LockerHardwareInitialize, null);

        /// <summary>
        /// Passed together with InitializeResult to HandleInitializeError when a login is refused
        /// because initialization did not succeed.
        /// </summary>
        public List<ConditionInfo> AdditionalConditions { get; } = new List<ConditionInfo>();
        /// <summary>
        /// Recomputed by RefreshSupportsLogin after initialization and after each tag reader repair
        /// attempt.
        /// </summary>
        public bool SupportsLogin { get; private set; }
        public ILockerHAL HardwareLayer { get; private set; }
        /// <summary>
        /// Kept because initialization finishes asynchronously through an overlay that later calls
        /// OnInitializeComplete.
        /// </summary>
        private Action<ConditionInfo> mInitCallback;
        /// <summary>
        /// Held between LogIn and CompleteDoorUnlockRequest and nulled after use, so a later
        /// completion for the same request invokes nothing.
        /// </summary>
        private Action<ConditionCodes> mLogInCallback;

        /// <summary>
        /// Set from audit state events and cleared after an approved scan; it enables the audit
        /// shortcut in ScanTagsAndAnalyze and is passed to the summary screen.
        /// </summary>
        private bool mActiveAuditConfirmationsComplete = false;

        private DeviceOperatingModes mCurrentOperatingMode = DeviceOperatingModes.Normal;
        /// <summary>
        /// With no hardware layer or tag reader the null-conditional chain yields just the label
        /// with nothing after it.
        /// </summary>
        public string HwInfo { get { return "RFID Reader: " + HardwareLayer?.TagReaderInterface?.Model; } }

        public void SetBatteryEjectMode(bool isEjectMode, bool isUserRequest, Action<ConditionCodes> resultCallback)
        {
            // Without a battery interface the caller gets InvalidProcessInitiation at once instead
            // of a hardware response.
            if (HardwareLayer?.BatteryStatusInterface == null)
            {
                resultCallback?.Invoke(ConditionCodes.InvalidProcessInitiation);
            }
            else
            {
                HardwareLayer.BatteryStatusInterface.SetBatteryEjectMode(isEjectMode, isUserRequest, resultCallback);
            }
        }

        /// <summary>
        /// Creates a new instance of a Locker hardware interface
        /// </summary>
        /// <param name="info"> device info to associate with this hardware interface</param>
        /// <param name="deviceParameters">The device parameters as determined by ToolControlCore</param>
        public LockerHardware(IDeviceInfo info, WcfDeviceParameters deviceParameters, bool simulateHardware = false)
        {
            IsSimulator = simulateHardware;
            Info = info;
            DeviceParameters = deviceParameters;
            // The verification manager gets this instance and is used later to process scan
            // results and finalize accepted updates.
            mVerificationManager = new ToolVerificationManager_Locker(info, this);

            // When the stored parameters say the device is not locked, its status is marked
            // NotAvailable before any hardware is running.
            if (!DeviceParameters.Locked)
            {
                DeviceStatusHelper.UpdateDeviceStatusState(true, ToolStatuses.NotAvailable, Info, Info.Device.ToolId.Value);
            }

            // These three subscriptions are removed again only in Dispose, which runs through
            // Shutdown.
            Info.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Subscribe(OnChangeDeviceOperatingModeEvent, true);
            Info.EventManager.GetEvent<OnDemandConfirmVerificationRequestEvent>().Subscribe(OnDemandConfirmVerificationRequest, true);

            Info.EventManager.GetEvent<AuditStateUpdateEvent>().Subscribe(OnAuditStateUpdateEvent, true);

        }

        #region Event Handlers
        public void Initialize(Action<ConditionInfo> resultCallback)
        {
            mInitCallback = resultCallback;

            // Reset to failure first, so a LogIn that arrives while re-initializing is refused.
            InitializeResult = new ConditionInfo(ConditionCodes.CommandFailure, ConditionLocations.LockerHardwareInitialize);

            // An existing layer is shut down without removing power, and the new one is built only
            // from the disposal callback, so two layers never hold the door events at the same
            // time.
            if (HardwareLayer != null)
            {
                DisposeHardwareLayer(removePower: false, emergencyShutdown: false, callback: OnHardwareLayerDisposedPriorToInit);
            }
            else
            {
                InitializeHardwareLayer();
            }
        }

        /// <summary>
        /// Serializes door sensor events, timer callbacks and LogIn, which all read and write the
        /// door status, the flags and the timers.
        /// </summary>
        private readonly object mLockObject = new object();
        private DoorStatusData mLastDoorStatus = null;
        /// <summary>
        /// The first wait after the unlock command for the door to open; LogIn starts the open
        /// timer with this value.
        /// </summary>
        private const int UNLOCK_WAIT_FOR_STATE_MSEC = 10000;
        /// <summary>
        /// The shorter wait used once the lock stops energizing. For example, if energizing ends
        /// 3000 ms into the 10000 ms wait, the timer is reset to 1000 ms, so an unopened door is
        /// reported about 4000 ms after login.
        /// </summary>
        private const int UNLOCK_WAIT_AFTER_ENERGIZE_STOP_MSEC = 1000;
        /// <summary>
        /// Delay after the door closes before the reminder sound plays if the lock is still open.
        /// </summary>
        private const int LOCK_WAIT_AFTER_CLOSE_MSEC = 1000;
        private OneShotTimer mDoorOpenTimer;
        private OneShotTimer mDoorCloseTimer;

        /// <summary>
        /// True from LogIn until the door opens, the unlock command fails or the open timer
        /// expires; while true, a closed and locked door does not start a scan.
        /// </summary>
        private bool mUnlockInProcess = false;
        /// <summary>
        /// Armed when the door opens during a session and consumed when a scan starts, so each
        /// opening leads to at most one scan.
        /// </summary>
        private bool mReadyForRFIDScan = false;
        /// <summary>
        /// These two record what the lock reported during the wait, and OnDoorOpenTimerElapsed uses
        /// them to choose which failure code to report.
        /// </summary>
        private bool mLockEnergizeDetected = false;
        private bool mUnlockDetected = false;
        private bool mDoorOpenDetectedDuringSession = false;

        /// <summary>
        /// True from the start of a tag scan until the power relay close response, and door close
        /// and lock handling is skipped while it is set.
        /// </summary>
        private bool mLogOutProcessStarted = false;

        public void LogIn(Action<ConditionCodes> resultCallback)
        {
            //gate keep the timer reset process
            lock (mLockObject)
            {

                if (InitializeResult.Condition == ConditionCodes.Success)
                {
                    mLogInCallback = resultCallback;

                    // The door status is seeded only when a door interface existed at
                    // initialization, so a null value means no door hardware was set up.
                    if (mLastDoorStatus == null)
                    {
                        mLogInCallback?.Invoke(ConditionCodes.CommandFailure);
                        mLogInCallback = null;
                        return;
                    }

                    if (HardwareLayer.DoorStatusInterface == null)
                    {
                        mLogInCallback?.Invoke(ConditionCodes.InvalidProcessInitiation);
                        mLogInCallback = null;
                        return;
                    }

                    // Login unlocks the door and waits for it to open, so a door that is already
                    // open cannot be used to confirm a login.
                    if (!mLastDoorStatus.IsClosed)
                    {
                        mLogInCallback?.Invoke(ConditionCodes.Locker_LoginNotAllowedDoorOpen);
                        mLogInCallback = null;
                        return;
                    }

                    // All session flags are cleared before unlocking so that leftovers from an
                    // earlier cycle cannot affect the timeout codes or the scan trigger.
                    mUnlockInProcess = true;
                    mLockEnergizeDetected = false;
                    mUnlockDetected = false;
                    mReadyForRFIDScan = false;
                    mDoorOpenDetectedDuringSession = false;
                    mDoorOpenTimer.Reset(UNLOCK_WAIT_FOR_STATE_MSEC);

                    // The response handler acts only on failure; on success the login is completed
                    // by the door opening event or by the open timer.
                    HardwareLayer.DoorStatusInterface.UnlockDoor(OnDoorUnlockCommandResponse);
                    Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Empty, GUIStrings.OpenDoorToCompleteLogin, SoundInfo.PlayOptions.Once));
                }
                else Info.HardwareLayer.HandleInitializeError(InitializeResult, AdditionalConditions, true, resultCallback);
            }
        }

        /// <summary>
        /// Puts the session into the same state as a door opening during login, armed for a scan,
        /// but it neither invokes the login callback nor stops the open timer.
        /// </summary>
        public void MarkDoorOpenedAltLogin()
        {
            mDoorOpenDetectedDuringSession = true;
            mUnlockInProcess = false;
            mReadyForRFIDScan = true;
        }

        public void LogOut(bool useLowPowerMode, bool wasLoggedInWithErrorState, object hardwareMonitor, Action<ConditionCodes,object> resultCallback, bool supressAlertWarning = false)
        {
            throw new NotSupportedException();
        }

        public void SecureHardware(Action<ConditionCodes> resultCallback)
        {
            //no op
        }

        public void Shutdown(bool removePower, bool emergencyShutdown, Action<ConditionCodes> callback)
        {
            // Removes the event subscriptions and then shuts down the hardware layer with the
            // given power options.
            Dispose(removePower, emergencyShutdown, callback);
        }

        #endregion

        #region Event Triggers

        void OnAuditStateUpdateEvent(AbstractAuditManager.AuditStateUpdate newState)
        {
            mActiveAuditConfirmationsComplete = newState.ConfirmationsComplete;
        }

        void OnDemandConfirmVerificationRequest(Tuple<List<ToolDisplay>, int?, Action<List<VerificationRequest>>> data)
        {
            // The tools are reduced to their ids, and the optional number and the result callback
            // are passed through unchanged.
            mVerificationManager.OnDemandToolsVerification(data.Item1.Select(t => t.Id), data.Item2, data.Item3);
        }

        void OnChangeDeviceOperatingModeEvent(DeviceOperatingModes newMode)
        {
            Log.Write($"Changing DeviceOperatingModes to {newMode}");


            // Login routing changes only when a mode change crosses the BlockLoginRequests
            // boundary. Entering a blocking mode publishes a request with true, leaving one
            // publishes false, and a change between two modes of the same kind publishes nothing.
            if (mCurrentOperatingMode != newMode)
            {
                if (mCurrentOperatingMode.BlockLoginRequests() && !newMode.BlockLoginRequests())
                {
                    Info.EventManager.GetEvent<LogInScanRouteRequestEvent>().Publish(new LogInScanRouteRequest(false, "LockerHardware", "special mode block", x => { }));
                }
                else if(!mCurrentOperatingMode.BlockLoginRequests() && newMode.BlockLoginRequests())
                {
                    Info.EventManager.GetEvent<LogInScanRouteRequestEvent>().Publish(new LogInScanRouteRequest(true, "LockerHardware", "special mode block", x => { }));
                }

                mCurrentOperatingMode = newMode;
            }
        }

        void OnHardwareBatteryStatusUpdated(BatteryControlStatus newStatus)
        {
            // Battery updates from the hardware layer are forwarded unchanged to the application
            // event bus.
            Info.EventManager.GetEvent<BatteryStatusUpdatedEvent>().Publish(newStatus);
        }

        void OnHardwareLayerDisposedPriorToInit(ConditionCodes result)
        {
            // Runs after the old layer has finished shutting down, so the replacement is created
            // only once the old one is gone.
            InitializeHardwareLayer();
        }


        void InitializeHardwareLayer()
        {
            if (IsSimulator)
            {
                HardwareLayer = new LockerHALMock(Info, DeviceParameters.Locked, true);
                // The simulator window is created and shown through the error handler factory so
                // that a failure there is shown as an overlay.
                Info.ErrorHandlerFactory.Invoke(() =>
                {
                    mHwSimulatorWindow = new LockerHalSimulatorWindow((LockerHALMock)HardwareLayer, Info);
                    mHwSimulatorWindow.Show();
                }, ConditionLocations.LockerHwSimulatorShow, HandlerType.DisplayOverlay);
            }
            else HardwareLayer = new HwAbstractionLayer();


            // The overlay runs the layer's initializer with the device parameters and calls
            // OnInitializeComplete with the result.
            new HardwareInitializerOverlayVM(HardwareLayer.GetInitializer(DeviceParameters),
                OnInitializeComplete,
                GUIStrings.Initializing, Info.Device.SerialNumber,Info).Launch();
        }


        void OnInitializeComplete(ConditionInfo result)
        {
            // The result is stored whether it succeeded or not, and the handlers below are
            // attached in either case.
            InitializeResult = result;

            //hook up any relevant event handlers to passed initialization data
            if (HardwareLayer.BatteryStatusInterface != null) HardwareLayer.BatteryStatusInterface.BatteryStatusUpdated += OnHardwareBatteryStatusUpdated;

            if (HardwareLayer.DoorStatusInterface != null)
            {
                // Seeds a baseline status so the first real sensor update has something to compare
                // with and LogIn no longer fails with CommandFailure.
                mLastDoorStatus = new DoorStatusData(false, true, true);
                mDoorCloseTimer = new OneShotTimer(OnDoorCloseTimerElapsed, LOCK_WAIT_AFTER_CLOSE_MSEC);
                // Created with the short interval, although LogIn always resets it to the longer
                // first wait before it is used.
                mDoorOpenTimer = new OneShotTimer(OnDoorOpenTimerElapsed, UNLOCK_WAIT_AFTER_ENERGIZE_STOP_MSEC);
                HardwareLayer.DoorStatusInterface.DoorStatusUpdated += OnDoorStatusUpdatedEvent;
            }

            RefreshSupportsLogin();
            mInitCallback?.Invoke(result);
        }

        void RefreshSupportsLogin()
        {
            // Login needs the door, the tag reader and the power controller interfaces; if any one
            // is missing, login is not supported.
            if (HardwareLayer.DoorStatusInterface == null || HardwareLayer.TagReaderInterface == null || HardwareLayer.SystemPowerControllerInterface == null)
            {
                SupportsLogin = false;
                return;
            }
            else
            {
                SupportsLogin = true;
                return;
            }
        }

        void OnDoorStatusUpdatedEvent(DoorStatusData newStatus)
        {
            //use gatekeeping to reset the timers
            lock (mLockObject)
            {
                //only process events when the hardware is available
                if (mCurrentOperatingMode.ProcessLockerDoorChangeEvents() && mLastDoorStatus != null)
                {
                    //go ahead and bail, since we don't care about these events.  The unlockin process is not a status that we
                    //have to get to inside of the locker hardware
                    if (mLastDoorStatus.IsClosed == newStatus.IsClosed &&
                       mLastDoorStatus.IsLocked == newStatus.IsLocked &&
                       mLastDoorStatus.UnlockingInProcess == newStatus.UnlockingInProcess)
                    {
                        // Nothing changed in the three tracked fields, so no handling is needed.
                        return;
                    }

                    //CHECK DOOR OPENED/CLOSED
                    if (mLastDoorStatus.IsClosed != newStatus.IsClosed)
                    {

                        //door was closed, we were in the midst of logging out
                        if (newStatus.IsClosed)
                        {
                            Log.Write("Door closed");

                            // With an employee logged in the close is handled only outside a
                            // running scan, which itself starts after the door closes and locks.
                            if (Info.IsEmployeeLoggedIn)
                            {
                                if (!mLogOutProcessStarted)
                                {
                                    Info.SaveEventLogToDatabase(AccessLogBuilder.DoorCompleted(Info.EventInfo));
                                    {
                                        if (newStatus.UnlockingInProcess)
                                        {
                                            // The door cycled while the lock was still energized,
                                            // so a warning sound is played.
                                            Log.Write(Log.Type.Error, $"Door opened and closed while lock was still energized");
                                            Info.EventManager
                                                .GetEvent<SoundRequestEvent>()
                                                .Publish(new SoundInfo(SoundFiles.GeneralWarning));
                                        }
                                        else if (!newStatus.IsLocked)
                                        {
                                            // The door is closed but not locked; the timer plays
                                            // the DoorLocked sound if that is still true after the
                                            // close delay.
                                            mDoorCloseTimer.Start();
                                        }
                                    }
                                }
                            }
                            else Info.SaveEventLogToDatabase(AccessLogBuilder.DoorCompleted(Info.EventInfo));

                        }
                        //door was opened - if this is a login process
                        else
                        {
                            Log.Write("Door opened");

                            // Any door opening ends the wait for it, so the pending timeout must
                            // not fire.
                            mDoorOpenTimer.Stop();

                            // The door was opened as part of a pending login, so the login is
                            // completed as Success and the session is armed for a scan when the
                            // door closes.
                            if (mUnlockInProcess && !Info.IsEmployeeLoggedIn)
                            {
                                mDoorOpenDetectedDuringSession = true;
                                CompleteDoorUnlockRequest(ConditionCodes.Success);
                                Info.SaveEventLogToDatabase(AccessLogBuilder.DoorStarted(Info.EventInfo));
                                mUnlockInProcess = false;
                                mReadyForRFIDScan = true;
                            }
                            else if (Info.IsEmployeeLoggedIn)
                            {
                                // An opening by a user who is already logged in, outside a scan,
                                // arms the next scan the same way a login does.
                                if (!mLogOutProcessStarted)
                                {
                                    Info.SaveEventLogToDatabase(AccessLogBuilder.DoorStarted(Info.EventInfo));
                                    mDoorOpenDetectedDuringSession = true;
                                    mUnlockInProcess = false;
                                    mReadyForRFIDScan = true;
                                }
                            }
                            else
                            {
                                // No one is logged in and no unlock was requested, so the opening
                                // is logged as spontaneous and the device is marked unlocked in
                                // the database. The user is then warned with a sound and an error
                                // overlay.
                                Info.SaveEventLogToDatabase(AccessLogBuilder.UnlockedStartedSpontaneous(Info.EventInfo));
                                DeviceStatusHelper.UpdateDeviceStatusState(true, ToolStatuses.UnlockedWithKey, Info, Info.Device.ToolId.Value);
                                DeviceStatusHelper.UpdateDeviceStatusState(true, ToolStatuses.NotAvailable, Info, Info.Device.ToolId.Value);
                                MarkDeviceLockedStateToDb(false);

                                Info.EventManager
                                    .GetEvent<SoundRequestEvent>()
                                    .Publish(new SoundInfo(SoundFiles.Empty));
                                new ErrorMessageOverlayVM(new ConditionInfo(ConditionCodes.InvalidDoorStatus, ConditionLocations.DoorStatusUnexpected,
                                    GUIStrings.DoorSensorUnexpectedlyOpen + " " + GUIStrings.PleaseCloseDoorVerifyKey),Info).Launch();
                            }

                        }

                    }

                    //CHECK LOCKED/UNLOCKED
                    if (mLastDoorStatus.IsLocked != newStatus.IsLocked)
                    {
                        if (newStatus.IsLocked) //LOCK COMMAND RECEIVED
                        {
                            Log.Write("Lock was locked");

                            // Locking cancels the pending reminder sound.
                            if(mDoorCloseTimer.Enabled) mDoorCloseTimer.Stop();
                        }
                        else
                        {
                            Log.Write("Lock was unlocked");
                            // Records that the lock opened so a later timeout can tell a lock that
                            // never released from a door that was not opened.
                            mUnlockDetected = true;
                        }
                    }

                    //PROCESS SIGNALS FROM LOCK

                    //LOCK INITIATED - start timer to look for door opening
                    if (mLastDoorStatus.UnlockingInProcess != newStatus.UnlockingInProcess)
                    {
                        if (newStatus.UnlockingInProcess)
                        {
                            Log.Write("UnlockInProcess started");

                            // Energizing means the lock received the unlock signal.
                            mLockEnergizeDetected = true;
                        }

                        //LOCK NO LONGER IN PROCESS - start timer to look for door opening
                        else //UnlockInProcess has gone false
                        {
                            Log.Write("UnlockInProcess stopped");

                            // Only a running wait is shortened; when no login is pending the timer
                            // stays stopped.
                            if (mDoorOpenTimer.Enabled)
                            {
                                mDoorOpenTimer.Reset(UNLOCK_WAIT_AFTER_ENERGIZE_STOP_MSEC);
                            }
                        }
                    }

                    //PART TWO OF LOGIN PROCESS - rfid reader detects tag after door is closed
                    if (newStatus.IsLocked && newStatus.IsClosed && !mUnlockInProcess)
                    {
                        // Reached on any closed and locked update while no unlock is pending, and
                        // it clears the unlocked-with-key status.
                        DeviceStatusHelper.UpdateDeviceStatusState(false, ToolStatuses.UnlockedWithKey, Info, Info.Device.ToolId.Value, true);
                        if (Info.IsEmployeeLoggedIn)
                        {
                            if (!mLogOutProcessStarted && mReadyForRFIDScan)
                            {
                                // Both flags are set before the scan starts so that further locked
                                // updates during the scan cannot start a second one.
                                mLogOutProcessStarted = true;
                                mReadyForRFIDScan = false;
                                StartTagReadProcess();
                            }
                        }
                        else if (!mLastDoorStatus.IsLocked && newStatus.IsLocked)
                        {
                            // No one is logged in and the lock has just re-engaged, which
                            // completes an earlier spontaneous unlock, so the device is stored as
                            // locked again.
                            Info.SaveEventLogToDatabase(AccessLogBuilder.UnlockedCompletedSpontaneous(Info.EventInfo));
                            MarkDeviceLockedStateToDb(true);

                        }
                    }
                }
                // Updated even when the operating mode skips processing, so the next processed
                // event compares against the latest hardware state.
                mLastDoorStatus = newStatus;
            }
        }

        /// <summary>
        /// Exceptions are logged and not rethrown. The in-memory flag is set before the update
        /// runs, so it holds the new value even if the database write throws.
        /// </summary>
        void MarkDeviceLockedStateToDb(bool isLocked)
        {
            try
            {
                using (var conn = Database.DalFactory.GetDbConnection(Info.DbConnectionString))
                {
                    conn.Open();
                    Info.DeviceParameters.Locked = isLocked;

                    new Database.Update.DeviceParametersDb(conn).UpdateSingleParameter(
                        paramName: ParameterNamesDevice.DeviceIsLocked,
                        valueBoolean: isLocked);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }

        /// <summary>
        /// The lock is re-entrant, so callers already holding mLockObject can call this. The
        /// callback is then nulled so the login result is delivered at most once.
        /// </summary>
        void CompleteDoorUnlockRequest(ConditionCodes result)
        {
            lock (mLockObject)
            {
                mUnlockInProcess = false;
                mDoorOpenTimer.Stop();
            }
            mLogInCallback?.Invoke(result);
            mLogInCallback = null;
        }

        void OnDoorUnlockCommandResponse(CommandResults result)
        {
            // A successful command response does nothing here; the login continues through the
            // door status events.
            if (result != CommandResults.Success)
            {
                CompleteDoorUnlockRequest(ConditionCodes.CommandFailure);
            }
        }

        void OnDoorOpenTimerElapsed()
        {
            lock (mLockObject)
            {
                //access verification

                if (mLastDoorStatus != null)
                {

                    // Failure codes by case: an unlocked door with nobody logged in gives
                    // LockerDoorNotOpenedStillUnlocked; a lock that never energized gives
                    // LockerFailedToEnergize; energized but never unlocked gives
                    // LockerDidNotUnlock; unlocked then relocked gives LockerDoorNotOpened.
                    if (!mLastDoorStatus.IsLocked)
                    {
                        if (!Info.IsEmployeeLoggedIn)
                        {
                            Log.Write("Locker door unlocked, but not yet opened.  Reporting status.");
                            CompleteDoorUnlockRequest(ConditionCodes.LockerDoorNotOpenedStillUnlocked);
                        }
                    }
                    else if (!mLockEnergizeDetected) CompleteDoorUnlockRequest(ConditionCodes.LockerFailedToEnergize);
                    else if (!mUnlockDetected) CompleteDoorUnlockRequest(ConditionCodes.LockerDidNotUnlock);
                    else CompleteDoorUnlockRequest(ConditionCodes.LockerDoorNotOpened);
                }
                else CompleteDoorUnlockRequest(ConditionCodes.CommandFailure);

                // Cleared in every case, including an unlocked door with an employee logged in,
                // where no result is reported.
                mUnlockInProcess = false;
            }
        }

        void OnDoorCloseTimerElapsed()
        {
            lock (mLockObject)
            {
                // The sound plays only if the door is still closed and the lock is still open when
                // the delay ends.
                if (mLastDoorStatus.IsClosed && !mLastDoorStatus.IsLocked)
                {
                    Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.DoorLocked));
                }
            }
        }

        void StartTagReadProcess()
        {
            // The false argument opens the power relay before scanning; the scan continues from
            // the response handler.
            HardwareLayer.SystemPowerControllerInterface.SendCommandToDevice(new SetRelayStateCommand(false, OnOpenPowerRelayResponse)); //open power relay
        }

        void OnOpenPowerRelayResponse(CommandResults result)
        {
            if (result != CommandResults.Success)
            {
                // The scan goes ahead even if the relay command failed.
                Log.Write(Log.Type.Warning, "Failed to open power relay, continuing on");
            }

            ScanTagsAndAnalyzeWrapErrors();
        }

        void ScanTagsAndAnalyzeWrapErrors(RfidReadSet cumulativeTagsRead = null)
        {
            try
            {
                // Only ReaderException leads to the repair flow; any other exception passes up to
                // the caller.
                ScanTagsAndAnalyze(cumulativeTagsRead);
            }
            catch (ReaderException ex)
            {
                Log.Write(ex);
                // The repair flow is given the tags read so far, so a successful repair retries
                // the scan without losing earlier reads.
                new TagInterfaceRepair(Info, HardwareLayer, x =>
                {
                    OnTagInterfaceRepairResult(x, cumulativeTagsRead);
                }).Launch();
            }
        }

        void OnTagInterfaceRepairResult(bool repairSucceeded, RfidReadSet previousTagsRead)
        {
            // The repair may have replaced or lost the tag reader, so login support is checked
            // again.
            RefreshSupportsLogin();

            if (repairSucceeded)
            {
                ScanTagsAndAnalyzeWrapErrors(previousTagsRead);
            }
            else
            {
                // When repair fails the session is closed as accepted with no tool changes. That
                // finalizes an empty list, closes the relay and publishes logout with false.
                OnUserOkResponse(new List<WcfToolChangeUpdate>(), null, LockerSummaryScreenResponses.Accept);
            }
        }

        void ScanTagsAndAnalyze(RfidReadSet cumulativeTagsRead = null)
        {
            // Thrown as a ReaderException so the wrapper sends a missing reader into the same
            // repair flow as a failed read.
            if (HardwareLayer.TagReaderInterface == null) throw new ReaderException("tag reader interface not available");
            var timeout = HardwareLayer.TagReaderInterface.MilliSecsToScan;

            // The progress overlay is given the same duration as the tag read that follows.
            new ProgressBarOverlayVM(GUIStrings.Scanning,null, Info, timeout).Launch();

            var tagsRead = HardwareLayer.TagReaderInterface.ReadTags(timeout);
            Log.Write(tagsRead.LogInfoCombineTags());

            if (cumulativeTagsRead != null)
            {
                Log.Write("Including cumulative tags read from previous scan");
                // Tags from the earlier scans are added to the new read, so a tag seen in any
                // earlier scan of this cycle still counts after a rescan.
                tagsRead.ReadTagInfoList.AddRange(cumulativeTagsRead.ReadTagInfoList);
            }

            List<ToolTagStateData> data;

            using (var conn = Database.DalFactory.GetDbConnection(Info.DbConnectionString))
            {
                conn.Open();
                // The stored tag state of every tool is loaded so it can be compared with the tags
                // just read.
                data = new Database.Update.ToolsDb(conn, false).GetToolTagStateData();
            }

            var detectionResults = ToolProcessor.ProcessTools(tagsRead, data);
            Log.Write(detectionResults.LogInfo());

            // During an audit whose confirmations are complete, a scan with nothing to issue and
            // nothing to return is accepted right away without verification or a summary screen.
            if (mCurrentOperatingMode == DeviceOperatingModes.Audit && mActiveAuditConfirmationsComplete)
            {
                //if in this "auditing" mode, then we don't care about the results of the scan (they are normal result) dont block the session.  
                //if no changes detected then just accept
                //otherwise, proceed as usual into the verification check phase

                if (detectionResults.ToolsToIssue.Count == 0 && detectionResults.ToolsToReturn.Count == 0)
                {
                    OnUserOkResponse(
                        detectionResults.GetUpdateList(Info.EventInfo, Info.DbConnectionString),
                       tagsRead,
                       LockerSummaryScreenResponses.Accept);
                    return;
                }
            }

            // Verification either asks to reopen the door, which is treated as a Reopen response,
            // or finishes and shows the summary screen, whose answer goes to OnUserOkResponse.
            mVerificationManager.ProcessDetectionResults(
                    results: detectionResults,
                    reopenCallback: () => OnUserOkResponse(
                        detectionResults.GetUpdateList(Info.EventInfo, Info.DbConnectionString),
                        tagsRead,
                        LockerSummaryScreenResponses.Reopen),
                    handledCallback: () =>
                    {
                        var updateList = detectionResults.GetUpdateList(Info.EventInfo, Info.DbConnectionString);
                        new LockerSummaryDisplayVM(Info, updateList, x => OnUserOkResponse(updateList, tagsRead, x), 
                            doorForAudit: mCurrentOperatingMode == DeviceOperatingModes.Audit, 
                            !mActiveAuditConfirmationsComplete).Launch();
                    });
        }

        void OnUserOkResponse(List<WcfToolChangeUpdate> updateList, RfidReadSet cumulativeTagsRead, LockerSummaryScreenResponses response)
        {
            // Timeout counts as approval along with both accept responses; any other response,
            // such as Reopen, is not approved.
            bool approved = response == LockerSummaryScreenResponses.Timeout
                        || response == LockerSummaryScreenResponses.Accept
                        || response == LockerSummaryScreenResponses.AcceptChangesDuringAudit;


            // A rescan runs again in the background with the tags read so far and returns before
            // the relay is closed, so the power relay stays open.
            if (response == LockerSummaryScreenResponses.Rescan)
            {
                ToolControlGUI.ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.LockFinalizeScan, Info, () =>
                {
                    ScanTagsAndAnalyzeWrapErrors(cumulativeTagsRead);
                });
                return;
            }

            if (approved)
            {
                // Only approved results are written; a rejected result keeps its updates aside
                // while the door is reopened.
                FinalizeLockerScanResults(updateList);
            }

            // The relay is closed in both cases, and the approval decides whether the close
            // response logs out or unlocks the door again.
            HardwareLayer.SystemPowerControllerInterface.SendCommandToDevice(new SetRelayStateCommand(true, x => OnClosePowerRelayResponse(x, approved, updateList))); //close power relay
        }

        void FinalizeLockerScanResults(List<WcfToolChangeUpdate> updateList)
        {
            // Launches the session summary for the accepted updates before they are stored.
            SessionSummaryFactory.CreateToolIssueSessionSummaryVM(updateList, Info, null, 5,
                    null,
                    null,
                    null,
                    true, true, true).Launch();

            // The accepted updates go first to the verification manager and then to the local
            // updater, which writes them for the current employee.
            mVerificationManager.Finalize(updateList);

            //update device status db
            new ToolChangeLocalUpdater(updateList, Info.EventInfo,Info.UserDefinedFieldCache).Execute(Info.CurrentEmployee.Id,Info.EventManager, Info.DbConnectionString, true);
            
            // The device status returns to NotAvailable once the results have been applied.
            DeviceStatusHelper.UpdateDeviceStatusState(false, ToolStatuses.NotAvailable, Info, Info.Device.ToolId.Value, true);

            //we may have detected tools in the locker and then rescan and don't find them if person took them.  so we need to push lock state asap
            Info.EventManager.GetEvent<ToolDetectionDataProcessingCompleteEvent>().Publish(null);
        }

        void OnClosePowerRelayResponse(CommandResults result, bool logOut, List<WcfToolChangeUpdate> updateList)
        {
            if (result != CommandResults.Success)
            {
                Log.Write(Log.Type.Warning, "Failed to close power relay, continuing on");
            }

            // Cleared only after the relay response, so door events are held off from the start of
            // the scan until the power relay is closed again.
            mLogOutProcessStarted = false;

            if (logOut)
            {
                mActiveAuditConfirmationsComplete = false;
                // The published flag says whether any tool changes were recorded; an empty or null
                // list gives false.
                Info.EventManager.GetEvent<RfidHardwareReadyForLogout>().Publish(updateList?.Count > 0);
            }
            else
            {
                // A rejected result runs LogIn again, which unlocks the door so the user can
                // continue.
                LogIn(x => OnLoginResultAfterUserSessionContinue(x, updateList));
            }
        }

        void OnLoginResultAfterUserSessionContinue(ConditionCodes result, List<WcfToolChangeUpdate> updateList)
        {
            //unlock failed, finalize the scan results and log out (the purpose of the unlock was to allow the user to continue session
            if (result != ConditionCodes.Success)
            {
                Log.Write(Log.Type.Error, $"Request to re-login and continue session failed with result {result}.\nFinalizing suspended tool updates and logging user out.");

                FinalizeLockerScanResults(updateList);
                Info.EventManager.GetEvent<RfidHardwareReadyForLogout>().Publish(updateList?.Count > 0);
            }
        }

        #endregion

        #region Private Helpers

        /// <summary>
        /// Dispose function - provides mechanism to safely shutdown asynchronous processes and threads as well as deregister events
        /// </summary>
        /// <param name="removePower">whether or not to remove power to the tool box</param>
        /// <param name="emergencyShutdown">whether or not to shutdown asynchronously</param>
        /// <param name="callback">function to call once we are done shutting down the hardware layer</param>
        private void Dispose(bool removePower, bool emergencyShutdown, Action<ConditionCodes> callback)
        {
            //WARNING - don't try to stop logging or log to textbox here, since we are shutting down and cleaning up all resources!!
            Info.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Unsubscribe(OnChangeDeviceOperatingModeEvent);
            // Removes the three event subscriptions made in the constructor before shutting down
            // the hardware layer.
            Info.EventManager.GetEvent<OnDemandConfirmVerificationRequestEvent>().Unsubscribe(OnDemandConfirmVerificationRequest);
            Info.EventManager.GetEvent<AuditStateUpdateEvent>().Unsubscribe(OnAuditStateUpdateEvent);

            DisposeHardwareLayer(removePower, emergencyShutdown, callback);
        }

        /// <summary>
        /// Exists only in simulator mode; it is created in InitializeHardwareLayer and closed in
        /// DisposeHardwareLayer.
        /// </summary>
        LockerHalSimulatorWindow mHwSimulatorWindow;

        /// <summary>
        /// Detaches the door and battery handlers and disposes and nulls both timers before the
        /// layer shuts down, so no sensor event or timer callback reaches this instance afterwards.
        /// </summary>
        void DisposeHardwareLayer(bool removePower, bool emergencyShutdown, Action<ConditionCodes> callback)
        {
            //Unsubscribe
            if (HardwareLayer.BatteryStatusInterface != null) HardwareLayer.BatteryStatusInterface.BatteryStatusUpdated -= OnHardwareBatteryStatusUpdated;

            if (HardwareLayer.DoorStatusInterface != null)
                HardwareLayer.DoorStatusInterface.DoorStatusUpdated -= OnDoorStatusUpdatedEvent;

            if (mDoorCloseTimer != null)
            {
                mDoorCloseTimer.Dispose();
                mDoorCloseTimer = null;
            }

            if (mDoorOpenTimer != null)
            {
                mDoorOpenTimer.Dispose();
                mDoorOpenTimer = null;
            }

            // The simulator window is disposed and closed through the error handler factory, the
            // same way it was shown.
            if (mHwSimulatorWindow != null)
                Info.ErrorHandlerFactory.Invoke(() =>
                {
                    mHwSimulatorWindow.Dispose();
                    mHwSimulatorWindow.Close();
                    mHwSimulatorWindow = null;
                }, ConditionLocations.LockerHwSimulatorDispose, HandlerType.DisplayOverlay);


            // With removePower the configured battery shutdown delay is passed, or 0 when it is
            // not set; without it the delay is always 0. For example, a configured 30 seconds
            // passes 30 only when power is removed.
            HardwareLayer.Shutdown(removePower ? (DeviceParameters.ServiceParameters.DeviceBatteryControlShutdownDelaySeconds ?? 0) : 0, emergencyShutdown, callback);
        }

        #endregion
        /// <summary>
        /// Created in the constructor and shared by on-demand verification requests, scan result
        /// processing and finalization.
        /// </summary>
        private readonly ToolVerificationManager_Locker mVerificationManager;



    }
}
