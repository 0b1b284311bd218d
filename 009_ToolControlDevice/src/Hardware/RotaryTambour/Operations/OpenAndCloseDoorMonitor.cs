/*
 * Drives the door latch of a rotary tambour controller through a chain of asynchronous commands.
 * Each response handler picks the next command, so unlocking, polling for the door to open,
 * relocking and polling for it to close run as one callback chain. On construction it queries the
 * door once, then relocks if it is open or runs an unlock that OpenDoor requested before the state
 * was known. Door reads are debounced by requiring consecutive matching responses. Final states go
 * out through DoorStateChangedEvent, and repeated command failures through HardwareErrorEvent.
 * Entering service diagnostics mode suspends polling and forgets the door state; leaving it
 * resumes and relocks.
 */
using System;
using System.Threading;
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlDevice.Hardware.RotaryTambour.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using HardwareCommands = ToolControlHardware.Communication.Commands.HardwareCommands;

namespace ToolControlDevice.Hardware.RotaryTambour.Operations
{
    public class OpenAndCloseDoorMonitor : IDisposable
    {
        private readonly IDisplayManagerBase mInfo;
        private readonly IRotaryTambourController mHw;
        /// <summary>
        /// Null until the first successful status read, and again after entering diagnostics mode.
        /// Only SetDoorIsOpenState or the diagnostics handler change it.
        /// </summary>
        public bool? DoorIsOpen { get; private set; }
        /// <summary>
        /// Shared by every command in the chain. After one failure the command is retried once, and
        /// a second failure in a row raises HardwareErrorEvent. Any success clears it.
        /// </summary>
        private bool mLastCommandFailed;
        private const int UNLOCK_POLL_LIMIT = 25;
        /// <summary>
        /// Budget of status responses read while waiting for the door to open. Each Unlock resets
        /// it, and every open-poll response decrements it.
        /// </summary>
        private int mUnlockPollsLeft = UNLOCK_POLL_LIMIT;
        private const int REQUIRED_CONSECUTIVE_DOOR_OPEN_RESPONSES = 3;
        /// <summary>
        /// Debounce counter shared by open and closed polling. A successful unlock sets it to 3,
        /// while closed polling resets it to 5 on an open read or a failed poll.
        /// </summary>
        private int mRemainingExpectedResponsesToRead;
        private const int REQUIRED_CONSECUTIVE_DOOR_CLOSED_RESPONSES = 5;
        /// <summary>
        /// Set when OpenDoor runs before the initial status query has answered; consumed by
        /// OnCheckInitialDoorStatusResponse.
        /// </summary>
        private bool mRequestedUnlockPending;
        private readonly object mLockObject = new object();
        /// <summary>
        /// When true, both polling handlers stop the chain at their next response. Diagnostics mode
        /// and Dispose set it; OpenDoor and leaving diagnostics clear it.
        /// </summary>
        private bool mSuspendPollingForDiagnosticsMode;
        private bool mLastModeWasDiagnostics;
        /// <summary>
        /// Set when the open-poll budget runs out. Only OpenDoor clears it, and while set a closed
        /// report becomes a hardware error.
        /// </summary>
        private bool mFailedToDetectDoorOpen;
        public event Action<bool> DoorStateChangedEvent;
        public event Action<ConditionInfo> HardwareErrorEvent;
        /// <summary>
        /// Makes only the first status poll after an unlock or relock log its command, unless the
        /// last mode was diagnostics.
        /// </summary>
        private bool mLogNextPollFlag;

        public OpenAndCloseDoorMonitor(IDisplayManagerBase info, IRotaryTambourController hw)
        {
            mInfo = info;
            mHw = hw;

            // Subscribed with ThreadOption.BackgroundThread, so mode changes can arrive alongside
            // response handlers; the shared flags are therefore read and written under
            // mLockObject.
            mInfo.EventManager.GetEvent<GuiShared.Events.ChangeDeviceOperatingModeEvent>()
                .Subscribe(OnDeviceOperatingModeChanged, ThreadOption.BackgroundThread, true);
            // Starts the chain at once; the response decides whether to relock or to run a pending
            // unlock.
            CheckForInitialDoorStatus();
        }

        #region IDisposable
        public void Dispose()
        {
            // Stops any in-flight polling chain at its next response; the subscription is removed
            // as well.
            mSuspendPollingForDiagnosticsMode = true;
            mInfo.EventManager.GetEvent<GuiShared.Events.ChangeDeviceOperatingModeEvent>()
                .Unsubscribe(OnDeviceOperatingModeChanged);
        }
        #endregion

        /// <summary>
        /// Open and close electonically
        /// </summary>
        public void OpenDoor()
        {
            //Override the currently suspended state as requested: new user activity
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.OpenAndCloseDoorMonitor_OpenDoor,
                mInfo, () =>
                {
                    lock (mLockObject)
                    {
                        // New user activity overrides a suspension left by diagnostics mode or
                        // Dispose.
                        mSuspendPollingForDiagnosticsMode = false;
                    }

                    // Starts a fresh attempt, so a missed open from an earlier unlock no longer
                    // turns a closed report into an error.
                    mFailedToDetectDoorOpen = false;

                    // With no controller the request fails at once, because SendCommandToHardware
                    // would otherwise send nothing and never call back.
                    if (mHw == null)
                    {
                        UnlockChainFailedHandler(new ConditionInfo(ConditionCodes.HardwareError,
                            ConditionLocations.OpenAndCloseDoorMonitor_OpenDoor));
                        return;
                    }

                    if (DoorIsOpen == null)
                    {
                        if (mLastModeWasDiagnostics)
                        {
                            //If door state is unknown, and the last mode was diagnostics, the service has missed the open door
                            //polling and failed to set door state, just force an unlock
                            Unlock();
                        }
                        else
                        {
                            // Outside diagnostics, an unknown state means the initial query has
                            // not answered yet, so the unlock waits for that response.
                            mRequestedUnlockPending = true;
                        }
                    }
                    else if (DoorIsOpen == false)
                    {
                        Unlock();
                    }
                    else
                    {
                        // The door is already open, so it is reported without sending any command.
                        DoorStateChangedEvent?.Invoke(true);
                        return;
                    }
                }, () =>
                {
                    UnlockChainFailedHandler(new ConditionInfo(ConditionCodes.UnknownError, ConditionLocations.OpenAndCloseDoorMonitor_OpenDoor));
                });
        }

        private void OnDeviceOperatingModeChanged(DeviceOperatingModes newMode)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.OpenAndCloseDoorMonitor_OnDeviceOperatingModeChanged,
                mInfo, () =>
                {
                    if (newMode == DeviceOperatingModes.ServiceConnectionDiagnostics)
                    {
                        //Entered diagnostics mode, stop polling, cancel any in-progress poll
                        lock (mLockObject)
                        {
                            mLastModeWasDiagnostics = true;
                            mSuspendPollingForDiagnosticsMode = true;
                            // Cleared under the lock, so a later OpenDoor sees an unknown state
                            // and forces an unlock.
                            DoorIsOpen = null;
                        }
                        return;
                    }
                    //Exited diagnostics mode, start polling
                    lock (mLockObject)
                    {
                        // Only a change out of diagnostics mode acts here. Relocking restarts
                        // closed-door polling, which sets a fresh door state.
                        if (mLastModeWasDiagnostics)
                        {
                            mSuspendPollingForDiagnosticsMode = false;
                            mLastModeWasDiagnostics = false;
                            RelockDoorLatch();
                        }
                    }
                });
        }

        private void CheckForInitialDoorStatus()
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.OpenAndCloseDoorMonitor_CheckForInitialDoorStatus,
                mInfo, () =>
                {
                    var cmd = new GetDoorStatusCommand(OnCheckInitialDoorStatusResponse, true);
                    SendCommandToHardware(cmd);
                });
        }

        private void OnCheckInitialDoorStatusResponse(ConditionCodes result, bool isOpen)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.OpenAndCloseDoorMonitor_OnCheckInitialDoorStatusResponse,
                mInfo, () =>
                {
                    if (result == ConditionCodes.Success)
                    {
                        mLastCommandFailed = false;
                        SetDoorIsOpenState(isOpen);
                        // A door found open at startup is relocked, and the chain then polls until
                        // it reads closed.
                        if (isOpen)
                        {
                            RelockDoorLatch();
                        }
                        else if (mRequestedUnlockPending)
                        {
                            mRequestedUnlockPending = false;
                            Unlock();
                        }
                    }
                    else
                    {
                        // The first failure repeats the query; a second failure in a row ends the
                        // chain with HardwareErrorEvent.
                        if (mLastCommandFailed)
                        {
                            UnlockChainFailedHandler(new ConditionInfo(result,
                                ConditionLocations.OpenAndCloseDoorMonitor_OnCheckInitialDoorStatusResponse));
                            return;
                        }
                        mLastCommandFailed = true;
                        CheckForInitialDoorStatus();
                    }
                }, () =>
                {
                    UnlockChainFailedHandler(new ConditionInfo(ConditionCodes.UnknownError, ConditionLocations.OpenAndCloseDoorMonitor_OnCheckInitialDoorStatusResponse));
                });
        }

        private void Unlock()
        {
            // Each unlock gets a fresh budget of 25 polls.
            mUnlockPollsLeft = UNLOCK_POLL_LIMIT;
            var cmd = new MoveDoorLatchCommand(OnUnlockResponse, false);
            SendCommandToHardware(cmd);
        }

        private void OnUnlockResponse(ConditionCodes result, string status)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.OpenAndCloseDoorMonitor_OnUnlockResponse,
                mInfo, () =>
                {
                    if (result == ConditionCodes.Success)
                    {
                        mLastCommandFailed = false;
                        // Example: the counter starts at 3 and each open read decrements it, so
                        // the open state is accepted on the fourth open read in a row, 50 ms
                        // apart.
                        mRemainingExpectedResponsesToRead = REQUIRED_CONSECUTIVE_DOOR_OPEN_RESPONSES;
                        mLogNextPollFlag = true;
                        CheckDoorOpenStatus();
                    }
                    else
                    {
                        if (mLastCommandFailed)
                        {
                            UnlockChainFailedHandler(new ConditionInfo(result, ConditionLocations.OpenAndCloseDoorMonitor_OnUnlockResponse));
                            return;
                        }
                        mLastCommandFailed = true;
                        Unlock();
                    }
                }, () =>
                {
                    UnlockChainFailedHandler(new ConditionInfo(ConditionCodes.UnknownError, ConditionLocations.OpenAndCloseDoorMonitor_OnUnlockResponse));
                });
        }

        private void CheckDoorOpenStatus()
        {
            // Diagnostics keeps every poll logged; otherwise only the first poll after the flag
            // was set is logged.
            var logOrNot = mLogNextPollFlag || mLastModeWasDiagnostics;
            mLogNextPollFlag = false;
            var cmd = new GetDoorStatusCommand(OnCheckDoorOpenStatusResponse, logOrNot);
            SendCommandToHardware(cmd);
        }

        private void OnCheckDoorOpenStatusResponse(ConditionCodes result, bool isOpen)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.OpenAndCloseDoorMonitorOnCheckDoorOpenStatusResponse,
                mInfo, () =>
                {
                    // Counted on every response, open reads and failures included, before the
                    // suspension check.
                    mUnlockPollsLeft--;
                    lock (mLockObject)
                    {
                        // A suspension ends the chain here with no relock and no event.
                        if (mSuspendPollingForDiagnosticsMode)
                        {
                            Log.Write(Log.Type.Debug, "Cancelled polling for diagnostics mode or dispose");
                            return;
                        }
                    }
                    if (result == ConditionCodes.Success)
                    {
                        mLastCommandFailed = false;
                        if (isOpen)
                        {
                            if (mRemainingExpectedResponsesToRead > 0)
                            {
                                Log.Write($@"Read open, {mRemainingExpectedResponsesToRead} left to debounce");
                                mRemainingExpectedResponsesToRead--;
                                Thread.Sleep(50);
                                CheckDoorOpenStatus();
                            }
                            else
                            {
                                Log.Write(@"Read open after debounce");
                                SetDoorIsOpenState(true);
                                RelockDoorLatch();
                            }
                        }
                        else
                        {
                            // A closed read restarts the open debounce, so the open reads must
                            // come in a row.
                            mRemainingExpectedResponsesToRead = REQUIRED_CONSECUTIVE_DOOR_OPEN_RESPONSES;
                            if (mUnlockPollsLeft > 0)
                            {
                                Thread.Sleep(50);
                                CheckDoorOpenStatus();
                            }
                            else
                            {
                                // After 25 responses without a debounced open, the latch is
                                // relocked anyway. The flag makes SetDoorIsOpenState report an
                                // error instead of a closed door.
                                mFailedToDetectDoorOpen = true;
                                RelockDoorLatch(); 
                            }
                        }
                    }
                    else
                    {
                        // A failed read also restarts the debounce; it is retried once before the
                        // chain fails.
                        mRemainingExpectedResponsesToRead = REQUIRED_CONSECUTIVE_DOOR_OPEN_RESPONSES;
                        if (mLastCommandFailed)
                        {
                            UnlockChainFailedHandler(new ConditionInfo(result, ConditionLocations.OpenAndCloseDoorMonitorOnCheckDoorOpenStatusResponse));
                            return;
                        }
                        mLastCommandFailed = true;
                        CheckDoorOpenStatus();
                    }
                }, () =>
                {
                    UnlockChainFailedHandler(new ConditionInfo(ConditionCodes.UnknownError, ConditionLocations.OpenAndCloseDoorMonitorOnCheckDoorOpenStatusResponse));
                });
        }

        private void RelockDoorLatch()
        {
            var cmd = new MoveDoorLatchCommand(OnDoorLockedResult, true);
            SendCommandToHardware(cmd);
        }

        private void OnDoorLockedResult(ConditionCodes result, string status)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.OpenAndCloseDoorMonitor_OnDoorLockedResult,
                mInfo, () =>
                {
                    if (result == ConditionCodes.Success)
                    {
                        mLastCommandFailed = false;
                        mLogNextPollFlag = true;
                        // Closed polling starts with whatever the counter holds. After a debounced
                        // open it is 0, so one closed read is enough. After the poll budget ran
                        // out it is 3, so four closed reads are needed.
                        CheckDoorClosedStatus();
                    }
                    else
                    {
                        if (mLastCommandFailed)
                        {
                            UnlockChainFailedHandler(new ConditionInfo(result, ConditionLocations.OpenAndCloseDoorMonitor_OnDoorLockedResult));
                            return;
                        }
                        mLastCommandFailed = true;
                        // The retry resends the lock command directly and comes back to this
                        // handler.
                        SendCommandToHardware(new MoveDoorLatchCommand(OnDoorLockedResult, true));
                    }
                }, () =>
                {
                    UnlockChainFailedHandler(new ConditionInfo(ConditionCodes.UnknownError, ConditionLocations.OpenAndCloseDoorMonitor_OnDoorLockedResult));
                });
        }

        private void CheckDoorClosedStatus()
        {
            var logOrNot = mLogNextPollFlag || mLastModeWasDiagnostics;
            mLogNextPollFlag = false;
            var cmd = new GetDoorStatusCommand(OnPollForClosedDoorStatusResponse, logOrNot);
            SendCommandToHardware(cmd);
        }

        private void OnPollForClosedDoorStatusResponse(ConditionCodes result, bool isOpen)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.OpenAndCloseDoorMonitorOnPollForClosedDoorStatusResponse,
                mInfo, () =>
                {
                    lock (mLockObject)
                    {
                        if (mSuspendPollingForDiagnosticsMode)
                        {
                            Log.Write(Log.Type.Debug, "Cancelled polling for diagnostics mode");
                            return;
                        }
                    }
                    if (result == ConditionCodes.Success)
                    {
                        mLastCommandFailed = false;
                        if (!isOpen)
                        {
                            // Example: after an open read set the counter to 5, the closed state
                            // is accepted on the sixth closed read in a row, 100 ms apart.
                            if (mRemainingExpectedResponsesToRead > 0)
                            {
                                Log.Write($@"Read closed, {mRemainingExpectedResponsesToRead} left to debounce");
                                mRemainingExpectedResponsesToRead--;
                                Thread.Sleep(100);
                                CheckDoorClosedStatus();
                            }
                            else
                            {
                                Log.Write(@"Read closed after debounce");
                                // The door state is published only after the debounce, and polling
                                // stops here until the next unlock or relock.
                                SetDoorIsOpenState(false);
                            }
                        }
                        else
                        {
                            //Restart de-bounce: expect several closed responses in a row before acting
                            mRemainingExpectedResponsesToRead = REQUIRED_CONSECUTIVE_DOOR_CLOSED_RESPONSES;
                            // While the door stays open, polling repeats every 250 ms with no
                            // limit.
                            Thread.Sleep(250);
                            CheckDoorClosedStatus();
                        }
                    }
                    else
                    {
                        //Restart de-bounce: expect several closed responses in a row before acting
                        mRemainingExpectedResponsesToRead = REQUIRED_CONSECUTIVE_DOOR_CLOSED_RESPONSES;
                        if (mLastCommandFailed)
                        {
                            UnlockChainFailedHandler(new ConditionInfo(result, ConditionLocations.OpenAndCloseDoorMonitorOnPollForClosedDoorStatusResponse));
                            return;
                        }
                        mLastCommandFailed = true;
                        CheckDoorClosedStatus();
                    }
                }, () =>
                {
                    UnlockChainFailedHandler(new ConditionInfo(ConditionCodes.UnknownError, ConditionLocations.OpenAndCloseDoorMonitorOnPollForClosedDoorStatusResponse));
                });
        }

        /// <summary>
        /// Not normally expected to be called outside diagnostics.  Only call on changes in door position
        /// </summary>
        /// <param name="newDoorIsOpenState"></param>
        private void SetDoorIsOpenState(bool newDoorIsOpenState)
        {
            lock (mLockObject)
            {
                //This test is necessary to prevent events from being sent if use enters diagnostics mode after polling for next poll, any timeouts.
                if (!mSuspendPollingForDiagnosticsMode)
                {
                    DoorIsOpen = newDoorIsOpenState;
                    // DoorIsOpen is still updated, but a closed door that was never seen open is
                    // reported as HARDWARE_STATE_ALREADY_SET_TO_COMMAND instead of a door state
                    // change.
                    if (mFailedToDetectDoorOpen && !newDoorIsOpenState)
                    {
                        Log.Write(Log.Type.Error, @"Never detected door open after unlock, but door is still reported closed after relocking.  Reporting result.");
                        HardwareErrorEvent?.Invoke(new ConditionInfo(ConditionCodes.HARDWARE_STATE_ALREADY_SET_TO_COMMAND,
                            ConditionLocations.OpenAndCloseDoorMonitor_OpenDoor));
                    }
                    else
                    {
                        DoorStateChangedEvent?.Invoke(newDoorIsOpenState);
                    }
                }
            }
        }
        #region Device messaging
        #region Send Packets
        private void SendCommandToHardware(AbstractRotaryTambourCommand command)
        {
            // With a null controller nothing is sent and no response arrives, so the chain stops
            // without an event; OpenDoor checks for this first.
            mHw?.SendCommandToDevice(command);
        }

        #endregion
        #endregion

        #region Result Handlers

        private void UnlockChainFailedHandler(ConditionInfo result)
        {
            // Every failure path of the chain ends here, and nothing is retried afterwards.
            HardwareErrorEvent?.Invoke(result);
        }
        #endregion
    }
}
