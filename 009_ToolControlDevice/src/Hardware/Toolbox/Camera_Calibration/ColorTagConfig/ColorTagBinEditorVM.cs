/*
 * Backs an editor for the six colour-tag transition positions that all cameras share. The
 * constructor reads camera 0's 18 zoom-id offsets, converts them to six positions, and wraps each
 * one in a ColorTagBinDisplay linked to its neighbours in a ring. The user edits those displays,
 * can restore defaults, or can preview the unsaved values on every camera after switching the
 * system to unlocked maintenance mode. FinishRequest validates, asks for confirmation, writes the
 * converted 18 offsets to each camera in turn, logs the change and updates the local calibration
 * copies. FinishRequest and CancelRequest block their caller on a ManualResetEvent until dialog
 * answers or device callbacks release it, and both can end in FinishAndCleanUp.
 */
using Common;
using GuiShared;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Commands;
using GuiShared.ViewModels;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.LocalizedText;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration.ColorTagConfig
{
    public class ColorTagBinEditorVM : NotifyPropertyChangedBase, IStandardOverlayContent, IDisposable
    {
        /// <summary>
        /// The cameras store 18 zoom-id offsets, in six groups of three measured from a colour
        /// centre; ConvertCameraZoomIdBinsToColorBoundaries reads back only six of them, one per
        /// transition.
        /// </summary>
        private const int NumberOfZoomIdBins = 18;
        /// <summary>
        /// Distance between neighbouring colour centres on the transition scale: the centres sit at
        /// 0, 84, 168 and 252, and the conversions treat 252 as wrapping back to 0.
        /// </summary>
        private const int NumberOfPixelsCenter = 84;
        /// <summary>
        /// Upper limit for every stored zoom-id offset;
        /// ConvertColorTransitionBoundariesToCameraZoomIdBins clamps each entry into 0..50.
        /// </summary>
        private const int MaxColorBinDist = 50;

        /// <summary>
        /// The six colour transitions edited on screen; one full hue turn is the three colour
        /// centre spans (252), so each bin is ideally 42 wide.
        /// </summary>
        public const int NUM_BINS = 6;
        public const int DESIRED_BIN_WIDTH = NumberOfPixelsCenter * 3 / NUM_BINS;
        /// <summary>
        /// Neighbouring transitions may move together only until they would meet.
        /// </summary>
        public const int MIN_BIN_TO_BIN_DISTANCE = 1;

        /// <summary>
        /// Raised before restore, cancel and finish so the subscriber can refresh from the machine
        /// first; the delegate is invoked synchronously, so those methods continue only after the
        /// handlers return.
        /// </summary>
        public event Action UpdateInfoRequested;

        private readonly IDeviceInfo mInfo;
        private readonly ToolboxHardware mToolboxHardware;
        private readonly Action<object> mOnFinishedCallback;
        /// <summary>
        /// Set when the last FinishRequest ended in a device error; FinishAndCleanUp then
        /// reinitializes the hardware before reporting that the editor is finished.
        /// </summary>
        private bool mSavedFailed;
        /// <summary>
        /// Becomes true once live view has switched the system to MaintenanceUnlocked, and nothing
        /// here clears it. It makes FinishRequest skip its own mode switches and makes
        /// FinishAndCleanUp show the drawer warning and then return to Production.
        /// </summary>
        private bool mUnlockMaintenanceModeActive = false;

        /// <summary>
        /// Six displays with indices 0..5, each owning the transition between the colour pair it is
        /// given; their order matches the six-entry arrays used by the converters.
        /// </summary>
        public List<ColorTagBinDisplay> BinDisplayList { get; }

        /// <summary>
        /// False while a save is in flight. It is set back to true on a validation failure, a user
        /// cancel or a device error, and stays false only after a successful save closes the
        /// editor.
        /// </summary>
        public bool CanCancel { get; private set; } = true;

        public ColorTagBinEditorVM(IDeviceInfo info, ToolboxHardware toolboxHardware, Action<object> onFinishedCallback)
        {
            mInfo = info;
            mToolboxHardware = toolboxHardware;
            mOnFinishedCallback = onFinishedCallback;

            //Only the first camera has calibration data that matters, it is the same across all cameras
            var cal = toolboxHardware.HardwareLayer.CameraCalibrationDataSet[0];

            // Defaults arrive as a raw 18-entry zoom-id array and go through the same conversion
            // as the live values, so each display can restore its own transition.
            var default_cameraampValues = CameraCalibrationData.GetDefaultColorTagBins();

            //THE USER BUTTONS ON THIS SCREEN.
            RestoreDefaultsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.RestoreColorDefaults)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x =>
                {
                    RestoreDefaultsCommandExecute();
                }
            };

            LaunchLiveViewCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.ViewColorCameraIdCommand)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x =>
                {
                    LaunchLiveViewCommandExecute();
                }
            };


            // Both conversions throw ArgumentException unless the array has exactly 18 entries.
            var cameraAmpTransitionPositions = ConvertCameraZoomIdBinsToColorBoundaries(cal.ZoomIdColorBins);
            var default_cameraAmpTransitionPositions = ConvertCameraZoomIdBinsToColorBoundaries(default_cameraampValues);


            BinDisplayList = new List<ColorTagBinDisplay>
            { 
                new ColorTagBinDisplay(0,cameraAmpTransitionPositions, TagColors.Red,TagColors.Yellow,mInfo,default_cameraAmpTransitionPositions),
                new ColorTagBinDisplay(1,cameraAmpTransitionPositions, TagColors.Yellow,TagColors.Green,mInfo,default_cameraAmpTransitionPositions),
                new ColorTagBinDisplay(2,cameraAmpTransitionPositions, TagColors.Green,TagColors.Blue,mInfo,default_cameraAmpTransitionPositions),
                new ColorTagBinDisplay(3,cameraAmpTransitionPositions, TagColors.Blue,TagColors.Magenta,mInfo,default_cameraAmpTransitionPositions),
                new ColorTagBinDisplay(4,cameraAmpTransitionPositions, TagColors.Magenta,TagColors.Orange,mInfo,default_cameraAmpTransitionPositions),
                new ColorTagBinDisplay(5,cameraAmpTransitionPositions, TagColors.Orange,TagColors.Red,mInfo,default_cameraAmpTransitionPositions),
            };

            // Links the displays into a ring so that transition 5 (orange to red) sits next to
            // transition 0 (red to yellow), matching the way the scale wraps from 252 back to 0.
            for (var ii = 0; ii < 5; ii++)
            {
                BinDisplayList[ii].RightNeighbor = BinDisplayList[ii + 1];
            }
            BinDisplayList[5].RightNeighbor = BinDisplayList[0];
            BinDisplayList[0].LeftNeighbor = BinDisplayList[5];
            for (var ii = 1; ii < 6; ii++)
            {
                BinDisplayList[ii].LeftNeighbor = BinDisplayList[ii - 1];
            }
        }

        public ICommand RestoreDefaultsCommand { get; }
        /// <summary>
        /// Only puts each display's default into its text; nothing reaches the cameras until
        /// FinishRequest writes it.
        /// </summary>
        private void RestoreDefaultsCommandExecute()
        {
            //UPDATE INFO FROM THE MACHINE
            UpdateInfoRequested?.Invoke();

            //Restore defaults for all of the bins that we display
            BinDisplayList.ForEach(b => b.CameraValueString = b.DefaultValue.ToString());
        }

        /// <summary>
        /// Hosts this instance as the content of a standard overlay titled with the colour-ID
        /// settings strings.
        /// </summary>
        public void Launch()
        {
            new StandardOverlayVM(mInfo, GUIStrings.ColorIdTag + ": " + GUIStrings.Settings, this, helpMenuKey: HelpMenuKey.Undefined).Launch();
        }

        /// <summary>
        /// A null toolboxHardware, or one whose SupportsLogin is not true, yields
        /// ColorIdConfigRequiresLogin; only SupportsLogin == true yields Success.
        /// </summary>
        public static ConditionInfo PreConditionCheck(ToolboxHardware toolboxHardware)
        {
            return new ConditionInfo(toolboxHardware?.SupportsLogin == true ? ConditionCodes.Success : ConditionCodes.ColorIdConfigRequiresLogin, ConditionLocations.PreConditionCheckColorIdConfig);
        }

        /// <summary>
        /// True only when every display validates and at least one new value differs from the value
        /// read at start. For example, editing one transition and then entering its old value again
        /// gives false.
        /// </summary>
        public bool CanFinish
        {
            get
            {
                //Validation has passed for all of the bins
                if (!BinDisplayList.TrueForAll(b => b.IsValid(out _, true)))
                {
                    return false;
                }

                //At least one of the bins was changed compared to the previous values
                return BinDisplayList.Any(b => b.GetNewBinValue() != b.PreviousCameraValue);
            }
        }

        /// <summary>
        /// Returns true when the editor may close. With valid pending changes it asks whether to
        /// discard them: discarding runs FinishAndCleanUp and returns true, while choosing to
        /// return keeps the editor open and returns false. With no changes it runs FinishAndCleanUp
        /// directly and returns true.
        /// </summary>
        public bool CancelRequest()
        {
            //Wait until we have updated from the machine to evaluate
            UpdateInfoRequested?.Invoke();

            using var resetEvent = new ManualResetEvent(false);

            bool allowCancel = true;

            void queryCancel()
            {
                if (CanFinish)
                {
                    new DialogOverlayVM(GUIStrings.UnsavedChangesWarning, mInfo, discardChanges =>
                    {
                        if (discardChanges)
                        {
                            FinishAndCleanUp();
                            resetEvent.Set();
                        }
                        else
                        {
                            allowCancel = false;
                            resetEvent.Set();
                        }
                    }, GUIStrings.UnsavedChangesDiscardOption, GUIStrings.UnsavedChangesReturnOption).Launch();
                }
                else
                {
                    FinishAndCleanUp();
                    resetEvent.Set();
                }
            }

            queryCancel();
            // Blocks this thread until the dialog callback or the no-change branch sets the event,
            // so allowCancel holds its final value when it is read below.
            resetEvent.WaitOne();

            return allowCancel;
        }

        /// <summary>
        /// Disposes the displays first. In unlocked maintenance mode it waits for the drawer
        /// warning to be acknowledged, switches to Production, then reinitializes; otherwise it
        /// reinitializes only after a failed save. mOnFinishedCallback runs last on both paths, and
        /// in the unlocked case only after the mode switch reports back.
        /// </summary>
        private void FinishAndCleanUp()
        {
            Dispose();
            if (mUnlockMaintenanceModeActive)
            {
                new GuiShared.ViewModels.MessageOverlayVM(GUIStrings.CloseDrawersWarning, mInfo, () =>
                {
                    mToolboxHardware.HardwareLayer.SetSystemModeManaged(new ToolBoxSecureHelper(mInfo, SystemModes.Production, result =>
                    {
                        mInfo.HardwareLayer.Reinitialize();
                        mOnFinishedCallback?.Invoke(null);
                    }, true, false));
                }).Launch();
            }
            else
            {
                if (mSavedFailed)
                {
                    mInfo.HardwareLayer.Reinitialize();
                }
                mOnFinishedCallback?.Invoke(null);
            }
        }

        public void Dispose()
        {
            BinDisplayList.ForEach(bd => bd.Dispose());
        }

        /// <summary>
        /// Saves the edited transitions to every camera and returns true when the editor should
        /// close. It returns false if the user declines the confirmation, throws
        /// ToolControlValidationException for invalid input, and throws ToolControlException for
        /// device errors. The work runs as a chain of callbacks (confirm, lock, write each camera,
        /// unlock) while this thread waits on resetEvent.
        /// </summary>
        public bool FinishRequest()
        {
            //Wait until we have updated from the machine to evaluate
            UpdateInfoRequested?.Invoke();

            using var resetEvent = new ManualResetEvent(false);

            bool finished = true;
            CanCancel = false;
            mSavedFailed = false;

            // Cameras are written one at a time by draining this queue; each successful write
            // dequeues the next camera.
            var cameraQueue = new Queue<IHardwareCommandExecutorWithErrorEvent>(mToolboxHardware.HardwareLayer.CameraSetInterface);
            ConditionInfo errorInfo = null;

            // Runs inside the please-wait overlay and returns once the shared event is set, which
            // ends the overlay; any exception thrown by the wait is swallowed.
            void WaitForSave()
            {
                //Launch a pleaseWait that will release if there is an error throw
                try
                {
                    resetEvent.WaitOne();
                }
                catch { }
            }

            //Pleasewait that will be selfdestructed in the WaitForSave Method 
            new PleaseWaitVM(WaitForSave, GUIStrings.PleaseWait, mInfo, ConditionLocations.FinishColorIdBinChange).Launch();

            var errors = GetValidationErrors();
            if (errors.Count == 0)
            {
                // The six displayed transitions become the 18 clamped offsets that every camera
                // receives and every calibration copy later stores.
                int[] updated_Camera_ZoomIdBinValues = ConvertColorTransitionBoundariesToCameraZoomIdBins(GetCurrentDisplayedBinValues());
                //Launch a question about if the user wants to save or not
                void startColorBinCalWrite()
                {
                    new DialogOverlayVM(GUIStrings.ColorTagBinChangeWarning, mInfo, userIsSure =>
                    {
                        if (userIsSure)
                        {
                            writeNewBinsToOptoBoards();
                            return;
                        }
                        Log.Write("User cancelled");
                        // ProcessCancelled is treated below as a user decision rather than a
                        // failure: the editor stays open and nothing is thrown.
                        errorInfo = new ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.ColorIdBinChangeUserCancel);
                        resetEvent.Set();
                    }, GUIStrings.Save, GUIStrings.Cancel).Launch();
                }

                //Switch to maintenance while in the please wait Ui loop
                void writeNewBinsToOptoBoards()
                {
                    // Live view has already put the system in unlocked maintenance mode, so no
                    // MaintenanceLocked switch is sent and writing starts at once.
                    if (mUnlockMaintenanceModeActive)
                    {
                        locked();
                        return;
                    }
                    mToolboxHardware.HardwareLayer.SetSystemModeInterface.SendCommandToDevice(new SetSystemModeCommand(SystemModes.MaintenanceLocked, result =>
                    {
                        ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ColorCalFinishMaintenanceSwitch, mInfo, () =>
                        {
                            if (result == CommandResults.Success)
                            {
                                locked();
                            }
                            else
                            {
                                // A failed mode switch ends the chain before any camera is
                                // written.
                                errorInfo = new ConditionInfo(ConditionCodes.SyncronizationFailure, ConditionLocations.ColorCalFinishMaintenanceSwitch);
                                resetEvent.Set();
                            }
                        });
                    }));
                }

                // Write one board at a time, with the config lock off
                void locked()
                {
                    // Recursion through the success callback walks the queue; each call sends the
                    // same 18-entry array to the next camera.
                    var camera = cameraQueue.Dequeue();
                    camera.SendCommandToDevice(new SetCameraOperationalOptionsCommand(true, result =>
                    {
                        //THIS THE CALLBACK FROM SETTING THE CAMERA BIN VALUES
                        ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.ColorCalFinishCameraWrite, mInfo, () =>
                        {
                            if (result == CommandResults.Success)
                            {
                                if (cameraQueue.Count != 0)
                                {
                                    locked();
                                }
                                else
                                {
                                    //Log the event
                                    var previousValues = BinDisplayList.Select(b => b.PreviousCameraValue).ToArray();
                                    var currentValues = BinDisplayList.Select(b => b.GetNewBinValue()).ToArray();

                                    // The event log receives the six previous and six new
                                    // transitions in display order. Afterwards every calibration
                                    // copy is assigned the same array instance, so all the copies
                                    // share it.
                                    mInfo.SaveEventLogToDatabase(CalibrationLogBuilder.ColorTagBinsChanged(mInfo.EventInfo, previousValues, currentValues));

                                    //If we are finished>Update the local copies of the calibration data
                                    mToolboxHardware.HardwareLayer.CameraCalibrationDataSet.ForEach(cds => cds.ZoomIdColorBins = updated_Camera_ZoomIdBinValues);

                                    // Back to non-maintenance mode
                                    unlocked();
                                }
                            }
                            else
                            {
                                // A timeout maps to CommandResponseTimeout and any other failure
                                // to CommandErrorResponse, with the failing camera's DeviceId in
                                // the message; cameras still in the queue are not written.
                                errorInfo = new ConditionInfo(result == CommandResults.Timeout ? ConditionCodes.CommandResponseTimeout : ConditionCodes.CommandErrorResponse,
                                    ConditionLocations.ColorCalFinishCameraWrite, $"{GUIStrings.Camera} #{camera.DeviceId}");
                                resetEvent.Set();
                            }
                        });
                    }, updated_Camera_ZoomIdBinValues));
                }

                // In unlocked maintenance mode the mode is left unchanged here, because
                // FinishAndCleanUp sends the Production switch after the drawer warning.
                void unlocked()
                {
                    if (mUnlockMaintenanceModeActive)
                    {
                        //Call back HERE. Exit the "Please Wait". Let the method under this event handle the closing of the please wait
                        resetEvent.Set();
                        return;
                    }
                    mToolboxHardware.HardwareLayer.SetSystemModeInterface.SendCommandToDevice(new SetSystemModeCommand(SystemModes.Production,
                        result =>
                        {
                            if (result == CommandResults.Success)
                            {
                                //Call back HERE. Exit the "Please Wait"
                                resetEvent.Set();
                                return;
                            }
                            errorInfo = new ConditionInfo(ConditionCodes.SyncronizationFailure, ConditionLocations.ColorCalFinishOperationalSwitchFailure);
                            resetEvent.Set();
                        }));
                }
                // Starts the chain; every path from here ends by setting resetEvent exactly once.
                startColorBinCalWrite();
            }
            else
            {
                //We have invalid contents
                CanCancel = true;
                // Releases the please-wait before throwing; otherwise WaitForSave would keep it
                // open.
                resetEvent.Set();
                throw new ToolControlValidationException(ConditionLocations.ValidationErrorForColorIdConfig, errors);
            }
            // Waits for the chain to finish. A ManualResetEvent stays signalled once set, so this
            // wait and the one in WaitForSave both return.
            resetEvent.WaitOne();

            //RESULTS	 
            if (errorInfo?.Condition == ConditionCodes.ProcessCancelled)
            {
                CanCancel = true;
                finished = false;
            }
            else if (errorInfo != null) //Real error
            {
                CanCancel = true;
                // Makes the later FinishAndCleanUp reinitialize the hardware.
                mSavedFailed = true;
                throw new ToolControlException(errorInfo);
            }
            else
            {
                Log.Write("Success");
            }

            if (finished)
            {
                FinishAndCleanUp();
            }

            return finished;
        }

        /// <summary>
        /// Collects one ValidationError for each invalid display; an empty list means all six pass.
        /// </summary>
        private List<ValidationError> GetValidationErrors()
        {
            var validationErrors = new List<ValidationError>();
            BinDisplayList.ForEach(b =>
            {
                if (!b.IsValid(out var error, true))
                {
                    validationErrors.Add(error);
                }
            });
            return validationErrors;
        }

        /// <summary>
        /// Returns the six transitions in display order, the layout both converters expect.
        /// </summary>
        private int[] GetCurrentDisplayedBinValues()
        {
            var currentDisplayBins = BinDisplayList.Select(b => b.GetNewBinValue()).ToArray();
            return currentDisplayBins;
        }

        public ICommand LaunchLiveViewCommand { get; }
        /// <summary>
        /// Validates the input and then opens the camera views. Unless live view has already
        /// unlocked maintenance mode, it first switches to MaintenanceUnlocked through
        /// ToolBoxSecureHelper and opens the views only if that switch reports Success. The system
        /// then stays unlocked until FinishAndCleanUp.
        /// </summary>
        private void LaunchLiveViewCommandExecute()
        {
            var validationErrors = GetValidationErrors();
            if (validationErrors.Count == 0)
            {
                var currentDisplayBins = GetCurrentDisplayedBinValues();

                if (!mUnlockMaintenanceModeActive)
                    mToolboxHardware.HardwareLayer.SetSystemModeManaged(new ToolBoxSecureHelper(mInfo, SystemModes.MaintenanceUnlocked, result => 
                    { //I am within a thread pool
                        ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.TransitionColorBinsLiveView, mInfo, () =>
                        {
                            if (result == ConditionCodes.Success)
                            {
                                // Set before the views open, so a later save or close knows the
                                // system is in unlocked maintenance mode.
                                mUnlockMaintenanceModeActive = true;
                                LaunchCameraViews(currentDisplayBins);
                            }
                            else
                            {
                                new ErrorMessageOverlayVM(new ConditionInfo(ConditionCodes.SyncronizationFailure, ConditionLocations.TransitionColorGodsView), mInfo)
                                    .Launch();
                            }
                        });
                    }, false, false));
                else
                    LaunchCameraViews(currentDisplayBins);
            }
            else
            {
                throw new ToolControlValidationException(ConditionLocations.ValidationErrorForColorIdConfig, validationErrors);
            }
        }

        /// <summary>
        /// Creates one CameraControllerColorBinAdjust per camera, paired by index with its
        /// calibration copy and given the live BinDisplayList; the array passed in is used only for
        /// the log line.
        /// </summary>
        private void LaunchCameraViews(int[] displayBinDebugValues)
        {
            Log.Write($"Launching all camera views with temporary bins: {string.Join(",", displayBinDebugValues)}");

            new MultiCameraControllerVM(null, mToolboxHardware.HardwareLayer.CameraSetInterface.Select((c, idx) => new CameraControllerColorBinAdjust(c, mInfo, mToolboxHardware.HardwareLayer.CameraCalibrationDataSet[idx], BinDisplayList, mToolboxHardware.HardwareLayer.SetSystemModeInterface)).ToList<CameraController>(), mInfo, GUIStrings.ColorBinDiagnostics).Launch();
        }

        /// <summary>
        /// Reads the six transitions from offsets 1, 4, 7, 10, 13 and 16, adding each to or
        /// subtracting it from the centres 0, 84, 168 and 252. For example, offsets of 21 in those
        /// slots give 21, 63, 105, 147, 189 and 231, spaced by DESIRED_BIN_WIDTH, which is 42.
        /// Throws unless the input has 18 entries.
        /// </summary>
        public static int[] ConvertCameraZoomIdBinsToColorBoundaries(int[] cameraZoomIdBins)
        {
            if (cameraZoomIdBins.Length != NumberOfZoomIdBins)
            {
                throw new ArgumentException($"Expected input array length {NumberOfZoomIdBins}, was {cameraZoomIdBins.Length}");
            }
            return new[]
            {
                cameraZoomIdBins[1],
                NumberOfPixelsCenter - cameraZoomIdBins[4],
                NumberOfPixelsCenter + cameraZoomIdBins[7],
                (NumberOfPixelsCenter * 2) - cameraZoomIdBins[10],
                (NumberOfPixelsCenter * 2) + cameraZoomIdBins[13],
                (NumberOfPixelsCenter * 3) - cameraZoomIdBins[16]
            };
        }

        /// <summary>
        /// Builds six triples, each holding the distance of three consecutive transitions from one
        /// colour centre. Entries 0-2 measure above 0, 3-5 below 84, 6-8 above 84, 9-11 below 168,
        /// 12-14 above 168, and 15-17 below 252. Because 252 stands for 0 when wrapping, entry 0 is
        /// t5 - 252 and entry 17 works out to -t0.
        /// </summary>
        public static int[] ConvertColorTransitionBoundariesToCameraZoomIdBins(int[] transitionValues)
        {
            if (transitionValues.Length != 6)
            {
                throw new ArgumentException($"Expected input array length {6}, was {transitionValues.Length}");
            }
            var array = new int[NumberOfZoomIdBins];
            array[0] = transitionValues[5] - (NumberOfPixelsCenter * 3);
            array[1] = transitionValues[0];
            array[2] = transitionValues[1];
            array[3] = NumberOfPixelsCenter - transitionValues[0];
            array[4] = NumberOfPixelsCenter - transitionValues[1];
            array[5] = NumberOfPixelsCenter - transitionValues[2];
            array[6] = transitionValues[1] - NumberOfPixelsCenter;
            array[7] = transitionValues[2] - NumberOfPixelsCenter;
            array[8] = transitionValues[3] - NumberOfPixelsCenter;
            array[9] = (NumberOfPixelsCenter * 2) - transitionValues[2];
            array[10] = (NumberOfPixelsCenter * 2) - transitionValues[3];
            array[11] = (NumberOfPixelsCenter * 2) - transitionValues[4];
            array[12] = transitionValues[3] - (NumberOfPixelsCenter * 2);
            array[13] = transitionValues[4] - (NumberOfPixelsCenter * 2);
            array[14] = transitionValues[5] - (NumberOfPixelsCenter * 2);
            array[15] = (NumberOfPixelsCenter * 3) - transitionValues[4];
            array[16] = (NumberOfPixelsCenter * 3) - transitionValues[5];
            array[17] = (NumberOfPixelsCenter * 3) - (transitionValues[0] + (NumberOfPixelsCenter * 3));

            // Worked example with transitions 21, 63, 105, 147, 189 and 231: entry 1 is 21, entry
            // 2 is 63 clamped to 50, and entry 5 is 84 - 105 = -21 clamped to 0. Slots 1, 4, 7,
            // 10, 13 and 16 all stay 21, so converting back restores the transitions. A transition
            // whose own offset falls outside 0..50 does not come back unchanged.
            for (var i = 0; i < array.Length; i++)
            {
                //cant go lower than a camera at 0 offset, or higher than MaxColorBinDist
                array[i] = Math.Min(Math.Max(0, array[i]), MaxColorBinDist);
            }
            return array;
        }
    }
}
