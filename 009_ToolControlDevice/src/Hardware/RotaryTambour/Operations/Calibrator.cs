/*
 * Calibrates the motors of a rotary tambour tower by sending a queue of calibration commands one
 * after another while a please-wait overlay covers the screen. Start either queues every calibrate
 * mode or first asks the device for its status and queues only the modes that the status does not
 * report as calibrated. Each command's callback starts the next step, so steps never overlap. A
 * status request or a step that returns ProcStopping is retried once before the run gives up.
 * Every ending goes through Completed, which removes the overlay and reports one ConditionInfo to
 * the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using GuiShared;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.RotaryTambour.Commands;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.RotaryTambour.Operations
{
    internal class Calibrator
    {
        private readonly IDisplayManagerBase mDeviceInfo;
        private readonly Action<ConditionInfo> mCallback;
        private readonly bool mForceAllCalSteps;
        private AbstractOverlayBaseVM mBackgroundOverlay;
        private readonly IRotaryTambourController mTowerController;
        /// <summary>
        /// Pending calibrate modes, held in ascending enum order; each step dequeues one and the
        /// run succeeds once the queue is empty.
        /// </summary>
        private Queue<CalibrateCommand.CalibrateModes> mRequiredCalibrateModes;
        /// <summary>
        /// Set after one failed attempt so the next consecutive failure ends the run; the status
        /// request and the calibration steps share this flag, and any success clears it.
        /// </summary>
        private bool mLastOperationFailed;
        /// <summary>
        /// The mode whose command is in flight, kept so a ProcStopping result can resend it and
        /// errors can name it.
        /// </summary>
        private CalibrateCommand.CalibrateModes mCurrentMode;

        public Calibrator(IDisplayManagerBase deviceInfo, IRotaryTambourController towerController, Action<ConditionInfo> callback, bool forceAllCalSteps = false)
        {
            mDeviceInfo = deviceInfo;
            mTowerController = towerController;
            mCallback = callback;
            mForceAllCalSteps = forceAllCalSteps;
        }

        public void Start()
        {
            // The second lambda is the fallback for this block and ends the run with
            // UnhandledException.
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.Operation_RTT_Calibrator, mDeviceInfo,
            () =>
            {
                // Checked before the overlay is created, so this early exit leaves nothing on
                // screen to remove.
                if (mTowerController == null)
                {
                    mCallback?.Invoke(new ConditionInfo(ConditionCodes.TowerObjectNotInitialized, ConditionLocations.Operation_RTT_Calibrator));
                    return;
                }

                mBackgroundOverlay = PleaseWaitVM.PleaseWaitBackgroundCover(GUIStrings.CalibratingMotors, mDeviceInfo);
                if (mForceAllCalSteps)
                {
                    // Forced runs skip the status query and queue every calibrate mode, sorted by
                    // underlying value.
                    mRequiredCalibrateModes = new Queue<CalibrateCommand.CalibrateModes>(((CalibrateCommand.CalibrateModes[])Enum.GetValues(typeof(CalibrateCommand.CalibrateModes))).OrderBy(x => x));
                    StartNextCalStep();
                }
                else
                {
                    // Otherwise the status reply decides which modes are queued.
                    GetStatus();
                }
            }, 
            () =>
            {
                Completed(new ConditionInfo(ConditionCodes.UnhandledException, ConditionLocations.Operation_RTT_Calibrator));
            });
        }

        private void Completed(ConditionInfo result)
        {
            // Overlay is null if the run ended before Start created it.
            mBackgroundOverlay?.HardCancel(OverlayFinishTypes.HardCancel);

            mCallback?.Invoke(result);
        }

        private void GetStatus()
        {
            var command = new GetStatusAllCommand(OnStatusResponse);
            mTowerController.SendCommandToDevice(command);
        }

        private void OnStatusResponse(ConditionCodes result, string status)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.CallBack_RTT_Calibrator_GetStatus, mDeviceInfo,
            () =>
            {
                // A successful reply clears the failure flag, so a later step failure gets its own
                // single retry.
                if (result == ConditionCodes.Success)
                {
                    mLastOperationFailed = false;
                    mRequiredCalibrateModes = new Queue<CalibrateCommand.CalibrateModes>(GetRequiredCalibrateModesFromStatusResponse(status));
                    StartNextCalStep();
                }
                else
                {
                    // Two failed status requests in a row end the run with the device's result
                    // code; the first failure only sets the flag and asks again.
                    if (mLastOperationFailed)
                    {
                        Completed(new ConditionInfo(result, ConditionLocations.CallBack_RTT_Calibrator_GetStatus));
                    }
                    else
                    {
                        mLastOperationFailed = true;
                        GetStatus();
                    }
                }
            }, 
            () =>
            {
                Completed(new ConditionInfo(ConditionCodes.UnhandledException, ConditionLocations.CallBack_RTT_Calibrator_GetStatus));
            });
        }

        /// <summary>
        /// Starts from every calibrate mode and removes the one matched by each line that contains
        /// "c1". The first character selects it: L removes Stacks, S removes Columns, T followed by
        /// U removes UpperTambour, and T followed by anything else removes LowerTambour. For
        /// example "L c1\nTU c1" removes Stacks and UpperTambour and keeps the rest. Lines without
        /// "c1" are ignored, so an empty reply leaves every mode required.
        /// </summary>
        internal static List<CalibrateCommand.CalibrateModes> GetRequiredCalibrateModesFromStatusResponse(string statusResponse)
        {
            var requiredModes = ((CalibrateCommand.CalibrateModes[])Enum.GetValues(typeof(CalibrateCommand.CalibrateModes))).Cast<CalibrateCommand.CalibrateModes>().ToList();
            var cmdLines = statusResponse.Split('\n').ToList();
            foreach (string line in cmdLines)
            {
                if (line.Contains("c1"))
                {
                    switch (line[0])
                    {
                        case 'L':
                            requiredModes.Remove(CalibrateCommand.CalibrateModes.Stacks);
                            break;
                        case 'S':
                            requiredModes.Remove(CalibrateCommand.CalibrateModes.Columns);
                            break;
                        case 'T':
                            // A line such as "Tc1" has 'c' here and so counts as the lower
                            // tambour.
                            if (line[1] == 'U')
                            {
                                requiredModes.Remove(CalibrateCommand.CalibrateModes.UpperTambour);
                            }
                            else
                            {
                                requiredModes.Remove(CalibrateCommand.CalibrateModes.LowerTambour);
                            }
                            break;
                        // Lines that contain "c1" but start with another character, such as "c1"
                        // itself, are logged and remove nothing.
                        default:
                            Log.Write(Log.Type.Error, "Unexpected line format " + line);
                            break;
                    }
                }
            }
            // Sorting keeps the step order the same as on the forced path.
            return requiredModes.Distinct().OrderBy(x => x).ToList();
        }

        private void StartNextCalStep()
        {
            // An empty queue, including one left empty by the status reply, finishes the run with
            // Success without sending any command.
            if (mRequiredCalibrateModes.Count > 0)
            {
                mCurrentMode = mRequiredCalibrateModes.Dequeue();
                var command = new CalibrateCommand(mCurrentMode, OnCalStepResult);
                mTowerController.SendCommandToDevice(command);
            }
            else
            {
                // All steps completed, send final callback
                Completed(new ConditionInfo(ConditionCodes.Success, ConditionLocations.CallBack_RTT_Calibrator_FinalTerminate_CalibrateCommand));
            }
        }

        private void OnCalStepResult(ConditionCodes result, string status)
        {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.CallBack_RTT_Calibrator_CalibrateCommand, mDeviceInfo,
            () =>
            {
                // Success moves on to the next queued mode and clears the failure flag.
                if (result == ConditionCodes.Success)
                {
                    mLastOperationFailed = false;
                    StartNextCalStep();
                }
                else if (result == ConditionCodes.ProcStopping)
                {
                    // A second ProcStopping in a row ends the run and names the mode; the first
                    // one resends the same mode.
                    if (mLastOperationFailed)
                    {
                        Completed(new ConditionInfo(ConditionCodes.ProcStopping, ConditionLocations.CallBack_RTT_Calibrator_CalibrateCommand, mCurrentMode.ToString()));
                    }
                    else
                    {
                        mLastOperationFailed = true;
                        var command = new CalibrateCommand(mCurrentMode, OnCalStepResult);
                        mTowerController.SendCommandToDevice(command);
                        // Return here keeps the run going and waits for the resent command's
                        // callback.
                        return;
                    }
                }
                else
                {
                    // No retries for failed Cal Steps (should only occur in ERR condition)
                    Completed(new ConditionInfo(result, ConditionLocations.CallBack_RTT_Calibrator_CalibrateCommand, $"{mCurrentMode}: {status}"));
                }
            }, 
            () =>
            {
                // Fallback for an exception in this callback, reported with the calibration step's
                // location.
                Completed(new ConditionInfo(ConditionCodes.UnhandledException, ConditionLocations.CallBack_RTT_Calibrator_CalibrateCommand));
            });
        }
    }
}
