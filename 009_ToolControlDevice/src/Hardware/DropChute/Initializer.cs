/*
 * Runs the drop-chute start-up check: if the fixture setup has no chute drop-off door, it reports
 * success at once without touching hardware. Otherwise it creates the door and scanner
 * controllers, initialises the scanner, and then opens and closes the chute, each step under its
 * own timeout timer. Every outcome, whether a failed step, an expired timer or a successful close,
 * ends in FinishProcess. FinishProcess uses mResultsLock and mResultsSent so that the parent
 * callback gets one result only, and any response arriving after that is logged and dropped. On
 * success, or on an operational-mode warning, the new controllers are handed to the hardware
 * layer.
 */
using System;
using System.Linq;
using Common;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.LockerHub;
using ToolControlDevice.Hardware.LockerHub.DropChute;
using ToolControlGUI;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.DropChute
{
    public class Initializer : IHardwareInitializer
    {
        public event Action<string> StatusUpdated;

        private readonly ILockerHubMainHw mHw;
        private readonly ILockerHubHAL mHal;
        /// <summary>
        /// Set by Start. It receives the single final result of the whole sequence.
        /// </summary>
        private Action<ConditionInfo> mCallback;

        private IDropChuteDoors mDropChuteDoorInterface;
        private IDropChuteScanner mDropChuteScannerInterface;

        private TimerWithStatusUpdate mTimeoutTimer;
        /// <summary>
        /// Set once inside FinishProcess under mResultsLock. After that, late command responses and
        /// timer expiries are ignored.
        /// </summary>
        private bool mResultsSent = false;
        private readonly object mResultsLock = new object();

        public Initializer(ILockerHubMainHw hw)
        {
            mHw = hw;
            mHal = mHw?.HardwareLayer;
        }

        public void Start(Action<ConditionInfo> callback)
        {
            mCallback = callback;

            // The null-conditional chain gives null when the hardware, the setup or the item list
            // is missing, and the "== true" test turns that into false. A missing setup is
            // therefore treated the same as a setup with no drop-off door: both report success.
            if (!(mHw?.FxSetup?.SetupInfo.GetListOfModuleItems()?.Any(i => i.ItemType == FxModuleItemTypes.ChuteDropOffDoor) == true))
            {
                mCallback?.Invoke(new ConditionInfo(ConditionCodes.Success, ConditionLocations.DropChuteZebraScanner));
                return;
            }

            mDropChuteDoorInterface = new DropChuteDoorController();
            mDropChuteScannerInterface = new DropChuteScannerController();
            // The scanner is initialised before the door sequence starts. Start returns after
            // OpenDropChute, and the rest of the sequence continues through command callbacks and
            // the timer.
            mDropChuteScannerInterface.Init();
            mTimeoutTimer = new TimerWithStatusUpdate();
            OpenDropChute();
        }

        private void StartTimer(string message, ConditionLocations location)
        {
            // When the timer expires, the result is FailedTimeout tagged with the location of the
            // step that was running. Status text from the timer is forwarded through
            // StatusUpdated.
            mTimeoutTimer.StartTimer(20, message, x => StatusUpdated?.Invoke(x), () => FinishProcess(new ConditionInfo(ConditionCodes.FailedTimeout, location)));
        }

        private void OpenDropChute()
        {
            // A successful open chains straight into CloseDropChute, so the order is always open,
            // then close, then report success from the close step.
            DropChuteCommand(mDropChuteDoorInterface.OpenChute, CloseDropChute, ConditionLocations.DropChuteOpen, GUIStrings.Opening);
        }

        private void CloseDropChute()
        {
            DropChuteCommand(mDropChuteDoorInterface.CloseChute, () => FinishProcess(new ConditionInfo(ConditionCodes.Success, ConditionLocations.DropChuteClose)), ConditionLocations.DropChuteClose, GUIStrings.Closing);
        }

        /// <summary>
        /// Starts a timer for the step, then issues the command. The response stops the timer, and
        /// any result already sent makes the response a no-op. On success the next action runs; on
        /// failure the command's condition and details are reported at this step's location.
        /// </summary>
        private void DropChuteCommand(Action<Action<ConditionInfo>> commandWithCallback, Action successAction, ConditionLocations location, string commandTitle)
        {
            StartTimer(GUIStrings.DropChute + ": " + commandTitle, location);
            commandWithCallback.Invoke(result =>
            {
                mTimeoutTimer?.StopTimer();

                lock (mResultsLock)
                {
                    // The check uses the same lock as FinishProcess, so a response racing the
                    // timeout sees whether the timeout already reported.
                    if (mResultsSent)
                    {
                        Log.Write(Log.Type.Warning, $"Ignoring post-timeout response ({nameof(result)} = {result}");
                        return;
                    }
                }

                if (result.Condition == ConditionCodes.Success)
                {
                    successAction.Invoke();
                }
                else
                {
                    StatusUpdated?.Invoke(GUIStrings.DropChute + ": " + commandTitle + " (" + GUIStrings.Failed + ")");
                    FinishProcess(new ConditionInfo(result.Condition , location, result.Details));
                }
            });
        }

        private void FinishProcess(ConditionInfo result)
        {
            lock (mResultsLock)
            {
                // The timeout warning and status text are emitted even when a result was already
                // sent, because this check comes before the mResultsSent test.
                if (result.Condition == ConditionCodes.FailedTimeout)
                {
                    Log.Write(Log.Type.Warning, "Timeout");
                    StatusUpdated?.Invoke(GUIStrings.DropChute + ": " + GUIStrings.Timeout);
                }

                if (!mResultsSent)
                {
                    mResultsSent = true; //flag that this function already sent results to parent

                    if (result.Condition == ConditionCodes.Success)
                    {
                        StatusUpdated?.Invoke(GUIStrings.Success);
                    }

                    // The timer is disposed and nulled here. The null-conditional StopTimer in
                    // DropChuteCommand tolerates a response that arrives after this point.
                    if (mTimeoutTimer != null)
                    {
                        mTimeoutTimer.StopTimer();
                        mTimeoutTimer.Dispose();
                        mTimeoutTimer = null;
                    }

                    // The controllers are published to the hardware layer only on Success or
                    // Warning_OperationalMode. On any other result the hardware layer is left
                    // unchanged.
                    if (result.Condition == ConditionCodes.Success || result.Condition == ConditionCodes.Warning_OperationalMode)
                    {
                        if (mHal != null)
                        {
                            mHal.DropChuteDoorInterface = mDropChuteDoorInterface;
                            mHal.DropChuteScannerInterface = mDropChuteScannerInterface;
                        }
                    }
                    // The parent callback is invoked while mResultsLock is still held.
                    mCallback?.Invoke(result);
                }
            }
        }
    }
}
