/*
 * Runs a lock board diagnostics overlay. The user can step the lock and unlock delay times, save
 * them to the device parameters database, send them to the hardware, request lock or unlock moves,
 * and run a cycle test. Hardware traffic forms one chain. DetermineNextCommand picks one action by
 * priority and sends one command, and the response handler for that command calls
 * DetermineNextCommand again. When nothing is pending, it sends another lock-state query. User
 * actions only set pending fields that the next turn of the chain consumes. The constructor
 * publishes Diagnostics operating mode, and OnFinished publishes Normal again after the audio
 * timer and embedded display controller are disposed.
 */
using System;
using System.Data.Common;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Linq.Expressions;
using Common.Timers;
using Database;
using Database.Update;
using static GuiShared.Events;
using GuiShared.Device.Hardware.Commands;
using GuiShared.Device.Hardware.EmbeddedDisplay;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace GuiShared.Device.Hardware.LockDiagnostics
{
    public class LockBoardLockDiagnosticsVM : AbstractStandardDeviceOverlayBaseVM
    {
        /// <summary>
        /// Replaced with Locked or Unlocked once a successful lock-state response sets
        /// LockStateIsLocked.
        /// </summary>
        private string mStatus = GUIStrings.NotAvailable;
        /// <summary>
        /// Step applied by each increase or decrease command; the CanExecute predicates test the
        /// value one step ahead.
        /// </summary>
        private const int DELAY_TIME_CHANGE_INCREMENT = 500;
        /// <summary>
        /// Tick period for mAudioRefreshTimer; each tick requests one locked or unlocked sound
        /// while audio feedback is on.
        /// </summary>
        private const int AUDIO_INTERVAL_MILLISECONDS = 2000;

        private PeriodicTimer mAudioRefreshTimer;

        /// <summary>
        /// Selects Unlock or Lock as the condition location when the set-state response arrives.
        /// </summary>
        private bool mLastCommandWasUnlock;
        /// <summary>
        /// When true, lock moves are built as SetSystemModeCommand with the maintenance locked or
        /// unlocked mode; otherwise they are built as MoveBoxLockCommand.
        /// </summary>
        private readonly bool mUseSetSystemModeCommandsToMoveLock;
        /// <summary>
        /// Fixed in the constructor from whether a lock interface was given; it gates queueing lock
        /// moves and launching the cycle test.
        /// </summary>
        private readonly bool mLockInterfaceAvailable;
        private int mLockDelayTime;
        private int mUnlockDelayTime;

        /// <summary>
        /// IsChanged means edits are not yet saved to the database. UnsentChanges means values are
        /// not yet acknowledged by the hardware.
        /// </summary>
        private bool mIsChanged;
        private bool mUnsentChanges;
        /// <summary>
        /// True from queueing a lock or unlock until its response arrives; it disables the lock,
        /// unlock and cycle-test commands.
        /// </summary>
        private bool mLockStateCommandInProcess;
        private bool mLockStateIsLocked;
        private ConditionInfo mStatusInfo;
        private bool mIsStatusError;
        private bool mAudioFeedbackIsEnabled;
        /// <summary>
        /// Set by LaunchCycleTestCommand, acted on by DetermineNextCommand, and cleared when the
        /// cycle test overlay closes.
        /// </summary>
        private bool mCycleTestActive;

        private readonly IHardwareCommandExecuter mLockInterface;
        private readonly IDeviceInfoBase mDeviceInfo;
        /// <summary>
        /// Invoked with null after the overlay finishes.
        /// </summary>
        private readonly Action<object> mCallback;

        /// <summary>
        /// Created in Activate only when the device has an embedded display, and disposed on close.
        /// </summary>
        private EDC_LockBoardLockDiagnosticsVM mEmbeddedDisplayController;

        #region commands
        public ICommand LockDelayIncreaseCommand { get; }
        public ICommand LockDelayDecreaseCommand { get; }
        public ICommand UnlockDelayIncreaseCommand { get; }
        public ICommand UnlockDelayDecreaseCommand { get; }
        public ICommand SaveCommand { get; }
        public ICommand ClearCommand { get; }
        public ICommand SendUnlockRequestCommand { get; }
        public ICommand SendLockRequestCommand { get; }
        public ICommand ToggleAudioFeedbackCommand { get; }
        public ICommand LaunchCycleTestCommand { get; }
        #endregion

        #region props

        public int LockDelayTime
        {
            get { return mLockDelayTime; }
            set
            {
                mLockDelayTime = value;
                OnPropertyChanged("LockDelayTime");
            }
        }

        public int UnlockDelayTime
        {
            get { return mUnlockDelayTime; }
            set
            {
                mUnlockDelayTime = value;
                OnPropertyChanged("UnlockDelayTime");
            }
        }

        public override bool IsChanged
        {
            get { return mIsChanged; }
            set
            {
                if (mIsChanged != value)
                {
                    mIsChanged = value;
                    OnPropertyChanged("IsChanged");
                }
            }
        }

        public bool UnsentChanges
        {
            get { return mUnsentChanges; }
            set
            {
                mUnsentChanges = value;
                OnPropertyChanged("UnsentChanges");
            }
        }

        public bool LockStateCommandInProcess
        {
            get { return mLockStateCommandInProcess; }
            set
            {
                mLockStateCommandInProcess = value;
                OnPropertyChanged("LockStateCommandInProcess");
                // The lock, unlock and cycle-test commands depend on this flag, so their
                // CanExecute is refreshed.
                Info.CommandFactory.RefreshCommandCanExecute();
            }
        }

        public bool LockStateIsLocked
        {
            get { return mLockStateIsLocked; }
            set
            {
                mLockStateIsLocked = value;
                // Status text follows the lock state and overwrites whatever was shown before.
                Status = mLockStateIsLocked ? GUIStrings.Locked : GUIStrings.Unlocked;
                OnPropertyChanged("LockStateIsLocked");
            }
        }

        public string Status
        {
            get { return mStatus; }
            set
            {
                mStatus = value;
                OnPropertyChanged("Status");
            }
        }

        public ConditionInfo StatusInfo
        {
            get { return mStatusInfo; }
            set
            {
                mStatusInfo = value;
                OnPropertyChanged("StatusInfo");
                // StatusDevInfo is derived from StatusInfo, so bindings are told that it changed
                // too.
                OnPropertyChanged("StatusDevInfo");
            }
        }

        /// <summary>
        /// Null while no status info has been set.
        /// </summary>
        public string StatusDevInfo => mStatusInfo?.DevInfo();

        public bool IsStatusError
        {
            get { return mIsStatusError; }
            set
            {
                mIsStatusError = value;
                OnPropertyChanged("IsStatusError");
            }
        }

        public bool AudioFeedbackIsEnabled
        {
            get { return mAudioFeedbackIsEnabled; }
            set
            {
                mAudioFeedbackIsEnabled = value;
                OnPropertyChanged("AudioFeedbackIsEnabled");
                // Starting the timer makes OnAudioRefreshTimerElapsed run every
                // AUDIO_INTERVAL_MILLISECONDS; stopping it silences the feedback.
                if (value)
                {
                    mAudioRefreshTimer.Start();
                }
                else
                {
                    mAudioRefreshTimer.Stop();
                }
            }
        }

        /// <summary>
        /// DetermineNextCommand raises a change for this property when it handles a queued lock
        /// move, so the timestamp refreshes.
        /// </summary>
        public string Footer => Info.IdAndTimeStamp();

        #endregion

        #region Helpers

        /// <summary>
        /// CanExecute has already checked the stepped value against DelayIsValid. For example,
        /// 32500 + 500 = 33000 exceeds 32767, so the increase is refused.
        /// </summary>
        private void LockDelayIncreaseCommandExecute()
        {
            LockDelayTime += DELAY_TIME_CHANGE_INCREMENT;
            IsChanged = true;
            UnsentChanges = true;
        }

        /// <summary>
        /// Accepts 100 through Int16.MaxValue (32767) inclusive. For example, decreasing from 600
        /// gives 100, which is allowed, but decreasing from 500 gives 0, which is refused.
        /// </summary>
        private static bool DelayIsValid(int delay)
        {
            return (delay <= Int16.MaxValue) && (delay >= 100);
        }

        private void UnlockDelayIncreaseCommandExecute()
        {
            UnlockDelayTime += DELAY_TIME_CHANGE_INCREMENT;
            IsChanged = true;
            UnsentChanges = true;
        }

        private void LockDelayDecreaseCommandExecute()
        {
            LockDelayTime -= DELAY_TIME_CHANGE_INCREMENT;
            IsChanged = true;
            UnsentChanges = true;
        }

        private void UnlockDelayDecreaseCommandExecute()
        {
            UnlockDelayTime -= DELAY_TIME_CHANGE_INCREMENT;
            IsChanged = true;
            UnsentChanges = true;
        }

        /// <summary>
        /// Writes both delays to the database and the device parameters, then flags a delay send
        /// that DetermineNextCommand performs on its next turn. On an exception, IsChanged stays
        /// true, no send is queued, and a software exception status is shown.
        /// </summary>
        private void SaveCommandExecute()
        {
            try
            {
                SaveDelayTimes();
                mIsPendingSendDelayCommand = true;
                IsChanged = false;
                // Save and Clear read IsChanged for CanExecute, so they are refreshed explicitly.
                Info.CommandFactory.RefreshCommandCanExecute();
            }
            catch (Exception ex)
            {
                Common.Log.Write(ex);
                StatusInfo = new ConditionInfo(ConditionCodes.SoftwareException, ConditionLocations.LockController, null);
                // A status error combined with a pending close makes DetermineNextCommand close at
                // once.
                IsStatusError = true;
            }
        }

        /// <summary>
        /// Restores the last saved values. UnsentChanges is set true so DetermineNextCommand sends
        /// these values ahead of the next queued lock move.
        /// </summary>
        private void ClearCommandExecute()
        {
            ReloadDelayTimes();
            UnsentChanges = true;
            IsChanged = false;
        }
        
        /// <summary>
        /// Only sets the flag; the test overlay opens on DetermineNextCommand's next turn, after
        /// any command in flight has answered.
        /// </summary>
        private void LaunchCycleTestCommandExecute()
        {
            mCycleTestActive = true;
        }

        /// <summary>
        /// Sends directly through the interface rather than SendCommandToHardware, so
        /// mLastCommandSent is untouched and the response does not re-enter DetermineNextCommand.
        /// </summary>
        private void GetSensorStateForCycleTest(Action<ConditionCodes, bool?> callback)
        {
            // The lambda's third argument is ignored.
            mLockInterface.SendCommandToDevice(new GetLockStateCommand((x, y, z) => OnGetSensorStateForCycleTestResponse(x, y, callback)));
        }

        /// <summary>
        /// A null finalCallback means the response is dropped.
        /// </summary>
        private void OnGetSensorStateForCycleTestResponse(CommandResults result, bool lockStateIsLocked, Action<ConditionCodes, bool?> finalCallback)
        {
            if (finalCallback != null)
            {
                finalCallback.Invoke(TranslateCommandResultToConditionCode(result), lockStateIsLocked);
            }
        }

        /// <summary>
        /// Builds the move the same way as normal lock moves, following
        /// mUseSetSystemModeCommandsToMoveLock.
        /// </summary>
        private void MoveLockForCycleTest(bool isLocking, Action<ConditionCodes> callback)
        { 
            mLockInterface.SendCommandToDevice(GetCommandToMoveLock(isLocking, (r) => OnMoveLockForCycleTestResponse(r, callback)));
        }

        private void OnMoveLockForCycleTestResponse(CommandResults result, Action<ConditionCodes> callback)
        {
            callback.Invoke(TranslateCommandResultToConditionCode(result));
        }

        /// <summary>
        /// Used only by the cycle test callbacks. CommandResults.Success maps to Success, so the test can check for
        /// failure against Success.
        /// </summary>
        private ConditionCodes TranslateCommandResultToConditionCode(CommandResults result)
        {
            // Unlike CreateFailure, Error maps to MotorError rather than CommunicationError, and
            // Timeout maps to MotorTimeout.
            switch (result)
            {
                case CommandResults.Success:
                    return ConditionCodes.Success;
                case CommandResults.Timeout:
                    return ConditionCodes.MotorTimeout;
                case CommandResults.LockFailure:
                    return ConditionCodes.LockingError;
                case CommandResults.Error:
                case CommandResults.FatalError:
                    return ConditionCodes.MotorError;
                default:
                    return ConditionCodes.UnknownError;
            }
        }


        /// <summary>
        /// Clearing the flag before re-entering the chain resumes normal polling; left set, the
        /// chain would launch the test again.
        /// </summary>
        private void OnCycleTestClosed(OverlayFinishTypes finishType)
        {
            mCycleTestActive = false;
            DetermineNextCommand();
        }

        private void SendUnlockRequestCommandExecute()
        {
            QueueSystemModeToHardware(true);
        }

        private void SendLockRequestCommandExecute()
        {
            QueueSystemModeToHardware(false);
        }

        /// <summary>
        /// Only records the request; DetermineNextCommand sends it later. Without a lock interface
        /// nothing is queued and LockStateCommandInProcess stays false.
        /// </summary>
        private void QueueSystemModeToHardware(bool unlock)
        {
            if (mLockInterfaceAvailable)
            {
                mLastCommandWasUnlock = unlock;
                LockStateCommandInProcess = true;
                // isLocking is the inverse of unlock, so an unlock request builds a move with
                // isLocking false.
                mPendingSetStateCommand = GetCommandToMoveLock(!unlock, OnSetSystemModeCommandResponse); 
            }
        }

        /// <summary>
        /// For example, isLocking true with system-mode commands gives
        /// SetSystemModeCommand(MaintenanceLocked, callback).
        /// </summary>
        private IHardwareCommandProvider GetCommandToMoveLock(bool isLocking, Action<CommandResults> callback)
        {
            if (mUseSetSystemModeCommandsToMoveLock)
            {
                return new SetSystemModeCommand(isLocking ? SystemModes.MaintenanceLocked : SystemModes.MaintenanceUnlocked, callback);
            }
            else
            {
                return new MoveBoxLockCommand(isLocking, callback);
            }
        }

        /// <summary>
        /// With unsaved edits the user is asked through a dialog. Otherwise a close is only
        /// flagged, and DetermineNextCommand performs it once the current command's response
        /// returns.
        /// </summary>
        protected override void CancelCommandExecute()
        {
            Common.Log.Write("User input");
            if (IsChanged)
            {
                new DialogUnsavedChangesVM(Info, OnCancelResponse).Launch();
            }
            else
            {
                mIsPendingClose = true;
            }
        }

        /// <summary>
        /// Null means the user backed out and the overlay stays open. True saves and false reverts;
        /// in both cases a close is flagged. After a save, the pending delay send outranks the
        /// close in DetermineNextCommand.
        /// </summary>
        private void OnCancelResponse(bool? toSave)
        {
            if (toSave == null)
            {
                Common.Log.Write("User canceled close");
                return;
            }

            if ((bool)toSave)
            {
                SaveCommandExecute();
            }
            else
            {
                ClearCommandExecute();
            }

            mIsPendingClose = true;
        }

        private void ToggleAudioFeedbackCommandExecute()
        {
            AudioFeedbackIsEnabled = !AudioFeedbackIsEnabled;
            Common.Log.Write($"User input: {nameof(AudioFeedbackIsEnabled)} set to {AudioFeedbackIsEnabled}");
        }
        #endregion

        /// <summary>
        /// Reads the in-memory DeviceParameters, not the database.
        /// </summary>
        private void ReloadDelayTimes()
        {
            LockDelayTime = mDeviceInfo.DeviceParameters.LockDelayCount;
            UnlockDelayTime = mDeviceInfo.DeviceParameters.UnlockDelayCount;
        }

        /// <summary>
        /// The in-memory parameters change only after both database writes succeed; if either write
        /// throws, they keep their old values.
        /// </summary>
        private void SaveDelayTimes()
        {
            Common.Log.Write("Saving delay times to database");
            using (var con = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
            {
                con.Open();
                var updateSql = new DeviceParametersDb(con);

                Common.Log.Write($"Saving {nameof(LockDelayTime)} of {LockDelayTime} to database");
                updateSql.UpdateSingleParameter(ParameterNamesDevice.LockDelayCount, null, null, LockDelayTime);

                Common.Log.Write($"Saving {nameof(UnlockDelayTime)} of {UnlockDelayTime} to database");
                updateSql.UpdateSingleParameter(ParameterNamesDevice.UnlockDelayCount, null,
                    null, UnlockDelayTime);
            }

            mDeviceInfo.DeviceParameters.LockDelayCount = LockDelayTime;
            mDeviceInfo.DeviceParameters.UnlockDelayCount = UnlockDelayTime;

            Common.Log.Write("Save succeeded");
        }

        /// <summary>
        /// Returns LockerPowerFailure when no lock interface is given and Success otherwise, both
        /// tagged with the lock controller and precondition locations.
        /// </summary>
        public static ConditionInfo PreConditionCheck(IHardwareCommandExecuter lockInterface)
        {
            if (lockInterface == null)
            {
                return new ConditionInfo(ConditionCodes.LockerPowerFailure, ConditionLocations.LockController | ConditionLocations.PreConAttempt, null);
            }

            return new ConditionInfo(ConditionCodes.Success,
                ConditionLocations.LockController | ConditionLocations.PreConAttempt, null);
        }

        /// <summary>
        /// Lock or unlock move queued by QueueSystemModeToHardware and taken once by
        /// DetermineNextCommand.
        /// </summary>
        private IHardwareCommandProvider mPendingSetStateCommand;

        public LockBoardLockDiagnosticsVM(IDeviceInfoBase info, IHardwareCommandExecuter lockInterface, string hardwareInfo, Action<object> callback, bool useSetSystemModeCommandToMoveLock = true) : base($"{GUIStrings.Diagnostics}: {GUIStrings.LockBoard}\n{hardwareInfo}", info, HelpMenuKey.Undefined, false, 0, false, false, true)
        {
            Common.Log.Write("Launching lock diagnostics");
            mCallback = callback;
            Info.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Diagnostics);
            mDeviceInfo = info;
            mLockInterface = lockInterface;
            mUseSetSystemModeCommandsToMoveLock = useSetSystemModeCommandToMoveLock;

            mLockInterfaceAvailable = mLockInterface != null;

            // Starting from the stored values means IsChanged and UnsentChanges both begin false.
            ReloadDelayTimes();

            // Each command is created with a property selector and a predicate over that
            // property's value; for Save and Clear, the predicate is the IsChanged value itself.
            SaveCommand = info.CommandFactory.Create<LockBoardLockDiagnosticsVM, bool>(x => SaveCommandExecute(), this, x => x.IsChanged, y => y, ConditionLocations.DelayUpdateSaveAttempt);
            ClearCommand = info.CommandFactory.Create<LockBoardLockDiagnosticsVM, bool>(x => ClearCommandExecute(), this, x => x.IsChanged, y => y, ConditionLocations.DelayUpdateClearAttempt);

            // Increase and decrease predicates test the delay one step ahead, so a step that would
            // leave 100..32767 is refused.
            UnlockDelayIncreaseCommand = info.CommandFactory.Create<LockBoardLockDiagnosticsVM, int>(x => UnlockDelayIncreaseCommandExecute(), this, x => x.UnlockDelayTime, y => DelayIsValid(y + DELAY_TIME_CHANGE_INCREMENT), ConditionLocations.UnlockDelayIncreaseAttempt);
            LockDelayIncreaseCommand = info.CommandFactory.Create<LockBoardLockDiagnosticsVM, int>(x => LockDelayIncreaseCommandExecute(), this, x => x.LockDelayTime, y => DelayIsValid(y + DELAY_TIME_CHANGE_INCREMENT), ConditionLocations.LockDelayIncreaseAttempt);

            UnlockDelayDecreaseCommand = info.CommandFactory.Create<LockBoardLockDiagnosticsVM, int>(x => UnlockDelayDecreaseCommandExecute(), this, x => x.UnlockDelayTime, y => DelayIsValid(y - DELAY_TIME_CHANGE_INCREMENT), ConditionLocations.UnlockDelayDecreaseAttempt);
            LockDelayDecreaseCommand = info.CommandFactory.Create<LockBoardLockDiagnosticsVM, int>(x => LockDelayDecreaseCommandExecute(), this, x => x.LockDelayTime, y => DelayIsValid(y - DELAY_TIME_CHANGE_INCREMENT), ConditionLocations.LockDelayDecreaseAttempt);

            // Lock, unlock and cycle-test commands take LockStateCommandInProcess with a predicate
            // that holds only while it is false.
            SendUnlockRequestCommand = info.CommandFactory.Create<LockBoardLockDiagnosticsVM, bool>(x => SendUnlockRequestCommandExecute(), this, x => x.LockStateCommandInProcess, y => y == false, ConditionLocations.SendUnlockAttempt);
            SendLockRequestCommand = info.CommandFactory.Create<LockBoardLockDiagnosticsVM, bool>(x => SendLockRequestCommandExecute(), this, x => x.LockStateCommandInProcess, y => y == false, ConditionLocations.SendLockAttempt);
            LaunchCycleTestCommand = info.CommandFactory.Create<LockBoardLockDiagnosticsVM, bool>(x => LaunchCycleTestCommandExecute(), this, x => x.LockStateCommandInProcess, y => y == false, ConditionLocations.SendLockAttempt);
            ToggleAudioFeedbackCommand = info.CommandFactory.Create(x => ToggleAudioFeedbackCommandExecute(), ConditionLocations.ToggleAudioFeedbackAttempt, canExecute: true);
            

            // AudioFeedbackIsEnabled starts false; the timer is started when feedback is toggled
            // on.
            mAudioRefreshTimer = new PeriodicTimer(OnAudioRefreshTimerElapsed, AUDIO_INTERVAL_MILLISECONDS);

            // Starts the command chain; with nothing pending, the first action is a lock-state
            // query.
            DetermineNextCommand();
        }

        public override void Activate()
        {
            if (mDeviceInfo.EmbeddedDisplay != null)
            {
                // Built before base.Activate runs.
                mEmbeddedDisplayController = new EDC_LockBoardLockDiagnosticsVM(mDeviceInfo, this);
            }
            base.Activate();
        }

        /// <summary>
        /// Publishes one sound request per tick: one sound file when locked and another when
        /// unlocked.
        /// </summary>
        private void OnAudioRefreshTimerElapsed()
        {
            if (AudioFeedbackIsEnabled)
            {
                if (LockStateIsLocked)
                {
                    Info.EventManager.GetEvent<SoundRequestEvent>()
                        .Publish(new SoundInfo(SoundFiles.PauseChangeover, "Locked",
                            SoundInfo.PlayOptions.Once));
                }
                else
                {
                    Info.EventManager.GetEvent<SoundRequestEvent>()
                        .Publish(new SoundInfo(SoundFiles.ChangeCycle, "Unlocked",
                            SoundInfo.PlayOptions.Once));
                }
            }
        }

        /// <summary>
        /// Priority order: status error with pending close, cycle test, pending delay send, pending
        /// lock move, pending close, then the lock-state query. Each sending branch re-enters here
        /// through its response handler, so the chain has one command outstanding at a time.
        /// Launching the cycle test pauses the chain until OnCycleTestClosed calls back in.
        /// </summary>
        private void DetermineNextCommand()
        {
            // Blocks the calling thread 250 ms before every step, which also paces the lock-state
            // polling.
            Thread.Sleep(250);

            // Closes at once and skips queued sends, warning if delay values were never
            // acknowledged by the hardware.
            if (IsStatusError && mIsPendingClose)
            {
                if (UnsentChanges)
                {
                    new MessageOverlayVM(GUIStrings.UnsavedChangesFailedWarning, Info).Launch();
                }
                Common.Log.Write(Common.Log.Type.Warning, "Closing window with status error");
                CloseWindow();
                return;
            }

            if (mCycleTestActive)
            {
                if (mLockInterfaceAvailable)
                {
                    new LockCycleTestVM(mDeviceInfo, GetSensorStateForCycleTest, MoveLockForCycleTest, OnCycleTestClosed)
                        .Launch();
                }
                else
                {
                    // Without a lock interface the test is dropped and the chain runs again
                    // immediately.
                    mCycleTestActive = false;
                    DetermineNextCommand();
                }
                
            }
            else if (mIsPendingSendDelayCommand)
            {
                // Cleared before sending so the response's re-entry does not send again.
                mIsPendingSendDelayCommand = false;
                SendDelayTimesToHardware();
            }
            else if (mPendingSetStateCommand != null)
            {
                // Delay values go first and the move stays queued for a later turn. If the delay
                // response is not Success, UnsentChanges stays true and the delay send repeats
                // before the move.
                if (UnsentChanges)
                {
                    SendDelayTimesToHardware();
                    OnPropertyChanged("Footer");
                    return;
                }
                // The field is cleared before sending so the response's re-entry does not resend
                // the move.
                var temp = mPendingSetStateCommand;
                mPendingSetStateCommand = null;
                OnPropertyChanged("Footer");
                SendCommandToHardware(temp);
            }
            else if (mIsPendingClose)
            {
                Common.Log.Write("Closing window");
                CloseWindow();
            }
            else
            {
                // Idle case: its response calls back here, so polling continues until something
                // else is queued.
                SendLockQueryRequest();
            }
        }

        private void CloseWindow()
        {
            // Disposes before OnFinished, which publishes Normal mode and invokes the owner's
            // callback.
            Dispose();
            OnFinished();
        }

        private void Dispose()
        {
            // Nulling each field after disposing makes a second call do nothing.
            if (mAudioRefreshTimer != null)
            {
                mAudioRefreshTimer.Dispose();
                mAudioRefreshTimer = null;
            }

            if (mEmbeddedDisplayController != null)
            {
                mEmbeddedDisplayController.Dispose();
                mEmbeddedDisplayController = null;
            }
        }

        private bool mIsPendingSendDelayCommand;
        private bool mIsPendingClose;

        /// <summary>
        /// Read by UpdateStatus for its log line, which prints the command and its response.
        /// </summary>
        private IHardwareCommandProvider mLastCommandSent;
        private void SendCommandToHardware(IHardwareCommandProvider command)
        {
            // Without an interface nothing is sent and no response arrives, so the chain stops
            // here.
            if (mLockInterface != null)
            {
                mLastCommandSent = command;
                mLockInterface.SendCommandToDevice(command);
            }
        }

        private void SendDelayTimesToHardware()
        {
            Common.Log.Write($"Sending UnlockDelayTime {UnlockDelayTime} and LockDelayTime {LockDelayTime} to hardware");
            // Argument order is unlock delay, then lock delay.
            SendCommandToHardware(new SetLockDelayCommand(UnlockDelayTime, LockDelayTime, OnSetLockDelayCommandResponse));
        }

        private void SendLockQueryRequest()
        {
            SendCommandToHardware(new GetLockStateCommand(OnLockStateCommandResponse));
        }

        /// <summary>
        /// Any callback passed with the response is invoked first. A failed query leaves
        /// LockStateIsLocked unchanged. Passing updateOnSuccess false means a successful poll never
        /// clears an earlier error status; only a successful lock move or delay send clears it.
        /// </summary>
        private void OnLockStateCommandResponse(CommandResults result, bool lockStateIsLocked, Action<CommandResults> callback)
        {
            callback?.Invoke(result);

            if (result == CommandResults.Success)
            {
                LockStateIsLocked = lockStateIsLocked;
            }

            UpdateStatus(result, ConditionLocations.LockMotorConnection, false);
            DetermineNextCommand();
        }

        /// <summary>
        /// Logs only failures, or every result when updateOnSuccess is true. Results not listed in
        /// the switch leave the status unchanged. For example, Timeout sets IsStatusError and a
        /// Timeout condition at operationAttempted.
        /// </summary>
        private void UpdateStatus(CommandResults result, ConditionLocations operationAttempted, bool updateOnSuccess = true)
        {

            if (updateOnSuccess || result != CommandResults.Success)
            {
                Common.Log.Write($"Command {mLastCommandSent.GetHardwareCommand()} result {result} ({mLastCommandSent.Response})");
            }


            switch (result)
            {
                case CommandResults.Success:
                    if (updateOnSuccess)
                    {
                        IsStatusError = false;
                        StatusInfo = new ConditionInfo(ConditionCodes.Success, operationAttempted, null);
                    }
                    break;
                case CommandResults.Timeout:
                    IsStatusError = true;
                    StatusInfo = new ConditionInfo(ConditionCodes.Timeout, operationAttempted, null);
                    break;
                case CommandResults.Error:
                case CommandResults.FatalError:
                case CommandResults.LockFailure:
                    IsStatusError = true;
                    StatusInfo = CreateFailure(result, operationAttempted);
                    break;
            }
        }

        /// <summary>
        /// Called only for LockFailure, Error and FatalError from UpdateStatus, so the default
        /// branch is not reached from there.
        /// </summary>
        private ConditionInfo CreateFailure(CommandResults result, ConditionLocations operationAttempted)
        {
            ConditionCodes cc;
            switch (result)
            {
                case CommandResults.LockFailure:
                    cc = ConditionCodes.LockingError;
                    break;
                case CommandResults.Error:
                    cc = ConditionCodes.CommunicationError;
                    break;
                case CommandResults.FatalError:
                    cc = ConditionCodes.FatalError;
                    break;
                default:
                    cc = ConditionCodes.UnknownError;
                    break;
            }

            return new ConditionInfo(cc, operationAttempted, null);

        }

        /// <summary>
        /// Clearing LockStateCommandInProcess after the status update re-enables the buttons; the
        /// displayed lock state changes only with the next lock-state query.
        /// </summary>
        private void OnSetSystemModeCommandResponse(CommandResults result)
        {
            UpdateStatus(result, mLastCommandWasUnlock ? ConditionLocations.Unlock : ConditionLocations.Lock);
            LockStateCommandInProcess = false;
            DetermineNextCommand();
        }

        /// <summary>
        /// On failure UnsentChanges stays true, so the delays are resent before the next queued
        /// lock move.
        /// </summary>
        private void OnSetLockDelayCommandResponse(CommandResults result)
        {
            UpdateStatus(result, ConditionLocations.LockDelayUpdate);
            if (result == CommandResults.Success)
            {
                UnsentChanges = false;
            }
            DetermineNextCommand();
        }

        /// <summary>
        /// Publishes Normal mode, finishes the base overlay, then notifies the owner with null.
        /// </summary>
        protected override void OnFinished()
        {
            Info.EventManager.GetEvent<ChangeDeviceOperatingModeEvent>().Publish(DeviceOperatingModes.Normal);
            base.OnFinished();
            mCallback?.Invoke(null);
        }
    }
}
