/*
 * Runs a portal access device: a lockable front door with a door switch, a light beam, an LCD, an
 * andon light, an RFID reader and an optional camera, driven through the states of the base state
 * manager. Hardware initialization creates the lock-energize and bypass timers and the status and
 * widget view models, and subscribes to switch reports and front-door unlock requests;
 * DeviceSpecificDispose undoes those. A login runs a database leg and an RFID scan leg that meet
 * at a locked gate before the session UI opens with the scanned tags. Unlock requests go through
 * EnterDeviceReservedMode, where a 10 second attendant bypass can override a blocked beam or a
 * busy state. Switch reports are edge-detected into door and beam handlers that log access events,
 * take pictures and refresh the LCD and andon light.
 */
using Common;
using Common.EventAggregator.Events;
using Common.Timers;
using Database;
using Database.Update;
using GuiShared;
using GuiShared.Device;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.Device.Login;
using static GuiShared.Events;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ToolControlDevice.Hardware;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlDevice.Hardware.Portal;
using ToolControlDevice.Hardware.Portal.UserControls;
using ToolControlDevice.Hardware.PortalControlBoard;
using ToolControlDevice.Hardware.RfidReaders;
using ToolControlDevice.Login;
using ToolControlGUI;
using ToolControlGUI.Dashboard;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.StateManagers
{
    /// <summary>
    /// Shared state such as mPendingEmployee, mInternalDoorState and the switch history is written
    /// from hardware callbacks, timer callbacks and UI requests. Only the login gate flags are
    /// guarded by a lock.
    /// </summary>
    public class PortalStateManager : AbstractDeviceStateManager, IPortalStateManager
    {
        /// <summary>
        /// Both durations are in seconds and are multiplied by 1000 when the OneShotTimers are
        /// built, so each timer runs for 10000 ms.
        /// </summary>
        private const int UNLOCK_BYPASS_TIMER_SECONDS = 10;
        private const int LOCK_ENERGIZE_TIMER_SECONDS = 10;

        // Timer to track how long the solenoid / maglock should remain energized for after we unlock it
        private OneShotTimer mLockEnergizedTimer;

        // Should the lock be energized at this time
        private bool mLockEnergized;

        // Stuff for the sync gate involved in the login procedure, the login and rfid scan need to complete before the terminal ui is shown
        private volatile bool mLogInGateComplete;
        private volatile bool mRfidScanGateComplete;
        /// <summary>
        /// Sticky cancel flag for the login gate. It is only ORed in by CheckLogInGateEvent and is
        /// cleared once both legs have reported, so a cancel from either leg holds until the gate
        /// completes.
        /// </summary>
        private volatile bool mLogInCancelled;
        private readonly object mLogInGateLockObject = new object();
        /// <summary>
        /// Tags captured by the RFID leg of the login. They are handed to the session view model
        /// when the login completes and cleared when the terminal session ends.
        /// </summary>
        private RfidReadSet mLogInInitialTagsRead;

        // Variables set at the terminal session completed notification
        private volatile bool mUnlockDoorAtLogout;

        // Used in deciding whether to allow non-standard ways to unlock the door
        private WcfEmployee mLastScannedEmployee;
        /// <summary>
        /// Set only by AttempBypassUnlock after a permission check passes, and cleared by
        /// OnBypassActiveTimerExpired. A later unlock request is treated as a bypass only if its
        /// employee id matches this one while the bypass timer is still running.
        /// </summary>
        private WcfEmployee mBypassEligibleEmployee;

        // Used in assigning employee ids to various conditions during hardware unlocking/locking
        private WcfEmployee mPendingEmployee;

        /// <summary>
        /// Bypass window timer. When it expires it calls OnBypassActiveTimerExpired, which this
        /// class also calls directly to end the window early after a bypass is used or refused.
        /// </summary>
        private OneShotTimer mBypassActiveTimer;

        // set when the login attempt has completed
        private LogInCompleteData mLogInCompletedData;

        /// <summary>
        /// Tracks the portal's own progress through an unlock or a login, separate from the base
        /// state machine. OnLockEnergizedTimerExpired returns to Idle only when this is
        /// WaitingForLockTimeout.
        /// </summary>
        private PortalDoorState mInternalDoorState;

        /// <summary>
        /// Remembers what was last sent to the LCD. Light-beam and Idle-transition logic read it,
        /// so that a busy message does not overwrite an error and a blocked beam only replaces the
        /// idle message.
        /// </summary>
        private LcdMessageTypes mLastLcdMessageDisplayed;

        /// <summary>
        /// Resolved once from the application resources. If there is no current application or the
        /// resource is not a string, it falls back to the literal "test". It always fills the first
        /// LCD line.
        /// </summary>
        private readonly string mBrandedTitleString;

        /// <summary>
        /// Flags for the events that trigger a picture. It is None when security cameras are
        /// disabled, so every HasFlag check against a non-zero trigger returns false and no picture
        /// is taken.
        /// </summary>
        private PortalImageTriggerEvents mCameraTriggerEvents;

        /// <summary>
        /// Last switch report, compared against each new report to detect edges.
        /// AllowStateChangeToLoggingIn and the Idle and bypass logic also read it as the current
        /// door and beam state.
        /// </summary>
        private PortalSwitchStates mPreviousPortalSwitchStates;

        /// <summary>
        /// Turns a PortalImageTriggerEvents value into the display string used as the saved image
        /// title and in the security-image log entry.
        /// </summary>
        private readonly System.ComponentModel.TypeConverter imageTitleTypeConverter = System.ComponentModel.TypeDescriptor.GetConverter(typeof(PortalImageTriggerEvents));

        public PortalStateManager(IDeviceInfo deviceInfo)
            : base(deviceInfo, false)
        {
            // Starts from a door-closed, beam-clear baseline. For example, if the first hardware
            // report says the door is open, the comparison finds a change and OnFrontDoorOpened
            // fires.
            mPreviousPortalSwitchStates = new PortalSwitchStates
            {
                FrontDoorSwitchIsOpen = false,
                LightBeamSwitchIsBroken = false
            };
            mBrandedTitleString = Application.Current?.FindResource("BrandedTitle_Portal") as string ?? "test";
        }

        /// <summary>
        /// Releases the resources that OnInitHardwareResultSpecific set up. The null checks and the
        /// as-pattern let this run even if initialization never reached hardware setup.
        /// </summary>
        protected override void DeviceSpecificDispose()
        {
            if (mLockEnergizedTimer != null)
            {
                mLockEnergizedTimer.Dispose();
                mLockEnergizedTimer = null;
            }

            if (mBypassActiveTimer != null)
            {
                mBypassActiveTimer.Dispose();
                mBypassActiveTimer = null;
            }

            // Unsubscribes the same handlers that were subscribed during init, so that a disposed
            // manager no longer reacts to unlock or hotlink events.
            mDeviceInfo.EventManager.GetEvent<GuiShared.Events.FrontDoorUnlockRequestEvent>().Unsubscribe(OnUnlockFrontDoorRequested);
            mDeviceInfo.EventManager.GetEvent<GuiShared.Events.HotLinkRequestEvent>().Unsubscribe(OnHotLinkRequestEvent);

            if (HardwareInterface is PortalHardware hardware)
            {
                if ((hardware?.HardwareLayer != null) && (hardware.HardwareLayer.SwitchReadInterface != null))
                {
                    // Detaches from the switch read interface so that reports arriving after
                    // dispose do not reach this instance.
                    hardware.HardwareLayer.SwitchReadInterface.SwitchStatesReportedEvent -= OnSwitchStatesReported;
                }
            }

            WidgetManager?.Dispose();
            DeviceStatus?.Dispose();
        }

        protected override AbstractLogInPermissionChecker CreateLogInPermissionChecker(IDeviceInfoBase info)
        {
            return new LogInPermissionCheckerPortal(info, null);
        }

        public override string LogOutMessage => string.Empty;

        protected override SoundFiles DeviceOpenNagSound => SoundFiles.FrontDoorOpen;

        protected override void LogOutCommandExecute()
        {
        }

        /// <summary>
        /// Called after hardware init. The timers must exist before any unlock or bypass runs,
        /// because EnterDeviceReservedMode and OnHardwareUnlockResult use them without null checks.
        /// Always ends in Idle.
        /// </summary>
        protected override StateManagerStates OnInitHardwareResultSpecific(ConditionInfo result)
        {
            mLockEnergizedTimer = new OneShotTimer(OnLockEnergizedTimerExpired, LOCK_ENERGIZE_TIMER_SECONDS * 1000);
            mBypassActiveTimer = new OneShotTimer(OnBypassActiveTimerExpired, UNLOCK_BYPASS_TIMER_SECONDS * 1000);

            // The view models are raised through OnPropertyChanged right after assignment, because
            // their setters are private and do not notify on their own.
            DeviceStatus = new DeviceStatusVM(mDeviceInfo, () => true,
                ConditionLocations.PortalMainWindowStateManager_DeviceStatus,
                null);
            OnPropertyChanged(nameof(DeviceStatus));

            WidgetManager = new WidgetManagerVM(mDeviceInfo,
                new WidgetFactoryDevice(mDeviceInfo))
            {
                IsSelected = true
            };
            OnPropertyChanged(nameof(WidgetManager));

            mDeviceInfo.EventManager.GetEvent<GuiShared.Events.HotLinkRequestEvent>()
                .Subscribe(OnHotLinkRequestEvent, ThreadOption.UIThread, true);

            if (HardwareInterface is PortalHardware hardware)
            {
                if (hardware?.HardwareLayer != null)
                {
                    if (hardware.HardwareLayer.SwitchReadInterface != null)
                    {
                        // Door and beam edges, and therefore access logs, pictures and LCD
                        // updates, all come through this event.
                        hardware.HardwareLayer.SwitchReadInterface.SwitchStatesReportedEvent += OnSwitchStatesReported;
                    }

                    // Badge-driven unlock requests are only accepted when a portal hardware layer
                    // exists.
                    mDeviceInfo.EventManager.GetEvent<GuiShared.Events.FrontDoorUnlockRequestEvent>().Subscribe(OnUnlockFrontDoorRequested, true);
                }
            }

            if (mDeviceInfo.DeviceParameters.SecurityCamerasEnabled)
            {
                // Cameras are enabled, so pictures are taken on door open, door close, login
                // start, and a broken beam when no one is logged in.
                mCameraTriggerEvents = PortalImageTriggerEvents.DoorOpened
                    | PortalImageTriggerEvents.DoorClosed
                    | PortalImageTriggerEvents.LoginStart
                    | PortalImageTriggerEvents.BrokenLightBeamNoSession;
            }
            else
            {
                mCameraTriggerEvents = PortalImageTriggerEvents.None;
            }

            return StateManagerStates.Idle;
        }

        /// <summary>
        /// The portal-specific handler gets the first chance at the init error, and the base
        /// handling runs only when it reports that it did not handle it.
        /// </summary>
        public override void HandleInitializeError(ConditionInfo result,
            List<ConditionInfo> additionalConditions,
            bool isLogInAttempt,
            Action<ConditionCodes> resultCallback)
        {
            if (!InitErrorHandlerPortal.HandleHardwareInitError((PortalHardware)HardwareInterface,
                    isLogInAttempt,
                    resultCallback))
            {
                base.HandleInitializeError(result, additionalConditions, isLogInAttempt, resultCallback);
            }
        }

        /// <summary>
        /// Refuses a new terminal session while the last reported switch state shows the front door
        /// open, and plays the busy sound with a close-door prompt. Otherwise it allows a login
        /// only from Idle or WaitingForFrontDoorClose.
        /// </summary>
        protected override bool AllowStateChangeToLoggingIn(StateManagerStates currentState)
        {
            if (mPreviousPortalSwitchStates.FrontDoorSwitchIsOpen)
            {
                Log.Write("Front door is still open, not starting terminal session");
                mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(
                    new SoundInfo(SoundFiles.Busy, GUIStrings.CloseDoor));
                return false;
            }
            return currentState == StateManagerStates.Idle || currentState == StateManagerStates.WaitingForFrontDoorClose;
        }

        /// <summary>
        /// Lists the states in which an attendant bypass can apply. A state missing from the switch
        /// throws NotImplementedException, so any new StateManagerStates value must be added here,
        /// in SupportsDiagnosticEntry and in HasExpectedDoorOpens.
        /// </summary>
        internal static bool StateSupportsAdminUnlockBypass(StateManagerStates currentState)
        {
            switch (currentState)
            {
                case StateManagerStates.Idle:
                case StateManagerStates.TerminalSessionActive:
                    return true;
                case StateManagerStates.InitializingHardware:
                case StateManagerStates.InitHardwareFailed:
                case StateManagerStates.LoggingIn:
                case StateManagerStates.ActiveSessionLoggingOut:
                case StateManagerStates.PermissionCheckFailedLogOut:
                case StateManagerStates.FatalErrorShuttingDown:
                case StateManagerStates.WaitingForFrontDoorClose:
                    return false;
                default:
                    throw new NotImplementedException(currentState.ToString());
            }
        }

        /// <summary>
        /// Ends the bypass window. It serves both as the timer callback and as a direct cancel. The
        /// log line appears only when the timer was still running, while Stop and clearing the
        /// eligible employee always happen.
        /// </summary>
        private void OnBypassActiveTimerExpired()
        {
            if (mBypassActiveTimer.Enabled)
            {
                Log.Write("Stopping unlock bypass timer");
            }
            mBypassActiveTimer.Stop();
            mBypassEligibleEmployee = null;
        }

        /// <summary>
        /// Runs the RFID leg of the login on the calling thread and starts the database leg in the
        /// background. Both report to CheckLogInGateEvent, and the base callback is invoked only
        /// after both have arrived.
        /// </summary>
        protected override void StartLogInProcess(WcfEmployee logInEmployee, Action<LogInCompleteData> callback)
        {
            // Marks the portal as busy with a login. The gate resets this to Inactive when both
            // legs are done, and the early tag-reader return below resets it as well.
            mInternalDoorState = PortalDoorState.TerminalSessionActive;
            if (mPreviousPortalSwitchStates.FrontDoorSwitchIsOpen)
            {
                Log.Write("Front door is still open, we shouldn't have allowed the state change!!! I guess we will let them in anyway...");
            }

            UpdateFrontDoorDisplays(LcdMessageTypes.CribBusy);

            PortalHardware hardware = HardwareInterface as PortalHardware;

            bool tagReaderAvailable = hardware.HardwareLayer?.TagReaderInterface != null;
            int userMessageTimeoutMs = 0;

            // Without a tag reader the login is reported as HardwareNotAvailable straight away, and
            // neither the database leg nor the gate is started.
            if (!tagReaderAvailable)
            {
                // Simulate the user abandoning the login request
                callback?.Invoke(new LogInCompleteData() { Result = ConditionCodes.HardwareNotAvailable });
                mInternalDoorState = PortalDoorState.Inactive;
                return;
            }
            // The overlay and both ReadTags calls share the reader's scan duration, so the
            // progress bar is sized to the blocking read.
            userMessageTimeoutMs = hardware.HardwareLayer.TagReaderInterface.MilliSecsToScan;

            // Hang up an overlay that basically says Scanning... but is really Rfid sync logic before presenting terminal UI
            ProgressBarOverlayVM scanningOverlay = new ProgressBarOverlayVM(GUIStrings.Scanning,
                null,
                mDeviceInfo,
                userMessageTimeoutMs);
            scanningOverlay.Launch();

            // Start a background task to handle the db component of validating the login
            new LogInStateManagerDb(mDeviceInfo, HardwareInterface).StartLogIn(logInEmployee,
                x => OnUserLogInLegCompleted(x, callback));
            // Recorded for the access-log entries that unlock and door events write later.
            mPendingEmployee = logInEmployee;

            // Meanwhile we need to kick off an rfid scan 
            // The caller will make sure we dont let the user get into the terminal until after they both complete. 
            RfidReadSet tagsRead;
            ConditionCodes rfidError = ConditionCodes.Success;
            try
            {
                // Read tags with the customized timeout delay
                tagsRead = hardware.HardwareLayer.TagReaderInterface.ReadTags(userMessageTimeoutMs);

                // Retry 1x after a null result 
                if (tagsRead == null)
                {
                    Log.Write(Log.Type.Error, "Initial tag read attempt returned null, retrying");
                    // Slightly redundant UI behavior
                    ProgressBarOverlayVM retryOverlay = new ProgressBarOverlayVM(GUIStrings.Error + ": " + GUIStrings.Retry + " " + GUIStrings.Scanning,
                        null,
                        mDeviceInfo,
                        userMessageTimeoutMs);
                    retryOverlay.Launch();

                    tagsRead = hardware.HardwareLayer.TagReaderInterface.ReadTags(userMessageTimeoutMs);
                    if (tagsRead == null)
                    {
                        Log.Write(Log.Type.Error, "Retry tag read attempt returned null, giving up");
                        rfidError = ConditionCodes.TagReadFailure;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Write(Log.Type.Error, $"Failed to read tags: {ex.Message}");
                tagsRead = null;
                rfidError = ConditionCodes.HardwareCommunicationsError;
            }

            // When no tags were read, the RFID leg never reports to the gate, so the login
            // callback is not invoked from here. The user goes through the error overlay, then the
            // restart warning, and then a please-wait task that ends any active session and
            // publishes a hard reinitialize request.
            if (tagsRead == null)
            {
                new ErrorMessageOverlayVM(new ConditionInfo(rfidError, ConditionLocations.UserControlPortalLogInLogIn_ReadTags),
                    mDeviceInfo,
                    () =>
                    {
                        new MessageOverlayVM(GUIStrings.Error + ": " + GUIStrings.SystemRestartWarning,
                            mDeviceInfo,
                            () =>
                            {
                                new PleaseWaitVM(() =>
                                {
                                    if (mDeviceInfo.IsEmployeeLoggedIn)
                                    {
                                        mDeviceInfo.EndSession(DateTime.UtcNow, false);
                                        // Gives EndSession 200 ms before the hard reinitialize
                                        // request is published.
                                        Thread.Sleep(200);
                                    }
                                    mDeviceInfo.EventManager.GetEvent<WindowReinitializeRequestEvent>().Publish(new ReinitCustomInfo() { IsHardReinit = true });
                                },
                                GUIStrings.PleaseWait,
                                mDeviceInfo,
                                ConditionLocations.PleaseWaitVM,
                                null,
                                null,
                                true).Launch();
                            })
                            .Launch();
                    }).Launch();
            }
            else
            {
                CheckLogInGateEvent(false, tagsRead == null, tagsRead, callback);
            }
        }

        /// <summary>
        /// Completes the database leg. The data is stored first so that whichever leg arrives last
        /// can pass it on. Only Success or AccountLockedInvalidLogins leave the login uncancelled,
        /// and any other result, or an earlier cancel, reports a cancelled leg.
        /// </summary>
        private void OnUserLogInLegCompleted(LogInCompleteData logInData, Action<LogInCompleteData> loginCompleteCallback)
        {
            mLogInCompletedData = logInData;
            if (!mLogInCancelled)
            {
                if (logInData.Result == ConditionCodes.Success ||
                    logInData.Result == ConditionCodes.AccountLockedInvalidLogins)
                {
                    CheckLogInGateEvent(true, false, null, loginCompleteCallback);
                    return;
                }
            }
            CheckLogInGateEvent(true, true, null, loginCompleteCallback);
        }

        /// <summary>
        /// Two-party gate. isLogInGate true is the database leg and false is the RFID leg. Under
        /// the lock each leg sets its own flag. When both are set, the flags reset and the callback
        /// receives either UIRequest, if either leg cancelled, or the stored database result.
        /// Example: RFID finishes first, so only its flag is set and it logs "Waiting". The
        /// database then reports Success, and the callback fires with that data.
        /// </summary>
        private void CheckLogInGateEvent(bool isLogInGate, bool isLogInCancelled, RfidReadSet tagsRead, Action<LogInCompleteData> logInCompleteCallback)
        {
            lock (mLogInGateLockObject)
            {
                mLogInCancelled |= isLogInCancelled;
                if (isLogInGate)
                {
                    mLogInGateComplete = true;
                }
                else
                {
                    // Take a picture as we enter the proper login flow.
                    // The [Rfid scan leg of the] Login starts whenever the user taps the card - before they scan their own rfid card
                    // Note: this is sort of a hack because it turns out we cant initialize the camera while we are showing the rfid scanning messages (the UI thread blocks)
                    if (mCameraTriggerEvents.HasFlag(PortalImageTriggerEvents.LoginStart))
                    {
                        TakePicture(PortalImageTriggerEvents.LoginStart);
                    }

                    mRfidScanGateComplete = true;
                    // Kept for OnDeviceLogInCompleted, which passes these tags to the session view
                    // model.
                    mLogInInitialTagsRead = tagsRead;
                }

                if (mLogInGateComplete && mRfidScanGateComplete)
                {
                    // The flags and the cancel state are reset before the callback runs, so the
                    // next login starts with a clean gate.
                    mLogInGateComplete = false;
                    mRfidScanGateComplete = false;
                    mInternalDoorState = PortalDoorState.Inactive;
                    if (mLogInCancelled)
                    {
                        mLogInCancelled = false;
                        Log.Write("Login to start session was cancelled");
                        logInCompleteCallback?.Invoke(new LogInCompleteData() { Result = ConditionCodes.UIRequest });
                    }
                    else
                    {
                        logInCompleteCallback?.Invoke(mLogInCompletedData);
                    }
                }
                else
                {
                    Log.Write($"Waiting to login, gate complete status: Login {mLogInGateComplete}, Rfidscan: {mRfidScanGateComplete}");
                }
            }
        }

        /// <summary>
        /// Opens the portal session view model on a background task with the tags from the RFID
        /// leg. The login-start camera flag also decides whether the session gets a picture
        /// callback.
        /// </summary>
        protected override void OnDeviceLogInCompleted(LogInCompleteData loginResult)
        {
            // Move the prepared device UI to the selected window panel
            WidgetManager.IsSelected = false;

            Action<PortalImageTriggerEvents> imageCallback = mCameraTriggerEvents.HasFlag(PortalImageTriggerEvents.LoginStart) ?
                TakePicture : (Action<PortalImageTriggerEvents>)null;

            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.PortalMainWindowStateManager_OnLogInConfirmedSubscriber,
                mDeviceInfo,
                () =>
                {
                    new PortalSessionManagerVM(mDeviceInfo,
                        mDeviceInfo.HardwareLayer.HardwareInterface,
                        mLogInInitialTagsRead,
                        OnTerminalSessionCompleted,
                        imageCallback)
                        .Launch();
                },
                null);
        }

        /// <summary>
        /// Called by the session view model when it finishes. It restores the widget panel, drops
        /// the login tags, and records whether logout should unlock the door before the logout
        /// state is requested, since StartLogOutProcess reads that flag.
        /// </summary>
        private void OnTerminalSessionCompleted(bool unlockFrontDoor)
        {
            WidgetManager.IsSelected = true;
            mLogInInitialTagsRead = null;

            mUnlockDoorAtLogout = unlockFrontDoor;
            RequestStateChange(StateManagerStates.ActiveSessionLoggingOut);
        }

        /// <summary>
        /// Records the scanning employee before the state request, because the bypass checks in
        /// EnterDeviceReservedMode compare against mLastScannedEmployee. The pending employee
        /// changes only if the state change is accepted.
        /// </summary>
        private void OnUnlockFrontDoorRequested(WcfEmployee employee)
        {
            Log.Write("Front door unlock requested by " + employee.DisplayName);
            mLastScannedEmployee = employee;
            if (RequestStateChange(StateManagerStates.WaitingForFrontDoorClose))
            {
                mPendingEmployee = employee;
            }
        }

        /// <summary>
        /// Decides whether an unlock request moves the device into a reserved state. The result is
        /// true only when leaving a logout, or when UnlockForRequest finds hardware that supports
        /// login. The branches are checked in order: logout, active bypass by the same employee,
        /// Idle, then everything else.
        /// </summary>
        protected override bool EnterDeviceReservedMode(StateManagerStates currentState)
        {
            // We are either restarted after a finished user task or our admin attendant bypass time has expired
            bool willChange = false;

            // Performs the unlock. When a bypass is active, the attendant-bypass access log is
            // written before OnBypassActiveTimerExpired clears mBypassEligibleEmployee, because
            // the log needs that id. The bypass is always ended, whether or not it was used.
            void UnlockForRequest()
            {
                if (HardwareInterface?.SupportsLogin ?? false)
                {
                    if (mBypassActiveTimer.Enabled)
                    {
                        mDeviceInfo.SaveEventLogToDatabase(AccessLogBuilder.UnlockWithAttendantBypass(mDeviceInfo.EventInfo, DateTime.UtcNow, mBypassEligibleEmployee.Id));
                    }
                    mInternalDoorState = PortalDoorState.WaitingForHardwareResponse;
                    willChange = true;
                    OnBypassActiveTimerExpired();

                    // Start to unlock the front door
                    UnlockDoor(result =>
                    {
                        // On success the LCD and andon show access granted. On failure the device
                        // returns to Idle so the portal stays available for login.
                        if (result.Condition == ConditionCodes.Success)
                        {
                            UpdateFrontDoorDisplays(LcdMessageTypes.AccessGranted);
                        }
                        else
                        {
                            // Something went wrong, don't leave the portal unavailable for login
                            RequestStateChange(StateManagerStates.Idle);
                        }
                    }, true);
                }
                else
                {
                    Log.Write($"Ignoring unlock request since hardware {(HardwareInterface == null ? "unavailable" : "does not support login")}");
                    mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(
                        new SoundInfo(SoundFiles.Error));
                }
            }

            if (currentState == StateManagerStates.ActiveSessionLoggingOut)
            {
                willChange = true;
            }
            else if (mBypassActiveTimer.Enabled 
                && mBypassEligibleEmployee?.Id == mLastScannedEmployee.Id
                && StateSupportsAdminUnlockBypass(currentState))
            {
                UnlockForRequest();
            }
            else if (currentState == StateManagerStates.Idle)
            {
                // In Idle, a blocked light beam refuses the unlock, plays the nag sound and tries
                // to open a bypass window for the scanning employee. Example: the first scan is
                // refused and starts the 10 second timer, and a second scan by the same employee
                // within that time takes the bypass branch above.
                if (mPreviousPortalSwitchStates?.LightBeamSwitchIsBroken ?? false)
                {
                    Log.Write("Ignoring unlock request since light beam switch is broken");
                    mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(
                        new SoundInfo(SoundFiles.NagTakeToolFromDrawerBeforeClosing));
                    AttempBypassUnlock();
                }
                else
                {
                    UnlockForRequest();
                }
            }
            else
            {
                Log.Write($"Ignoring unlock request since current state is {currentState}");
                mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(
                    new SoundInfo(SoundFiles.ButtonPress));
                // Outside Idle, a bypass window can still be opened in states that allow it, which
                // here means TerminalSessionActive.
                if (StateSupportsAdminUnlockBypass(currentState))
                {
                    AttempBypassUnlock();
                }
            }

            return willChange;
        }

        /// <summary>
        /// Opens a 10 second bypass window when the last scanned employee holds PortalCategory2 at
        /// this device's location. If the check fails, any running window is cancelled. With no
        /// scanned employee it does nothing.
        /// </summary>
        private void AttempBypassUnlock()
        {
            if (mLastScannedEmployee != null)
            {
                using (DbConnection connection = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
                {
                    connection.Open();
                    if (new LocationTreeDb(connection).PermissionCheck(mLastScannedEmployee.Id,
                        mDeviceInfo.DeviceLocation.Id,
                        Permissions.PortalCategory2))
                    {
                        Log.Write($"Starting unlock bypass timer for {UNLOCK_BYPASS_TIMER_SECONDS} seconds");
                        // Permission granted for the bypass
                        mBypassEligibleEmployee = mLastScannedEmployee;
                        mBypassActiveTimer?.Start();
                        mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(
                            new SoundInfo(SoundFiles.RfidReadConfirmTagFound));
                    }
                    else
                    {
                        OnBypassActiveTimerExpired();
                    }
                }
            }
        }

        /// <summary>
        /// Sends the open-lock command when a portal door controller exists. The outcome arrives in
        /// OnHardwareUnlockResult, possibly on the serial thread. Without a door control interface,
        /// nothing is sent and the callback is not called.
        /// </summary>
        private void UnlockDoor(Action<ConditionInfo> callback, bool isFrontDoorAccessRequest)
        {
            if ((HardwareInterface is PortalHardware hardware) && (hardware.HardwareLayer.DoorControlInterface != null))
            {
                mInternalDoorState = PortalDoorState.WaitingForHardwareResponse;
                // Note: before communicating with hardware, but after checking to make sure hardware is available.
                mLockEnergized = true;
                hardware.HardwareLayer.DoorControlInterface.SendCommandToDevice(
                    new OpenDoorLockCommand(x => OnHardwareUnlockResult(x, callback, isFrontDoorAccessRequest)));
            }
        }

        /// <summary>
        /// This is the callback that gets triggered when the OpenLock command returns from the serial interface / exception handler.
        /// Want to start momentarily energizing the lock to unlock it. Also log the telemetrics of this.
        /// We could be on the serial interface thread at this point.
        /// </summary>
        private void OnHardwareUnlockResult(ConditionInfo result, Action<ConditionInfo> callback, bool isFrontDoorAccessRequest)
        {
            // If we were able to unlock the door?
            if (result.Condition == ConditionCodes.Success)
            {
                // Restarting the timer on every successful unlock means the lock window always
                // ends 10 s after the most recent unlock.
                mInternalDoorState = PortalDoorState.WaitingForLockTimeout;

                // Stop and restart the energized timer since its possible a second behavior happens while the lock is energized.
                // Every lock unlock command restarts the timer
                mLockEnergizedTimer.Start();
                if (isFrontDoorAccessRequest)
                {
                    mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Unlocked));
                }
                mDeviceInfo.SaveEventLogToDatabase(
                    AccessLogBuilder.UnlockedStarted(mDeviceInfo.EventInfo, null, mPendingEmployee?.Id));
            }
            else
            {
                // On failure the energize state and pending employee are rolled back, and the
                // error LCD and sound are shown. The caller's callback still runs below with the
                // failing result.
                mInternalDoorState = PortalDoorState.Inactive;
                // Failed to unlock. Hardware controller won't engage the lock, but lets return the door to its previous state
                Log.Write($"Hardware failed to unlock, result {result}");
                mLockEnergizedTimer.Stop();
                mLockEnergized = false;
                mPendingEmployee = null;

                UpdateFrontDoorDisplays(LcdMessageTypes.Error);
                mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.Error));
            }

            if (callback != null)
            {
                callback(result);
            }
        }

        /// <summary>
        /// Called when the lock energize timer expires.
        /// Records the end of the unlock and returns to idle if we were waiting on the lock.
        /// </summary>
        private void OnLockEnergizedTimerExpired()
        {
            // Clears the pending employee after logging the unlock end. Door open and close
            // entries logged after this point carry no employee id.
            Log.Write("Lock solenoid energized timer expired.");

            mLockEnergized = false;
            mDeviceInfo.SaveEventLogToDatabase(
                AccessLogBuilder.UnlockedCompleted(mDeviceInfo.EventInfo, null, mPendingEmployee?.Id));
            mPendingEmployee = null;
            if (mInternalDoorState == PortalDoorState.WaitingForLockTimeout)
            {
                // Returns to Idle only for a pure lock unlock. If a login has already changed
                // mInternalDoorState, the state is left alone.
                RequestStateChange(StateManagerStates.Idle);
            }
        }

        /// <summary>
        /// When the session asked to unlock at logout and a door controller exists, the result
        /// decides the next state: WaitingForFrontDoorClose on success, Idle otherwise. Without an
        /// unlock, it reports Success and Idle right away.
        /// </summary>
        protected override void StartLogOutProcess(Action<ConditionCodes, StateManagerStates, DateTime> callback)
        {
            if (mUnlockDoorAtLogout && (HardwareInterface is PortalHardware hardware) && (hardware.HardwareLayer.DoorControlInterface != null))
            {
                UnlockDoor((result) => callback?.Invoke(result.Condition,
                    result.Condition == ConditionCodes.Success ? StateManagerStates.WaitingForFrontDoorClose : StateManagerStates.Idle,
                    DateTime.UtcNow),
                    false);
            }
            else
            {
                callback?.Invoke(ConditionCodes.Success, StateManagerStates.Idle, DateTime.UtcNow);
            }
        }

        /// <summary>
        /// States that allow entry to diagnostics. Unlike the bypass list, this also allows
        /// WaitingForFrontDoorClose. An unlisted state throws.
        /// </summary>
        internal static bool SupportsDiagnosticEntry(StateManagerStates currentState)
        {
            switch (currentState)
            {
                case StateManagerStates.Idle:
                case StateManagerStates.TerminalSessionActive:
                case StateManagerStates.WaitingForFrontDoorClose:
                    return true;
                case StateManagerStates.InitializingHardware:
                case StateManagerStates.InitHardwareFailed:
                case StateManagerStates.LoggingIn:
                case StateManagerStates.ActiveSessionLoggingOut:
                case StateManagerStates.PermissionCheckFailedLogOut:
                case StateManagerStates.FatalErrorShuttingDown:
                    return false;
                default:
                    throw new NotImplementedException(currentState.ToString());
            }
        }

        protected override bool SupportsDiagnosticsImmediateStart(StateManagerStates currentState)
        {
            return SupportsDiagnosticEntry(currentState);
        }

        /// <summary>
        /// Delayed diagnostic start is never offered and never triggers a logout.
        /// </summary>
        protected override bool SupportsDiagnosticsDelayedStart(StateManagerStates currentState, out bool triggerLogout)
        {
            triggerLogout = false;
            return false;
        }

        /// <summary>
        /// On entering Idle, a clear beam shows the idle message. A blocked beam, or no switch
        /// history at all, shows busy unless the LCD is already showing an error.
        /// </summary>
        protected override void OnCurrentStateChanged(StateManagerStates newState, StateManagerStates oldState)
        {
            // When transition back into Idle state check for the light beam failure and update the lcd accordingly
            if (newState == StateManagerStates.Idle)
            {
                if (!(mPreviousPortalSwitchStates?.LightBeamSwitchIsBroken ?? true))
                {
                    UpdateFrontDoorDisplays(LcdMessageTypes.Idle);
                }
                else
                {
                    // Update the Lcd message to the busy message if we are not in an error state
                    if (mLastLcdMessageDisplayed != LcdMessageTypes.Error)
                    {
                        UpdateFrontDoorDisplays(LcdMessageTypes.CribBusy);
                    }
                }
            }
        }

        /// <summary>
        /// Message kinds for the front-door LCD and andon light. Each value must be handled in both
        /// CreateLcdMessage and UpdateAndonDisplay, or those throw.
        /// </summary>
        public enum LcdMessageTypes
        {
            Idle = 0,
            AccessGranted = 1,
            CribBusy = 2,
            Error = 3
        }

        private enum PortalDoorState
        {
            Inactive = 0,
            WaitingForHardwareResponse = 1,
            WaitingForLockTimeout = 2,
            TerminalSessionActive = 3
        }

        /// <summary>
        /// Sends the message to the LCD and sets the andon light. If hardware init did not succeed,
        /// or its result is unknown, the message is forced to Error before it is recorded in
        /// mLastLcdMessageDisplayed.
        /// </summary>
        private void UpdateFrontDoorDisplays(LcdMessageTypes messageType)
        {
            void UpdateLcdMessage()
            {
                if ((HardwareInterface is PortalHardware portalHwInterface) && (portalHwInterface.HardwareLayer.DoorControlInterface != null))
                {
                    portalHwInterface.HardwareLayer.DoorControlInterface
                        .SendCommandToDevice(new SetLcdTextCommand(CreateLcdMessage(messageType), true, false, false, null));
                }
            }

            // The mapping is: Idle and AccessGranted turn the light on without blinking, while
            // CribBusy and Error turn it off with blinking enabled. A failure from the andon
            // hardware is logged, not rethrown.
            void UpdateAndonDisplay()
            {
                // Exception Handling for HW Specific behavior calls for exceptions here
                try
                {
                    bool andonLightOn, andonLightBlinking;
                    switch (messageType)
                    {
                        // Green Solid
                        case LcdMessageTypes.Idle:
                        case LcdMessageTypes.AccessGranted:
                            andonLightOn = true;
                            andonLightBlinking = false;
                            break;
                        // Yellow/Orange Solid
                        case LcdMessageTypes.CribBusy:
                        case LcdMessageTypes.Error:
                            andonLightOn = false;
                            andonLightBlinking = true;
                            break;
                        default:
                            throw new NotImplementedException(messageType.ToString());
                    }
                    if ((HardwareInterface is PortalHardware portalHwInterface) && (portalHwInterface.HardwareLayer.AndonInterface != null))
                    {
                        portalHwInterface.HardwareLayer.AndonInterface.SetAndonLightState(andonLightOn, andonLightBlinking);
                    }
                }
                catch (Exception ex)
                {
                    Log.Write(Log.Type.Error, $"Failed to set Andon light state: {ex.Message}");
                }
            }

            // Override message types if initialized in an invalid state
            if (HardwareInterface?.InitializeResult?.Condition != ConditionCodes.Success)
            {
                messageType = LcdMessageTypes.Error;
            }
            mLastLcdMessageDisplayed = messageType;
            UpdateLcdMessage();
            UpdateAndonDisplay();
        }

        private string CreateLcdMessage(LcdMessageTypes messageType)
        {
            switch (messageType)
            {
                case LcdMessageTypes.Idle:
                    return string.Format("{0,-20}" + "{1,-20}" + "{2,-20}" + "{3,-20}",
                        mBrandedTitleString,
                        GUIStrings.Portal_LCD_Idle_Line2,
                        GUIStrings.Portal_LCD_Idle_Line3,
                        GUIStrings.Portal_LCD_Idle_Line4);
                case LcdMessageTypes.AccessGranted:
                    return string.Format("{0,-20}" + "{1,-20}" + "{2,-20}" + "{3,-20}",
                        mBrandedTitleString,
                        GUIStrings.Portal_LCD_OpenPrompt_Line2,
                        GUIStrings.Portal_LCD_OpenPrompt_Line3,
                        GUIStrings.Portal_LCD_OpenPrompt_Line4);
                case LcdMessageTypes.CribBusy:
                    return string.Format("{0,-20}" + "{1,-20}" + "{2,-20}" + "{3,-20}",
                        mBrandedTitleString,
                        GUIStrings.Portal_LCD_Busy_Line2,
                        GUIStrings.Portal_LCD_Busy_Line3,
                        GUIStrings.Portal_LCD_Busy_Line4);
                case LcdMessageTypes.Error:
                    return string.Format("{0,-20}" + "{1,-20}" + "{2,-20}" + "{3,-20}",
                        mBrandedTitleString,
                        GUIStrings.Portal_LCD_Error_Line2,
                        GUIStrings.Portal_LCD_Error_Line3,
                        GUIStrings.Portal_LCD_Error_Line4);
                default:
                    throw new NotImplementedException(messageType.ToString());
            }
        }

        /// <summary>
        /// Registers an image-ready callback that carries the trigger with it. The picture is
        /// handled later in OnImageReady. Exceptions are routed to the display handler.
        /// </summary>
        private void TakePicture(PortalImageTriggerEvents triggerEvent)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.PortalStateManager_TakePicture,
                mDeviceInfo,
                () =>
                {
                    if (HardwareInterface is PortalHardware hw && hw.HardwareLayer.WebCameraInterface != null)
                    {
                        hw.HardwareLayer.WebCameraInterface.SetImageReadyCallback(x => OnImageReady(x, triggerEvent));
                    }
                },
                null);
        }

        /// <summary>
        /// Saves the image and writes the security-image log entry on a background task. Both use
        /// the same timestamp trimmed to seconds, so the file and the log entry match. A null image
        /// is only logged as a warning.
        /// </summary>
        private void OnImageReady(BitmapSource img, PortalImageTriggerEvents triggerEvent)
        {
            if (img != null)
            {
                ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                {
                    string triggerEventString = imageTitleTypeConverter.ConvertToString(null, System.Globalization.CultureInfo.CurrentUICulture, triggerEvent);
                    DateTime takenTime = DateTimeTrimmer.TrimToSeconds(DateTime.UtcNow);
                    PortalImageSaver.SaveImage(img, mDeviceInfo, takenTime, 75, triggerEventString, true);
                    mDeviceInfo.SaveEventLogToDatabase(AccessLogBuilder.SecurityImageTaken(mDeviceInfo.EventInfo, takenTime, triggerEvent, triggerEventString));
                });
            }
            else
            {
                Log.Write(Log.Type.Warning, "Null security camera image returned");
            }
        }

        /// <summary>
        /// States in which a door open is expected from a software unlock. Opens in any other
        /// listed state are logged as spontaneous unlocks. An unlisted state throws.
        /// </summary>
        internal static bool HasExpectedDoorOpens(StateManagerStates currentState)
        {
            switch (currentState)
            {
                case StateManagerStates.ActiveSessionLoggingOut:
                case StateManagerStates.WaitingForFrontDoorClose:
                    return true;
                case StateManagerStates.Idle:
                case StateManagerStates.InitializingHardware:
                case StateManagerStates.InitHardwareFailed:
                case StateManagerStates.LoggingIn:
                case StateManagerStates.TerminalSessionActive:
                case StateManagerStates.PermissionCheckFailedLogOut:
                case StateManagerStates.FatalErrorShuttingDown:
                    return false;
                default:
                    throw new NotImplementedException(currentState.ToString());
            }
        }

        /// <summary>
        /// Does nothing during a fatal shutdown. Otherwise it optionally takes a picture and logs
        /// either a door start for the pending employee or a spontaneous unlock.
        /// </summary>
        private void OnFrontDoorOpened()
        {
            if (CurrentState == StateManagerStates.FatalErrorShuttingDown) return;
            if (mCameraTriggerEvents.HasFlag(PortalImageTriggerEvents.DoorOpened))
            {
                TakePicture(PortalImageTriggerEvents.DoorOpened);
            }

            // Determine whether this open event was caused by software or a user taking control of the portal without using their id card
            if (HasExpectedDoorOpens(CurrentState))
            {
                mDeviceInfo.SaveEventLogToDatabase(AccessLogBuilder.DoorStarted(mDeviceInfo.EventInfo, null, mPendingEmployee?.Id));
            }
            else
            {
                mDeviceInfo.SaveEventLogToDatabase(AccessLogBuilder.UnlockedStartedSpontaneous(mDeviceInfo.EventInfo, null));
            }
        }

        /// <summary>
        /// Ignored during a fatal shutdown. The door-completed log uses the pending employee, which
        /// is null once the energize timer has expired.
        /// </summary>
        private void OnFrontDoorClosed()
        {
            if (CurrentState == StateManagerStates.FatalErrorShuttingDown) return;

            if (mCameraTriggerEvents.HasFlag(PortalImageTriggerEvents.DoorClosed))
            {
                TakePicture(PortalImageTriggerEvents.DoorClosed);
            }

            // Record the telemetric
            mDeviceInfo.SaveEventLogToDatabase(
                AccessLogBuilder.DoorCompleted(mDeviceInfo.EventInfo, null, mPendingEmployee?.Id));
        }

        /// <summary>
        /// Replaces only an idle LCD message with busy, so an error or access-granted message
        /// stays. A picture is taken only when no employee is logged in.
        /// </summary>
        private void OnLightBeamBlocked()
        {
            if (mLastLcdMessageDisplayed == LcdMessageTypes.Idle)
            {
                // Update the Lcd message to indicate the portal not ready to start a new session
                UpdateFrontDoorDisplays(LcdMessageTypes.CribBusy);
            }

            // Ensure we are not showing the user the logout overlay as their action could have triggered the light beam
            if (mCameraTriggerEvents.HasFlag(PortalImageTriggerEvents.BrokenLightBeamNoSession) && !mDeviceInfo.IsEmployeeLoggedIn)
            {
                TakePicture(PortalImageTriggerEvents.BrokenLightBeamNoSession);
            }
        }

        /// <summary>
        /// Restores the idle message only while in Idle. In other states the display is left as it
        /// is.
        /// </summary>
        private void OnLightBeamUnblocked()
        {
            if (CurrentState == StateManagerStates.Idle)
            {
                // Update the Lcd message to indicate the portal is Idle and ready to start a new session
                UpdateFrontDoorDisplays(LcdMessageTypes.Idle);
            }
        }

        /// <summary>
        /// Edge-detects the door switch and the light beam separately. Example: the previous report
        /// was door closed and beam clear, and the new one is door open and beam clear, so only
        /// OnFrontDoorOpened runs. The report is stored afterwards in every case.
        /// </summary>
        private void OnSwitchStatesReported(PortalSwitchStates switchStates)
        {
            // first time flowthrough
            if (mPreviousPortalSwitchStates != null)
            {
                // The null check above skips edge detection when there is no earlier report to
                // compare against, but the new report is still stored below.
                if(switchStates.FrontDoorSwitchIsOpen != mPreviousPortalSwitchStates.FrontDoorSwitchIsOpen)
                {
                    if (switchStates.FrontDoorSwitchIsOpen)
                    {
                        Log.Write("Front door OPENED");
                        OnFrontDoorOpened();
                    }
                    else
                    {
                        Log.Write("Front door CLOSED");
                        OnFrontDoorClosed();
                    }
                }

                if(switchStates.LightBeamSwitchIsBroken != mPreviousPortalSwitchStates.LightBeamSwitchIsBroken)
                {
                    if(switchStates.LightBeamSwitchIsBroken)
                    {
                        Log.Write("Light beam BLOCKED");
                        OnLightBeamBlocked();
                    }
                    else
                    {
                        Log.Write("Light beam CLEAR");
                        OnLightBeamUnblocked();
                    }
                }
            }

            // Maintain state history
            mPreviousPortalSwitchStates = switchStates;
        }

        /// <summary>
        /// Both are set in OnInitHardwareResultSpecific and are null until then. The hotlink
        /// handler checks WidgetManager for null.
        /// </summary>
        public DeviceStatusVM DeviceStatus { get; private set; }
        public WidgetManagerVM WidgetManager { get; private set; }

        

        // Admin Panel hotlinks to the dashboard via path navigation
        private void OnHotLinkRequestEvent(HotLinkNavigationInfo target)
        {
            // Only dashboard-tab hotlinks are handled. After navigating, every open overlay is
            // hard-cancelled so the dashboard can be seen.
            if (target.Type == HotLinkTargetTypes.DashboardTab && WidgetManager != null)
            {
                WidgetManager.ExecuteHotLink(target);
                mDeviceInfo.CloseAllOverlays(
                    OverlayFinishTypes.HardCancel);
            }
        }

        /// <summary>
        /// Explicit interface members that forward to the base class's connection state and menu
        /// command.
        /// </summary>
        bool IPortalStateManager.IsConnectedToService => IsConnectedToService;

        ICommand IPortalStateManager.MenuCommand => MenuCommand;
    }
}
