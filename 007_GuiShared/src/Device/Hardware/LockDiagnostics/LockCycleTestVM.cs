/*
 * Runs an open-ended lock endurance test: read the sensor, drive the lock to the opposite state,
 * pause, poll again, and repeat until stopped. Hardware calls finish through callbacks, so control
 * runs Start, initial read, move, pause timer, poll, move, and so on, with shared state guarded by
 * mLockObject. mCommandInFlight and mStopRequested defer a Stop pressed during a hardware call
 * until its callback runs. A failed move is retried once after two seconds. A second consecutive
 * failure starts a 20-minute cooldown and flags the device as locked down until a move succeeds.
 */
using GuiShared.ViewModels;
using GuiShared.Device.Hardware.EmbeddedDisplay;
using Common;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Input;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace GuiShared.Device.Hardware.LockDiagnostics
{
    public class LockCycleTestVM : AbstractStandardDeviceOverlayBaseVM
    {
        /// <summary>
        /// 600000 ms is ten minutes, the upper bound for both pause settings. Doubled, it gives the
        /// 1200000 ms (20-minute) cooldown after two failed moves.
        /// </summary>
        const int MAX_PAUSE_DELAY_MILLISECS = 600000;
        private readonly IDeviceInfoBase mDeviceInfo;
        private readonly Action<Action<ConditionCodes, bool?>> mGetIsLockedStateFunction;
        private readonly Action<bool, Action<ConditionCodes>> mMoveLockWithCallbackFunction;
        private EmbeddedDisplayController mEmbeddedDisplayController;
        private Common.Timers.OneShotTimer mPauseTimer;

        private string mCurrentState = "";

        public LockCycleTestVM(IDeviceInfoBase deviceInfo, Action<Action<ConditionCodes, bool?>> getIsLockedStateFunction, Action<bool, Action<ConditionCodes>> moveLockWithCallbackFunction, Action<OverlayFinishTypes> closedCallback)
            : base("Lock Cycle Diagnostics" , deviceInfo, HelpMenuKey.Undefined, onFinishedCallback: closedCallback)
        {
            mGetIsLockedStateFunction = getIsLockedStateFunction;
            mMoveLockWithCallbackFunction = moveLockWithCallbackFunction;
            mDeviceInfo = deviceInfo;
            // Field initializers run before the constructor body, so the timer is built with the
            // 2000 ms post-unlock default; every Start call below passes its own interval anyway.
            mPauseTimer = new Common.Timers.OneShotTimer(OnPauseTimerElapsed, mPostUnLockDelayMillisecs);

            // Start is gated on TestActive being false and Stop on it being true, so only one of
            // the two is usable at a time.
            StartCommand = Info.CommandFactory.Create(x => StartCommandExecute(), this, x => x.TestActive, x => !x, ConditionLocations.LockCycleTestStart, HandlerType.DisplayOverlay_Background, writeToLog: true);
            StopCommand = Info.CommandFactory.Create(x => StopCommandExecute(), this, x => x.TestActive, x => x, ConditionLocations.LockCycleTestStop, HandlerType.DisplayOverlay_Background, writeToLog: true);
        }

        public override void Activate()
        {
            if (Info.EmbeddedDisplay != null)
            {
                // The embedded display only shows a notice that the test needs a monitor and
                // keyboard, with Cancel as its close command.
                mEmbeddedDisplayController = new EmbeddedDisplayController(Info, CancelCommand,
                    "Lock cycle test requires attached monitor and keyboard");
            }
            base.Activate();
        }

        protected override void OnFinished()
        {
            // Stops and disposes the pause timer and the display controller when the overlay
            // finishes, nulling both so this cleanup runs only once.
            if (mPauseTimer != null)
            {
                mPauseTimer.Stop();
                mPauseTimer.Dispose();
                mPauseTimer = null;
            }

            if (mEmbeddedDisplayController != null)
            {
                mEmbeddedDisplayController?.Dispose();
                mEmbeddedDisplayController = null;
            }

            base.OnFinished();
        }

        /// <summary>
        /// Cancel uses the same gate as Start, so the overlay cannot be closed through it while a
        /// test is running.
        /// </summary>
        protected override ICommand CancelCommandCreate(ConditionLocations defaultLocation, bool defaultWriteToFile, Action defaultExecute, bool defaultCanExecute) =>
            Info.CommandFactory.Create(x => defaultExecute?.Invoke(), this, x => x.TestActive, x => !x, defaultLocation, HandlerType.DisplayOverlay_Background, writeToLog: true);

        public ICommand StartCommand { get; }
        public ICommand StopCommand { get; }

        public string CurrentState
        {
            get { return mCurrentState; }
            set { mCurrentState = value; OnPropertyChanged(nameof(CurrentState)); }
        }

        private int mPostLockDelayMillisecs = 2000;
        public int PostLockDelayMillisecs
        {
            get { return mPostLockDelayMillisecs; }
            // Values outside 1 to 600000 ms are ignored without a change notification, so the
            // previous delay stays in effect.
            set { if(value > 0 && value <= MAX_PAUSE_DELAY_MILLISECS) { mPostLockDelayMillisecs = value; OnPropertyChanged(nameof(PostLockDelayMillisecs)); } }
        }

        private int mPostUnLockDelayMillisecs = 2000;
        public int PostUnLockDelayMillisecs
        {
            get { return mPostUnLockDelayMillisecs; }
            set { if (value > 0 && value <= MAX_PAUSE_DELAY_MILLISECS) { mPostUnLockDelayMillisecs = value; OnPropertyChanged(nameof(PostUnLockDelayMillisecs)); } }
        }

        private int mCycleCount;
        public int CycleCount
        {
            get { return mCycleCount; }
            set { mCycleCount = value; OnPropertyChanged(nameof(CycleCount)); }
        }

        private int mSingleFailureCount;
        public int SingleFailureCount
        {
            get { return mSingleFailureCount; }
            set { mSingleFailureCount = value; OnPropertyChanged(nameof(SingleFailureCount)); }
        }

        private int mCoolDownFailureCount;
        public int CoolDownFailureCount
        {
            get { return mCoolDownFailureCount; }
            set { mCoolDownFailureCount = value; OnPropertyChanged(nameof(CoolDownFailureCount)); }
        }

        private int mRolloverFailureCount;
        public int RolloverFailureCount
        {
            get { return mRolloverFailureCount; }
            set { mRolloverFailureCount = value; OnPropertyChanged(nameof(RolloverFailureCount)); }
        }

        private int mPollingFailureCount;
        public int PollingFailureCount
        {
            get { return mPollingFailureCount; }
            set { mPollingFailureCount = value; OnPropertyChanged(nameof(PollingFailureCount)); }
        }

        private bool mTestActive;
        public bool TestActive
        {
            get { return mTestActive; }
            set { mTestActive = value; OnPropertyChanged(nameof(TestActive)); }
        }

        private string mElapsedTime = "";
        public string ElapsedTime
        {
            get { return mElapsedTime; }
            set { mElapsedTime = value; OnPropertyChanged(nameof(ElapsedTime)); }
        }

        private string mStartTimeDisplay = "";
        public string StartTimeDisplay
        {
            get { return mStartTimeDisplay; }
            set { mStartTimeDisplay = value; OnPropertyChanged(nameof(StartTimeDisplay)); }
        }

        private string mStopTimeDisplay = "";
        public string StopTimeDisplay
        {
            get { return mStopTimeDisplay; }
            set { mStopTimeDisplay = value; OnPropertyChanged(nameof(StopTimeDisplay)); }
        }

        private readonly object mLockObject = new object();
        // indicates that a command was sent to hardware and no response (including a timeout) have been taken yet
        // don't to additional hardware commands until the response is processed
        private volatile bool mCommandInFlight;
        /// <summary>
        /// Distinguishes a first move failure from a second one in a row; only a successful move
        /// resets it.
        /// </summary>
        private bool mLastCommandFailed;

        // an extended pause is one after a command has failed twice in a row, a 20-minute pause
        private bool mExtendedPauseActive;

        // stop request means that the stop button was pressed while a command was in flight, we don't know the result of the command
        // wait until the current command completes to avoid test crash, then respond to mStopRequested
        private volatile bool mStopRequested;

        private void StartCommandExecute()
        {
            lock (mLockObject)
            {
                TestActive = true;
                // Set before the sensor read, so a Stop pressed while it is pending is deferred.
                mCommandInFlight = true;
                mGetIsLockedStateFunction.Invoke(OnGetSensorStateInitialResult);
            }
        }


        /// <summary>
        /// Expected lock position. It flips after each successful move and is overwritten by the
        /// sensor reading when a poll disagrees.
        /// </summary>
        private bool mCurrentStateIsLocked;

        private DateTime mStartTime;

        private void OnGetSensorStateInitialResult(ConditionCodes result, bool? isLocked)
        {
            // A Stop pressed while the sensor read was pending takes effect here.
            if (mStopRequested)
            {
                StopTest(string.Empty);
                return;
            }

            // write the initial sensor, start timer, and begin cycling
            if (result == ConditionCodes.Success && isLocked.HasValue)
            {
                // Elapsed time is measured from local Now, while the start and stop displays show
                // UtcNow text.
                mStartTime = DateTime.Now;
                StartTimeDisplay = DateTime.UtcNow.ToString();
                StopTimeDisplay = "";
                ElapsedTime = "";

                CycleCount = 0;
                SingleFailureCount = 0;
                CoolDownFailureCount = 0;
                RolloverFailureCount = 0;
                PollingFailureCount = 0;

                // Counters and flags are reset only after the pending-stop check above. Clearing
                // mStopRequested earlier would drop a Stop pressed during the initial read.
                mConsecutivePollingFailures = 0;
                mLastCommandFailed = false;
                mExtendedPauseActive = false;
                mStopRequested = false;

                mCommandInFlight = true;

                // isLocked is known to have a value here, so the first move goes to the opposite
                // of the sensed state.
                mCurrentStateIsLocked = isLocked.GetValueOrDefault();


                mMoveLockWithCallbackFunction.Invoke(!mCurrentStateIsLocked, OnLockMoveResult);
            }
            else
            {
                // A failed or indeterminate initial read ends the test at once and tells the user
                // the sensor state is unknown.
                StopTest("Bad sensor state");
                new MessageOverlayVM("Cannot start with unknown sensor state", Info).Launch();
            }
        }


        private void StopCommandExecute()
        {
            lock (mLockObject)
            {
                // is a stop is requested during a command, don't know what state the hardware is in, wait for command to complete and overlay to close
                if (mCommandInFlight)
                {
                    mStopRequested = true;
                    return;
                }

                StopTest(string.Empty);
            }
        }

        private void OnLockMoveResult(ConditionCodes result)
        {
            lock (mLockObject)
            {
                // Only a move result clears the in-flight flag. It stays set from the pause
                // timer's poll, through any poll retries, to the move that follows.
                mCommandInFlight = false;
                // Every move result counts as a cycle, failures included, and every second one is
                // logged; counts 2, 4 and 6 each write a log line.
                CycleCount++;
                ElapsedTime = (DateTime.Now - mStartTime).ToString(@"d\:h\:mm\:ss");

                if (CycleCount % 2 == 0)
                {
                    WriteCycleTestInfoToLog();
                }


                if (mStopRequested)
                {
                    StopTest(string.Empty);
                    return;
                }

                if (result == ConditionCodes.Success)
                {
                    // success, reset lock command failure state
                    mLastCommandFailed = false;


                    if (mExtendedPauseActive)
                    {
                        // Leaving a cooldown clears the locked-down device status that the second
                        // failure set.
                        SetToolStatusToIndicateTestState(false);
                    }
                    mExtendedPauseActive = false;

                    // The expected state flips only on success, and the next pause uses the delay
                    // for the new position. After a failure the expectation stays, so the next
                    // poll and move retry the same direction.
                    mCurrentStateIsLocked = !mCurrentStateIsLocked;
                    mPauseTimer.Start(mCurrentStateIsLocked ? PostLockDelayMillisecs : PostUnLockDelayMillisecs);
                    CurrentState = mCurrentStateIsLocked ? GUIStrings.Locked : GUIStrings.Unlocked;
                }
                else
                {
                    if (mLastCommandFailed)
                    {
                        // failed twice in a row, trigger a cooldown timer and extend status
                        Log.Write($"Lock move failed twice, trying extended pause: {result}");

                        if (!mExtendedPauseActive)
                        {
                            SetToolStatusToIndicateTestState(true);
                        }
                        mExtendedPauseActive = true;

                        CoolDownFailureCount++;
                        // Twice the maximum pause, 2 × 600000 = 1200000 ms, matches the 20 minutes
                        // in the status text. Because mLastCommandFailed stays set until a
                        // success, each further failure after a cooldown starts another cooldown.
                        mPauseTimer.Start(MAX_PAUSE_DELAY_MILLISECS * 2);
                        CurrentState = GUIStrings.Failed + " : " + GUIStrings.Retry + " after 20 min cooldown";
                    }
                    else
                    {
                        // first failure, enqueue a retry after a short delay
                        Log.Write($"Lock move failed, retrying 1 time: {result}");

                        mLastCommandFailed = true;
                        SingleFailureCount++;
                        // The retry still goes through the timer, a fresh poll and then a move,
                        // rather than resending directly.
                        mPauseTimer.Start(2000);
                        CurrentState = GUIStrings.Failed + " : " + GUIStrings.Retry + " 1";
                    }
                }
            }
        }

        /// <summary>
        /// Clears TestActive, which re-enables Start and Cancel. It also stops the timer, clears
        /// any pending stop, logs the totals and removes the locked-down status.
        /// </summary>
        private void StopTest(string newStatus)
        {
            StopTimeDisplay = DateTime.UtcNow.ToString();
            CurrentState = newStatus;
            mPauseTimer.Stop();
            TestActive = false;
            mStopRequested = false;

            WriteCycleTestInfoToLog();
            SetToolStatusToIndicateTestState(false);
        }

        private void SetToolStatusToIndicateTestState(bool isInCoolDown)
        {
            // Sets the DeviceLockedDown status for the device's tool id while in cooldown, and
            // removes it otherwise.
            DeviceStatusHelper.UpdateDeviceStatusState(
                            currentStateShouldHaveStatus: isInCoolDown, 
                            statusType: ToolStatuses.DeviceLockedDown, 
                            info: mDeviceInfo, 
                            deviceToolId: mDeviceInfo.Device.ToolId.Value,
                            logCurrentEmployee: true);
        }

        private void WriteCycleTestInfoToLog()
        {
            Log.Write($"Lock cycle info: {CurrentState}; {nameof(CycleCount)}:{CycleCount}; {nameof(SingleFailureCount)}: {SingleFailureCount}; {nameof(CoolDownFailureCount)}: {CoolDownFailureCount}; {nameof(ElapsedTime)}: {ElapsedTime} ");
        }

        // indicates consecutive polling failures, if polling fails a number of times in a row then the test should fail
        private int mConsecutivePollingFailures;

        private void OnPauseTimerElapsed()
        {
            lock (mLockObject)
            {
                // If a stop is requested, stop when the current pause ends
                if (mStopRequested)
                {
                    StopTest(string.Empty);
                    return;
                }

                // Marks the poll as in flight so that a Stop arriving meanwhile is handled in this
                // poll's callback.
                mCommandInFlight = true;
                mGetIsLockedStateFunction.Invoke(OnGetLockStateResultDuringTest);
            }
        }

        private void OnGetLockStateResultDuringTest(ConditionCodes result, bool? isLocked)
        {
            lock (mLockObject)
            {
                // If a stop is requested, stop
                if (mStopRequested)
                {
                    StopTest(string.Empty);
                    return;
                }

                if (result != ConditionCodes.Success)
                {
                    Log.Write($"Get lock status failed: {result}");
                    PollingFailureCount++;
                    mConsecutivePollingFailures++;
                    // The test stops on the sixth consecutive failure; each earlier failure
                    // retries the poll immediately, with no delay.
                    if (mConsecutivePollingFailures > 5)
                    {
                        StopTest("ERROR: consecutive polling failures");
                        return;
                    }

                    // retry the command
                    mGetIsLockedStateFunction.Invoke(OnGetLockStateResultDuringTest);

                    return;
                }
                // A successful poll resets the consecutive count, while PollingFailureCount keeps
                // the running total.
                mConsecutivePollingFailures = 0;

                // if the state does not match, assume a rollover and use the reported state
                if (isLocked != mCurrentStateIsLocked)
                {
                    Log.Write($"Expected locked state = {mCurrentStateIsLocked}, actual = {isLocked}, suspected rollover");
                    RolloverFailureCount++;
                    // A null reading also counts as a rollover above, because a lifted != against
                    // null is true, but the expected state is kept.
                    if (isLocked.HasValue)
                    {
                        mCurrentStateIsLocked = isLocked.Value;
                    }
                }


                // The label names the move about to happen: an expected locked state means
                // unlocking comes next.
                CurrentState = mCurrentStateIsLocked ? GUIStrings.Unlocking : GUIStrings.Locking;
                mMoveLockWithCallbackFunction.Invoke(!mCurrentStateIsLocked, OnLockMoveResult);
            }
        }
    }
}
