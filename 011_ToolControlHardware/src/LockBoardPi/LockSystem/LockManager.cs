/*
 * Runs a lock motor until a lock sensor reports the requested state, then reports the outcome
 * through a completion callback. Lock or Unlock powers the motor and arms a three-second timer.
 * When the sensor callback registered in the constructor sees the target, it keeps the motor
 * running for a set extra delay, stops it and checks the sensor again. If the sensor never
 * changes, the timer stops the motor and reports failure. Both paths share mRun, mIsLocking and
 * mCompletedCallback, and a sensor change with no active run is logged and reported as a
 * spontaneous lock or unlock.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Timers;
using ToolControlHardware.Communication.Commands;

namespace ToolControlHardware.LockBoardPi.LockSystem
{
    public class LockManager
    {
        private const string LOG_PREFIX = "LOCK";
        /// <summary>
        /// Target state of the current run: true when locking, false when unlocking.
        /// </summary>
        private bool mIsLocking;
        private readonly Func<bool> mIsLockedCallback;
        private Action<HardwareResponseCodes> mCompletedCallback;
        private readonly Action<bool> mDriveController;
        private readonly Action<bool> mSleepController;
        private readonly Action<bool> mPowerController;
        private readonly Action<Action> mPriorityDispatcher;
        private readonly Action mDiagnosticsLogger;
        /// <summary>
        /// Times each run from its start to the sensor change, and then times the extra delay after
        /// that change.
        /// </summary>
        private readonly Stopwatch sw;

        private bool mRun;
        public bool IsLocked { get; private set; }

        /// <summary>
        /// Extra milliseconds the motor keeps running after the sensor reaches the target.
        /// SetLockSwitchCountHandler sets these values.
        /// </summary>
        public int LockDelay_ms { get; set; }
        public int UnlockDelay_ms { get; set; }

        /// <summary>
        /// True for the first run and again after any timeout, so diagnostics are logged at the
        /// start of the next run.
        /// </summary>
        private bool mLogNextGoodRun = true;

        private readonly Action<ReportErrorStateErrors, byte[]> mReportError;
        /// <summary>
        /// Limits spontaneous-change reports from the sensor callback to one, until the next
        /// StartRun clears this flag.
        /// </summary>
        private bool mSpontaneousConditionSent;
        private Timer mTimeoutTimer;
        /// <summary>
        /// Set while LockSensorChanged is stopping the motor. A sensor event during that time takes
        /// the else path and is only logged.
        /// </summary>
        private bool mStoppingRun;

        public bool Run
        {
            get => mRun;
            set
            {
                // Starting switches power on, sleep off, then drive on, and stopping runs the same
                // steps in reverse. mRun changes only after all three calls return, so if one
                // throws the state stays the same and a retry repeats every call.
                if (mRun != value)
                {
                    if (value)
                    {
                        mPowerController.Invoke(true);
                        mSleepController.Invoke(false);
                        mDriveController.Invoke(true);
                    }
                    else
                    {
                        mDriveController.Invoke(false);
                        mSleepController.Invoke(true);
                        mPowerController.Invoke(false);
                    }

                    mRun = value;
                }
            }
        }

        public LockManager(Action<bool> driveController, Action<bool> sleepController, Action<bool> powerController, Func<bool> isLockedCallback, Action logDiagnosticsCallback, Action<ReportErrorStateErrors, byte[]> reportError, Action<Action<bool>> addLockSensorChangeCallback, Action<Action> priorityDispatcher)
        {
            sw = new Stopwatch();
            mIsLockedCallback = isLockedCallback;
            // The initial state is read from the sensor before the change callback is registered.
            IsLocked = mIsLockedCallback.Invoke();
            mDriveController = driveController;
            mSleepController = sleepController;
            mPowerController = powerController;
            mPriorityDispatcher = priorityDispatcher;
            mDiagnosticsLogger = logDiagnosticsCallback;
            mReportError = reportError;
            // System.Timers.Timer repeats by default, which is why its handler stops it first.
            mTimeoutTimer = new Timer { Interval = 3000 };
            mTimeoutTimer.Elapsed += OnTimeoutTimer_Elapsed;
            addLockSensorChangeCallback.Invoke(LockSensorChanged);
        }

        public void Dispose()
        {
            try
            {
                Run = false;
            }
            catch (Exception)
            {
                DisplayLogHelper.Add(LOG_PREFIX, "Dispose failed to stop run", "-");
                try
                {
                    Run = false;
                }
                catch (Exception)
                {
                    DisplayLogHelper.Add(LOG_PREFIX, "Dispose failed to stop run 2nd time", "-");
                }
            }

            sw.Stop();
            if (mTimeoutTimer != null)
            {
                mTimeoutTimer.Stop();
                mTimeoutTimer.Elapsed -= OnTimeoutTimer_Elapsed;
                mTimeoutTimer.Dispose();
                mTimeoutTimer = null;
            }
        }

        public void Unlock(Action<HardwareResponseCodes> callback)
        {
            StartRun(false, callback);
        }

        public void Lock(Action<HardwareResponseCodes> callback)
        {
            StartRun(true, callback);
        }

        private void StartRun(bool isLocking, Action<HardwareResponseCodes> callback)
        {
            // A second request during a run gets Busy and does not replace the pending callback.
            if (Run)
            {
                DisplayLogHelper.Add(LOG_PREFIX, "Lock already running", "-");
                callback?.Invoke(HardwareResponseCodes.Busy);
            }
            else
            {
                mSpontaneousConditionSent = false;
                mIsLocking = isLocking;
                // When the box is already in the target state, this reports Success without
                // running the motor or starting the timer.
                if (mIsLocking == IsLocked)
                {
                    callback?.Invoke(HardwareResponseCodes.Success);
                }
                else
                {
                    try
                    {
                        mCompletedCallback = callback;
                        sw.Restart();
                        Run = true;

                        if (mLogNextGoodRun)
                        {
                            try
                            {
                                DisplayLogHelper.Add(LOG_PREFIX, "Trying to get good lock run reference", "-");
                                mDiagnosticsLogger?.Invoke();
                            }
                            catch (Exception)
                            {
                                DisplayLogHelper.Add(LOG_PREFIX, "Failure to log diagnostics", "-");
                            }
                            finally
                            {
                                mLogNextGoodRun = false;
                            }
                        }

                        // The timer starts only after the motor is running. If starting throws, no
                        // timeout is armed and the caller gets LockFailure or UnlockFailed at
                        // once.
                        mTimeoutTimer.Start();
                    }
                    catch (Exception e)
                    {
                        var response = mIsLocking ? HardwareResponseCodes.LockFailure : HardwareResponseCodes.UnlockFailed;
                        DisplayLogHelper.Add(LOG_PREFIX, $"{response} = {e.Message}", "-");
                        callback?.Invoke(response);
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a timer thread when the sensor has not reached the target within 3000 ms. It
        /// logs diagnostics and tries twice to stop the motor. If both tries fail, it clears mRun
        /// directly so later requests are not refused as Busy, and then it reports failure.
        /// </summary>
        private void OnTimeoutTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            mTimeoutTimer.Stop();
            mLogNextGoodRun = true;
            try
            {
                try
                {
                    mDiagnosticsLogger?.Invoke();
                }
                catch (Exception)
                {
                    DisplayLogHelper.Add(LOG_PREFIX, "Failure to log diagnostics", "-");
                }

                Run = false;
            }
            catch (Exception)
            {
                DisplayLogHelper.Add(LOG_PREFIX, "Failure to stop run", "-");
                try
                {
                    Run = false;
                }
                catch (Exception)
                {
                    DisplayLogHelper.Add(LOG_PREFIX, "2nd Failure to stop run", "-");
                    mRun = false;
                }
            }

            DisplayLogHelper.Add(LOG_PREFIX, $"TIMEOUT", "-");
            mCompletedCallback?.Invoke(mIsLocking ? HardwareResponseCodes.LockFailure : HardwareResponseCodes.UnlockFailed);
        }

        public void LockSensorChanged(bool isLocked)
        {
            // IsLocked always holds the latest sensor value, whether or not a run is active.
            IsLocked = isLocked;
            DisplayLogHelper.Add(LOG_PREFIX, $"{nameof(isLocked)}={isLocked}", "-");
            if (Run)
            {
                if (mIsLocking == IsLocked && !mStoppingRun)
                {
                    mTimeoutTimer.Stop();
                    mStoppingRun = true;
                    // Example: locking with LockDelay_ms 150, and the sensor switches 800 ms after
                    // the start. This logs motorRunTimeToSensorChange=800, then spins on the
                    // restarted stopwatch for 150 ms with the motor still driven, and then stops
                    // it.
                    var motorRunTimeToSensorChange = sw.ElapsedMilliseconds;
                    sw.Restart();
                    var delay = mIsLocking ? LockDelay_ms : UnlockDelay_ms;
                    // Busy-waits on the calling thread for the delay. A zero or negative delay
                    // exits after one check.
                    do
                    {
                    } while (sw.IsRunning && sw.ElapsedMilliseconds < delay);

                    var failed = false;
                    try
                    {
                        Run = false;
                    }
                    catch (Exception)
                    {
                        DisplayLogHelper.Add(LOG_PREFIX, "Failed to stop run", "-");
                        try
                        {
                            Run = false;
                        }
                        catch (Exception)
                        {
                            DisplayLogHelper.Add(LOG_PREFIX, "Failed to stop run 2nd time", "-");
                            mRun = false;
                            // A motor that could not be stopped reports MotorEnableFailed,
                            // whatever the sensor reads.
                            failed = true;
                        }
                    }

                    var postStop = sw.ElapsedMilliseconds;
                    sw.Stop();
                    DisplayLogHelper.Add(LOG_PREFIX, $"{nameof(mIsLocking)}={mIsLocking};{nameof(delay)}={delay};{nameof(postStop)}={postStop};{nameof(motorRunTimeToSensorChange)}={motorRunTimeToSensorChange};", "-");
                    // The sensor is read again after the stop, so a sensor that bounced back gives
                    // LockFailure or UnlockFailed instead of Success.
                    var result = failed ? HardwareResponseCodes.MotorEnableFailed : mIsLocking == mIsLockedCallback.Invoke() ? HardwareResponseCodes.Success : mIsLocking ? HardwareResponseCodes.LockFailure : HardwareResponseCodes.UnlockFailed;
                    mStoppingRun = false;
                    // The completion callback runs on a task, so the sensor callback returns
                    // without waiting for the reply to be sent.
                    Task.Run(() =>
                    {
                        mCompletedCallback?.Invoke(result);
                    });
                }
                else
                {
                    // Reached when the sensor moves away from the target during a run, or when a
                    // change arrives while the motor is being stopped. The run goes on until the
                    // target is reached or the timeout fires.
                    DisplayLogHelper.Add(LOG_PREFIX, $"UNEXPECTED CHANGE WHILE RUNNING - {nameof(IsLocked)}={IsLocked}", "-");
                }
            }
            else
            {
                DisplayLogHelper.Add(LOG_PREFIX, $"SPONTANEOUS CHANGE - {nameof(IsLocked)}={IsLocked}", "-");

                // Diagnostics are logged on every spontaneous change, but the error is reported
                // only once per run cycle.
                mDiagnosticsLogger?.Invoke();
                if (!mSpontaneousConditionSent)
                {
                    ReportSpontaneousChange();
                }
            }
        }

        /// <summary>
        /// Reports an unlock whenever the box is unlocked, even if a spontaneous report was already
        /// sent.
        /// </summary>
        public void CheckForUnexpectedUnlock()
        {
            if (!IsLocked)
            {
                ReportSpontaneousChange();
            }
        }

        private void ReportSpontaneousChange()
        {
            // Reported as SpontaneousLock when the box is now locked, SpontaneousUnlock when it is unlocked.
            mReportError?.Invoke(IsLocked ? ReportErrorStateErrors.SpontaneousLock : ReportErrorStateErrors.SpontaneousUnlock, null);
            mSpontaneousConditionSent = true;
        }
    }
}
