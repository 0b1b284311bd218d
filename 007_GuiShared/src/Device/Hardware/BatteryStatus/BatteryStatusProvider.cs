/*
 * Turns battery control status responses into validated status snapshots and carries out eject
 * mode requests. When a payload is extracted into the tracker, the provider first re-reads each
 * pending battery's safety and charging registers, one command at a time. It then builds a new
 * status from the tracker, validates it, and raises BatteryStatusUpdated only if validation finds
 * no errors. Eject mode is active while either a user flag or a software flag is set, and both
 * flags are changed under one lock. A device command is sent whenever a caller turns eject mode
 * on, or when the last set flag is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Common;
using Common.Timers;
using GuiShared.Device.Hardware.BatteryControlBoard;
using GuiShared.Device.Hardware.Commands;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlSystem.Enums;
using ToolControlHardware.Communication.Commands;
using ToolControlHardware.Batteries;

namespace GuiShared.Device.Hardware.BatteryStatus
{
    public class BatteryStatusProvider : IBatteryStatusProvider, IHardwareMessageHandler
    {
        private readonly IHardwareCommandExecuter mCommandExecutor;
        private readonly BatteryControlStatus mBatteryStatusTracker;
        private readonly object mSetBatteryEjectModeLock = new object();
        /// <summary>
        /// Eject mode stays on while either this flag or the software flag below is true.
        /// </summary>
        private bool mBatteryEjectModeRequestedByUser;
        private bool mBatteryEjectModeForcedBySoftware;

        /// <summary>
        /// The lock and active flag keep only one register refresh chain running at a time.
        /// </summary>
        private readonly object RefreshBatteryStatusRegistersLock = new object();
        private bool RefreshBatteryStatusRegistersActive;
        /// <summary>
        /// While this timer exists, batteries are not marked for a fresh status read again.
        /// </summary>
        private OneShotTimer mRefreshBatteryStatusTimer;

        public event Action<BatteryControlStatus> BatteryStatusUpdated;

        public bool SupportsBatterySystemReset { get; }

        public BatteryStatusProvider(IHardwareCommandExecuter commandExecutor, BatteryControlConfig batteryConfig, bool supportsReset = false)
        {
            SupportsBatterySystemReset = supportsReset;
            mCommandExecutor = commandExecutor;
            mBatteryStatusTracker = new BatteryControlStatus(batteryConfig);
        }

        /// <summary>
        /// Only BatteryControlStatusResponse is handled; every other command returns false.
        /// </summary>
        public bool HardwareMessageHandler(HardwareCommands command, byte[] payload)
        {
            switch (command)
            {
                case HardwareCommands.BatteryControlStatusResponse:
                    ProcessBatteryControlStatusResponse(payload);
                    break;
                default:
                    return false;
            }

            return true;
        }

        public void SetBatteryEjectMode(bool isEjectMode, bool isUserRequest, Action<ConditionCodes> resultCallback)
        {
            lock (mSetBatteryEjectModeLock)
            {
                var wasActive = mBatteryEjectModeRequestedByUser || mBatteryEjectModeForcedBySoftware;
                if (isUserRequest)
                {
                    mBatteryEjectModeRequestedByUser = isEjectMode;
                }
                else
                {
                    mBatteryEjectModeForcedBySoftware = isEjectMode;
                }

                var isActive = mBatteryEjectModeRequestedByUser || mBatteryEjectModeForcedBySoftware;
                // Example: a cancel with both flags already false reports success without sending
                // any command.
                if (!isActive && !wasActive)
                {
                    Log.Write($"Battery Eject mode not active ... ignoring cancel request ({nameof(isUserRequest)}={isUserRequest})");
                    resultCallback?.Invoke(ConditionCodes.Success);
                    return;
                }

                // Example: the user flag is on and software clears its own flag, so isActive stays
                // true. The result is reported as success with no command sent.
                if (isActive && !isEjectMode)
                {
                    // One of the modes explicitly turned off, but still need to remain in eject mode since the other mode is still requesting it.
                    Log.Write($"Battery eject cancel request overridden ({nameof(isUserRequest)}={isUserRequest})");
                    resultCallback?.Invoke(ConditionCodes.Success);
                    return;
                }

                // The command carries the combined state, not the caller's requested value.
                mCommandExecutor.SendCommandToDevice(new SetBatteryEjectModeCommand(isActive, result =>
                {
                    if (result == CommandResults.Success)
                    {
                        resultCallback?.Invoke(ConditionCodes.Success);
                        return;
                    }

                    // If failed to set, then flip back so that it can be retried.
                    if (isUserRequest)
                    {
                        mBatteryEjectModeRequestedByUser = !isEjectMode;
                    }
                    else
                    {
                        mBatteryEjectModeForcedBySoftware = !isEjectMode;
                    }

                    // A timeout gets its own condition code; any other non-success result maps to
                    // the generic failure code.
                    if (result == CommandResults.Timeout)
                    {
                        resultCallback?.Invoke(ConditionCodes.ERR_BC_SET_EJECT_MODE_FAILED_DUE_TO_TIMEOUT);
                    }
                    else
                    {
                        // Failed to communicate
                        resultCallback?.Invoke(ConditionCodes.ERR_BC_SET_EJECT_MODE_FAILED);
                    }
                }));
            }
        }

        public void ProcessBatteryControlStatusResponse(byte[] payload)
        {
            // If extraction fails, no refresh runs and no event is raised.
            if (mBatteryStatusTracker.ExtractFromHealthPayload(payload))
            {
                RefreshBatteryStatusRegisters(() =>
                {
                    // A new status object is built from the tracker, and it is that object, not
                    // the tracker, that is validated and raised to subscribers.
                    BatteryControlStatus status = new BatteryControlStatus(mBatteryStatusTracker);

                    var errors = BatteryControlStatusValidator.Validate(status, out var debugString);
                    if (errors.Count == 0)
                    {
                        BatteryStatusUpdated?.Invoke(status);
                    }
                    else
                    {
                        // Don't update battery limits because something is wrong with our communication
                        Log.Write(Log.Type.Error, debugString);
                    }
                });
            }
        }

        public bool ReportErrorStateHandler(ReportErrorStateErrors error)
        {
            // Always false, so no error state is claimed by this provider.
            return false;
        }

        private void RefreshBatteryStatusRegisters(Action onFinishedCallback)
        {
            // Executors other than BatteryControlHW skip register reads and run the callback right
            // away on the calling thread.
            if (!(mCommandExecutor is BatteryControlHW))
            {
                onFinishedCallback?.Invoke();
                return;
            }

            lock (RefreshBatteryStatusRegistersLock)
            {
                // An overlapping request still runs its callback, on a background task, using
                // whatever values the tracker holds at that moment.
                if (RefreshBatteryStatusRegistersActive)
                {
                    Log.Write("Ignoring refresh request while previous request is active");
                    BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(onFinishedCallback);
                    return;
                }

                RefreshBatteryStatusRegistersActive = true;
            }

            // All batteries are marked pending at most once per timer window. Later refreshes
            // inside the window only query batteries still reporting a pending update.
            if (mRefreshBatteryStatusTimer == null)
            {
                mBatteryStatusTracker.BatteryStatuses.ToList().ForEach(bat => bat.PendStatusUpdates());

                int timeout = 5 * 60 * 1000; // 5 minutes

                // The window shrinks to one minute while a recoverable charge error exists without
                // AC power.
                if (mBatteryStatusTracker.BatteryHasRecoverableChargeError && !mBatteryStatusTracker.AC_Present)
                {
                    timeout = 1 * 60 * 1000; // 60 seconds
                }

                mRefreshBatteryStatusTimer = new OneShotTimer(() =>
                {
                    // The timer disposes and clears itself, so the next refresh after it fires
                    // marks all batteries pending again.
                    mRefreshBatteryStatusTimer.Dispose();
                    mRefreshBatteryStatusTimer = null;
                }, timeout);

                mRefreshBatteryStatusTimer.Start();
            }

            // The set of batteries is fixed here, so batteries that become pending during the
            // chain wait for the next refresh.
            var batteriesNeedingRefresh = new Queue<BatteryDisplay>(mBatteryStatusTracker.BatteryStatuses
                .Where(b => b.IsStatusUpdatePending()).ToList());

            // The chain runs in the background, so this method returns before any register is
            // read.
            BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() => RefreshNextBattery());

            void RefreshNextBattery()
            {
                // An empty queue ends the chain: the active flag is cleared outside the lock, then
                // the callback runs. With no pending batteries at all, this happens at once.
                if (batteriesNeedingRefresh.Count == 0)
                {
                    RefreshBatteryStatusRegistersActive = false;
                    onFinishedCallback?.Invoke();
                    return;
                }

                BatteryDisplay nextBattery = batteriesNeedingRefresh.Dequeue();

                // Slots 1–2, 3–4 and 5–6 map to chargers 01, 02 and 03. UPS slots and any other
                // slot number map to the UPS charger.
                GetSmbRegister.ChargeCircuit chargeCircuit = nextBattery.UpsSlot ? GetSmbRegister.ChargeCircuit.ChargerUPS :
                    (nextBattery.Slot == 1 || nextBattery.Slot == 2) ? GetSmbRegister.ChargeCircuit.Charger01 :
                    (nextBattery.Slot == 3 || nextBattery.Slot == 4) ? GetSmbRegister.ChargeCircuit.Charger02 :
                    (nextBattery.Slot == 5 || nextBattery.Slot == 6) ? GetSmbRegister.ChargeCircuit.Charger03 :
                    GetSmbRegister.ChargeCircuit.ChargerUPS;

                // Example: slot 3 gives Charger02 with BatterySlot1, and slot 4 gives Charger02
                // with BatterySlot2.
                GetSmbRegister.SmbTargetDevices batterySlot = (nextBattery.Slot % 2 == 1) ?
                    GetSmbRegister.SmbTargetDevices.BatterySlot1 : GetSmbRegister.SmbTargetDevices.BatterySlot2;

                // Queue up the commands need to refresh the status for the next battery.
                var statusesToGet = new Queue<(ToolControlHardware.Batteries.ATC_Batt_2_04850A.Commands, Action<int>)>(
                    new List<(ToolControlHardware.Batteries.ATC_Batt_2_04850A.Commands, Action<int>)>()
                    {
                        (ToolControlHardware.Batteries.ATC_Batt_2_04850A.Commands.SafetyStatus, value => nextBattery.UpdateSafetyStatus(value)),
                        (ToolControlHardware.Batteries.ATC_Batt_2_04850A.Commands.ChargingStatus, value => nextBattery.UpdateChargingStatus(value)),
                    });

                // Starts the per-battery chain. Each completed register read calls back into
                // QueryNextBatteryStatus until both reads are done, then moves on to the next
                // battery.
                QueryNextBatteryStatus();

                void QueryNextBatteryStatus()
                {
                    // Done with this battery when there are no more statuses to get.
                    if (statusesToGet.Count == 0)
                    {
                        RefreshNextBattery();
                        return;
                    }

                    try
                    {
                        var next = statusesToGet.Dequeue();
                        var command = next.Item1;
                        var setter = next.Item2;

                        BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                        {
                            // Allow some time for the battery to produce a refreshed status value
                            // before reading it
                            Thread.Sleep(100);

                            try
                            {
                                // The first argument is always true here, since this code only
                                // runs when the executor is a BatteryControlHW.
                                mCommandExecutor.SendCommandToDevice(new GetSmbRegisterCommand(
                                    (mCommandExecutor is BatteryControlBoard.BatteryControlHW), chargeCircuit, batterySlot, (int)command,
                                    (result, value, _) =>
                                    {
                                        // A failed read leaves that status value unchanged, but
                                        // the chain still continues.
                                        if (result == CommandResults.Success)
                                        {
                                            setter.Invoke(value);
                                        }

                                        QueryNextBatteryStatus();
                                    }));
                            }
                            catch (Exception ex)
                            {
                                // A send that throws is logged with the slot and skipped, so one
                                // failure does not stall the remaining reads.
                                Log.Write($"{nextBattery.Slot}: {ex}");
                                QueryNextBatteryStatus();
                            }
                        });
                    }
                    catch (Exception e)
                    {
                        // Same recovery as above for failures while dequeuing or scheduling a
                        // read.
                        Log.Write($"{nextBattery.Slot}: {e}");
                        QueryNextBatteryStatus();
                    }
                }
            }
        }
    }
}
