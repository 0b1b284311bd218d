/*
 * Brings up the connection to the CBI board and runs it through a chain of steps before handing
 * the board over: connect, wait and flush, set debug mode, read firmware versions, compare
 * installed latch numbers with the configured ones, then check for open doors. Each step is
 * started from the previous step's result callback. Every exit, including the connection timer,
 * ends in FinishProcess, which reports at most one ConditionInfo through the callback given to
 * Start. If the first debug-mode command fails, a reset command is sent and the connection is torn
 * down and rebuilt once in recovery mode, and the flags record how far this has gone. In
 * bare-bones mode the chain stops after the flush and the board goes into a HardwareWrapper
 * instead of the HAL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ToolControlDevice.Hardware;
using ToolControlDevice.Hardware.CommandsDralaNix;
using ToolControlDevice.Hardware.LockerHub.Configuration;
using ToolControlGUI;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlHardware.Communication.Commands;
using ToolControlDevice.Hardware.LockerHub;

namespace ToolControlDevice.Hardware.CbiBoard
{
    public class Initializer : GuiShared.ViewModels.IHardwareInitializer
    {
        private string mIpAddress;
        public const int RECOVERY_MODE_CONNECTION_TIMEOUT_SECONDS = 150;

        /// <summary>
        /// Used by the first constructor as its default and always by the bare-bones constructor;
        /// StartTimer is called with it again for the recovery connection.
        /// </summary>
        private const int CBI_CONNECTION_TIMEOUT_SECONDS = 35;
        private readonly int mConnectionTimeoutSeconds;

        /// <summary>
        /// Serializes FinishProcess, which can be reached at the same time from the timeout timer,
        /// background tasks and command callbacks.
        /// </summary>
        private readonly object mResultsLock = new object();

        private ILockerHubHAL mHal;
        private FxCbiBoard mInitializedInterface;

        private readonly FxSetupDisplay mFxSetup;
        private HardwareInterface mHardwareInterface;
        private Action<ConditionInfo> mCallback;
        private TimerWithStatusUpdate mTimeoutTimer;

        private bool mResultsSent;
        /// <summary>
        /// Set when the debug-mode command goes out; reset to false once the reset is sent, so the
        /// recovery connection sends it again.
        /// </summary>
        private bool mDebugAttemptSent;
        private bool mDebugSucceeded;
        /// <summary>
        /// Once true, the next debug-mode failure ends the process, and a timeout is reported with
        /// the after-recovery location.
        /// </summary>
        private bool mResetAttemptSent;

        /// <summary>
        /// When true, the door status command is skipped and the door step is fed an empty
        /// open-door list, which counts as success.
        /// </summary>
        private readonly bool mBypassOpenDoorCheck;

        private readonly bool mBareBonesInitializeMode;
        private readonly string mIpAddressOverride;
        private readonly HardwareWrapper mBareBonesResult;
        public event Action<string> StatusUpdated;

        public Initializer(ILockerHubHAL hal, FxSetupDisplay fxSetup, int connectionTimeoutSeconds = CBI_CONNECTION_TIMEOUT_SECONDS, bool bypassOpenDoorCheck = false)
        {
            // For example, 0 or a negative value throws before any field is set.
            if (connectionTimeoutSeconds < 1)
            {
                throw new ArgumentOutOfRangeException($"{nameof(connectionTimeoutSeconds)} must be greater than 0");
            }

            mConnectionTimeoutSeconds = connectionTimeoutSeconds;
            mHal = hal;
            mFxSetup = fxSetup;
            mBareBonesInitializeMode = false;
            mBypassOpenDoorCheck = bypassOpenDoorCheck;

            SetIpAddress();
        }

        public Initializer(string boardIpAddress, HardwareWrapper resultWrapper)
        {
            mConnectionTimeoutSeconds = CBI_CONNECTION_TIMEOUT_SECONDS;
            mIpAddressOverride = boardIpAddress;
            mBareBonesInitializeMode = true;
            mBypassOpenDoorCheck = true;
            mBareBonesResult = resultWrapper;

            SetIpAddress();
        }

        private void SetIpAddress()
        {
            // An explicit override wins, then the address from the setup info, then a built-in
            // default; with no setup display the default is used.
            mIpAddress = mIpAddressOverride ?? mFxSetup?.SetupInfo?.CbiIpAddress ?? "172.17.2.50";
        }

        public void Start(Action<ConditionInfo> callback)
        {
            mCallback = callback;
            mTimeoutTimer = new TimerWithStatusUpdate();
            // Existing door hardware is disposed and both HAL references are cleared before a new
            // connection is made, then the code waits 2 seconds before connecting.
            if (mHal?.DoorControlInterface != null)
            {
                Common.Log.Write("Disposing old hardware prior to init");
                StatusUpdated?.Invoke(GUIStrings.ResettingDevice);
                mHal.DoorControlInterface.Dispose();
                mHal.DoorControlInterface = null;
                mHal.DoorStateChangeInterface = null;
                Thread.Sleep(2000);
            }
            StatusUpdated?.Invoke(GUIStrings.Connecting);
            CreateHardwareInterfaceAndStartConnecting(false);
        }

        private void CreateHardwareInterfaceAndStartConnecting(bool isRecoveryMode)
        {
            // A new interface is built on every call; the handler is attached before
            // StartConnecting so the first connection change is not missed.
            mHardwareInterface = new HardwareInterface(mIpAddress);
            mHardwareInterface.ConnectionChangedEvent += OnHardwareInterfaceConnectionChanged;
            mHardwareInterface.StartConnecting();
            // In recovery mode the status text shows the recovery label instead of the address; if
            // no connection arrives in time, OnConnectionTimedOut ends the process.
            mTimeoutTimer.StartTimer(mConnectionTimeoutSeconds,
                GUIStrings.Connecting + " (CBI) " + (isRecoveryMode ? GUIStrings.RecoveryMode : mIpAddress),
                (x) => StatusUpdated?.Invoke(x),
                OnConnectionTimedOut);
        }

        private void DisposeHardwareInterface()
        {
            // When a board wrapper exists, only it is disposed and the raw interface it was built
            // from is just dropped; otherwise the raw interface is disposed directly.
            if (mInitializedInterface != null)
            {
                mInitializedInterface.Dispose();
                mInitializedInterface = null;
                mHardwareInterface = null;
            }
            else if (mHardwareInterface != null)
            {
                mHardwareInterface.Dispose();
                mHardwareInterface = null;
            }
        }

        private void OnConnectionTimedOut()
        {
            // The timeout location tells whether the reset and recovery path had already been
            // tried.
            ConditionLocations location = mResetAttemptSent
                ? ConditionLocations.CbiBoard_ConnectionTimedOutAfterRecoveryAttemptFailure
                : ConditionLocations.CbiBoard_ConnectionTimedOutNoRecoveryAttempt;

            FinishProcess(new ConditionInfo(ConditionCodes.Timeout, location));
        }

        private void OnHardwareInterfaceConnectionChanged(ICommandExchanger item, bool connected)
        {
            // The handler body runs through ThreadHelper.BackgroundTaskWithErrorCallback, whose
            // error callback sends any failure to FinishProcess with the general-exception
            // location.
            ThreadHelper.BackgroundTaskWithErrorCallback(ConditionLocations.CbiBoard_OnConnectionChangedGeneralException,
                (e) => FinishProcess(e),
                () =>
                {
                    StatusUpdated?.Invoke(connected ? GUIStrings.Success : GUIStrings.NotConnected);

                    if (connected)
                    {
                        // The connect timer stops as soon as a connection is up; the later steps
                        // rely on their own command timeouts instead.
                        mTimeoutTimer?.StopTimer();
                        if (mInitializedInterface == null)
                        {
                            // After recovery the old wrapper has been disposed and nulled, so a
                            // new FxCbiBoard is built around the new interface.
                            mInitializedInterface = new FxCbiBoard(mHardwareInterface);
                        }
                        Common.Log.Write("Sleeping 8 seconds to flush cbi communications buffer from previous connection");
                        Thread.Sleep(8000);
                        // The wait and flush come before any command, so the debug-mode reply is
                        // not mixed with data left over from an earlier connection.
                        mInitializedInterface.FlushCommunicationBuffer();
                        if (mBareBonesInitializeMode)
                        {
                            FinishProcess(new ConditionInfo(ConditionCodes.Success, ConditionLocations.CbiBoard_ConnectionSuccess, "bare bones initializer"));
                            return;
                        }
                        else if (!mDebugAttemptSent)
                        {
                            mDebugAttemptSent = true;
                            mInitializedInterface.SendCommandToDevice(new SetDebugModeCommand(true, OnSetDebugModeResult, 10000));
                        }
                        else
                        {
                            // A second connect after debug mode was already sent, outside the
                            // recovery path, is treated as an error rather than restarting the
                            // chain.
                            Common.Log.Write(Common.Log.Type.Error, $"Unexpectedly reconnected to cbi board, failing immediately. current state:\n{nameof(mDebugAttemptSent)}: {mDebugAttemptSent}, {nameof(mResetAttemptSent)}: {mResetAttemptSent}, {nameof(mDebugSucceeded)}: {mDebugSucceeded}");
                            FinishProcess(new ConditionInfo(ConditionCodes.CriticalException, ConditionLocations.CbiBoard_ReconnectedToUnexpectedly));
                        }
                    }
                    else
                    {
                        // A disconnect is fatal once debug mode has succeeded, or once both the
                        // debug attempt and the reset have been made; earlier disconnects just
                        // reconnect on the same interface.
                        if (mDebugSucceeded || (mDebugAttemptSent && mResetAttemptSent))
                        {
                            Common.Log.Write(Common.Log.Type.Error, $"Lost connection outside of expected path, failing immediately. {nameof(mDebugSucceeded)}: {mDebugSucceeded}");
                            FinishProcess(new ConditionInfo(ConditionCodes.CriticalException, ConditionLocations.CbiBoard_LostConnectionOutsideOfExpectedPath));
                        }
                        else
                        {
                            Common.Log.Write("CBI connection returned false, reconnecting");
                            mHardwareInterface.StartConnecting();
                        }
                    }
                });
        }

        private void OnSetDebugModeResult(CommandResults result)
        {
            if (result == CommandResults.Success)
            {
                mDebugSucceeded = true;
                // Success here after a reset means the recovery connection worked.
                if (mResetAttemptSent)
                {
                    Common.Log.Write($"Successfully recovered from cbi hard command failure case");
                }
                mInitializedInterface.SendCommandToDevice(new GetFirmwareVersionsCommand(OnGetFirmwareVersionsResult, 8000));
            }
            else
            {
                if (mResetAttemptSent)
                {
                    FinishProcess(new ConditionInfo(ConditionCodes.ProcessFailure, ConditionLocations.CbiBoard_SetDebugFailedAfterReset));
                }
                else
                {
                    Common.Log.Write(Common.Log.Type.Warning, $"Initial set debug mode command failed, result {result}");
                    // Detaching from the old interface first keeps the disconnect caused by the
                    // reset from reaching the connection handler as an unexpected loss.
                    mHardwareInterface.ConnectionChangedEvent -= OnHardwareInterfaceConnectionChanged;
                    mResetAttemptSent = true;
                    mDebugAttemptSent = false;
                    // Clearing mDebugAttemptSent and setting mResetAttemptSent lets the recovery
                    // connection send debug mode once more, with failure then being final.
                    mInitializedInterface.SendCommandToDevice(new SetDhcpModeCommand(false, OnResetCbiCommandResult));
                }
            }
        }

        private void OnResetCbiCommandResult(CommandResults result)
        {
            // The result is only logged; the interface is disposed and recreated whatever the
            // outcome.
            Common.Log.Write($"Result was {result}, expected time out response.  Disposing and recreating hardware to recover.");
            ThreadHelper.BackgroundTaskWithErrorCallback(ConditionLocations.CbiBoard_OnResetCbiCommandResultGeneralException, (r) => FinishProcess(r),
                () =>
                {
                    DisposeHardwareInterface();
                    Common.Log.Write("Sleeping 4 seconds after dispose");
                    Thread.Sleep(4000);
                    Common.Log.Write("Recreating socket hardware");
                    // The new interface gets a fresh handler and timer run, and its connect event
                    // restarts the chain at debug mode.
                    CreateHardwareInterfaceAndStartConnecting(true);
                });
        }

        private void OnGetFirmwareVersionsResult(CommandResults result, string versions)
        {
            if (result == CommandResults.Success)
            {
                Common.Log.Write(versions);

                if (mHal != null)
                {
                    try
                    {
                        // For example, versions containing "<CBI 1.2.3>" gives index at '<',
                        // portion "CBI 1.2.3>...", endIndex 9, and CbiVersion "CBI 1.2.3".
                        int index = versions.IndexOf("<CBI ");
                        if (index >= 0)
                        {
                            string portion = versions.Substring(index + 1);
                            int endIndex = portion.IndexOf(">");
                            if (endIndex >= 0)
                            {
                                mHal.CbiVersion = portion.Substring(0, endIndex);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A parse problem is only logged; version text never stops initialization.
                        Common.Log.Write(e);
                    }
                }
                // Latch numbers are requested even when the HAL is null or no CBI tag was found.
                mInitializedInterface.SendCommandToDevice(new GetInstalledLatchNumbersCommand(OnGetInstalledLatchNumbersResult));
            }
            else
            {
                FinishProcess(new ConditionInfo(ConditionCodes.ProcessFailure, ConditionLocations.CbiBoard_GetFirmwareVersionsResultFailed));
            }
        }

        private void OnGetInstalledLatchNumbersResult(CommandResults result, List<int> installedLatchNumbers)
        {
            if (result == CommandResults.Success)
            {
                // Without module items there is nothing to compare the latches against, so the
                // process ends with a configuration-parse condition.
                if (mFxSetup?.SetupInfo?.ModuleItems == null)
                {
                    FinishProcess(new ConditionInfo(ConditionCodes.FxCbiConfigurationParseFailure, ConditionLocations.CbiBoard_ConnectionSuccess, $"{GUIStrings.Undefined} - {GUIStrings.ToolReturnDoorConfiguration}"));
                    return;
                }

                // Any latch still at the unassigned address fails the check before the lists are
                // compared.
                if (installedLatchNumbers.Contains(AbstractDralaNixCommandProvider.UNASSIGNED_LATCH_ADDRESS))
                {
                    FinishProcess(new ConditionInfo(ConditionCodes.FxCbiConfigurationInvalidAddress, ConditionLocations.CbiBoard_ConnectionSuccess, $"{GUIStrings.Undefined} - {GUIStrings.FxLatchAddressAssignment}"));
                    return;
                }

                // Only module items whose type has an addressable latch are expected to report a
                // latch number.
                List<int> expectedLatchNumbers = mFxSetup?.SetupInfo?.ModuleItems?.Where(i => i.ItemType.HasAddressableLatch()).Select(i => i.Address).ToList();

                // For example, expected [1,2,3] and installed [1,2,4] have equal counts, but
                // Except leaves [3], so the message lists 3 as missing and 4 as not expected.
                if (expectedLatchNumbers.Count != installedLatchNumbers.Count || expectedLatchNumbers.Except(installedLatchNumbers).Count() != 0)
                {
                    var lockerHubLatchMissingNumbers = expectedLatchNumbers.Except(installedLatchNumbers).ToList();
                    var otherLatchNumbers = installedLatchNumbers.Except(expectedLatchNumbers).ToList();
                    string msg = "";

                    if (expectedLatchNumbers.Count != installedLatchNumbers.Count)
                    {
                        msg += $"Expected latch count {expectedLatchNumbers.Count}, reported latch count {installedLatchNumbers.Count}";
                    }
                    if (lockerHubLatchMissingNumbers.Count > 0)
                    {
                        msg += $"Expected latches not reported: {string.Join(",", lockerHubLatchMissingNumbers)}\n";
                    }
                    if (otherLatchNumbers.Count > 0)
                    {
                        msg += $"Reported latches not expected: {string.Join(",", otherLatchNumbers)}\n";
                    }

                    Common.Log.Write(Common.Log.Type.Warning, msg);
                    FinishProcess(new ConditionInfo(ConditionCodes.FxCbiConfigurationInvalidAddresses, ConditionLocations.CbiBoard_ConnectionSuccess, msg));
                    return;
                }

                if (mBypassOpenDoorCheck)
                {
                    Common.Log.Write(Common.Log.Type.Warning, "Bypassing check for open doors");
                    // Calling the door handler directly with an empty list ends in Success without
                    // sending a command.
                    OnGetDoorOpenStatusResult(CommandResults.Success, new List<int>());
                    return;
                }

                // Only the configured latch numbers are queried; the reply lists the doors that
                // are open.
                mInitializedInterface.SendCommandToDevice(new GetDoorOpenStatusCommand(expectedLatchNumbers, OnGetDoorOpenStatusResult));
            }
            else
            {
                FinishProcess(new ConditionInfo(ConditionCodes.ProcessFailure, ConditionLocations.CbiBoard_GetLatchNumbersResultFailed));
            }
        }

        private void OnGetDoorOpenStatusResult(CommandResults results, List<int> list)
        {
            if (results == CommandResults.Success)
            {
                // check for success
                if (list.Count == 0)
                {
                    FinishProcess(new ConditionInfo(ConditionCodes.Success, ConditionLocations.CbiBoard_ConnectionSuccess));
                    return;
                }

                Common.Log.Write("Unexpected door open status.  Open doors: " + string.Join(", ", list));
                // Open doors end the process with a mismatch condition, which FinishProcess still
                // treats as a case that keeps the board.
                FinishProcess(new ConditionInfo(ConditionCodes.FxCbiConfigFileLatchDoorIdMismatch, ConditionLocations.Plc_CabinetDoorOpenWhenPowerOn, $"{GUIStrings.LockerHubUnexpectedDoorsOpenDetectedErrorMsg}\n{string.Join(", ", list)}"));
            }
            else
            {
                FinishProcess(new ConditionInfo(ConditionCodes.ProcessFailure, ConditionLocations.Plc_CabinetDoorOpenWhenPowerOn));
            }
        }

        private void FinishProcess(ConditionInfo result)
        {
            lock (mResultsLock)
            {
                // Only the first result counts; later calls from the timer or from late callbacks
                // are ignored.
                if (!mResultsSent)
                {
                    mResultsSent = true;

                    if (mHardwareInterface != null)
                    {
                        // Detaching first stops further connection events from starting new steps
                        // after the result is fixed.
                        mHardwareInterface.ConnectionChangedEvent -= OnHardwareInterfaceConnectionChanged;
                    }

                    Common.Log.Write("Cbi initializer result " + result?.DevInfo());

                    if (mTimeoutTimer != null)
                    {
                        mTimeoutTimer.StopTimer();
                        mTimeoutTimer.Dispose();
                        mTimeoutTimer = null;
                    }

                    // Success and the listed configuration conditions keep the connected board for
                    // the caller, so it can still be used; any other condition disposes the
                    // hardware.
                    if (result.Condition == ConditionCodes.Success ||
                        result.Condition == ConditionCodes.FxCbiConfigurationParseFailure ||
                        result.Condition == ConditionCodes.FxCbiConfigurationInvalidAddress ||
                        result.Condition == ConditionCodes.FxCbiConfigurationInvalidAddresses ||
                        result.Condition == ConditionCodes.FxCbiConfigFileLatchDoorIdMismatch)
                    {
                        if (mBareBonesInitializeMode && mBareBonesResult != null)
                        {
                            // In bare-bones mode the board goes into the caller's wrapper and the
                            // HAL is left untouched.
                            mBareBonesResult.Hardware = mInitializedInterface;
                        }
                        else
                        {
                            mHal.DoorControlInterface = mInitializedInterface;
                            mHal.DoorStateChangeInterface = mInitializedInterface?.DoorStateChangeEventProvider;
                        }
                    }
                    else
                    {
                        DisposeHardwareInterface();
                    }

                    // The callback runs while the lock is held, after the hardware has been handed
                    // over or disposed.
                    mCallback?.Invoke(result);
                }
            }
        }

        /// <summary>
        /// Receives the connected board in bare-bones mode, filled in by FinishProcess before the
        /// callback runs.
        /// </summary>
        public class HardwareWrapper
        {
            public IHardwareCommandExecuter Hardware { get; set; }
        }
    }
}
