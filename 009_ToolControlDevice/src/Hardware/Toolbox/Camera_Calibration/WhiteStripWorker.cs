/*
 * Runs the white strip calibration over three drawer positions, listed as the bottom drawer,
 * drawer 2 and drawer 1. Each finished task stores its finders in per-camera arrays with one slot
 * per analysed drawer, in a left list and, when the base reports two strips, a right list. After
 * all tasks, an analyzer turns these into corrected strips. Every camera board is then sent a
 * sensor crop, a window burn and its cut-in values, and the worker finishes once the command
 * queues report back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GuiShared;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.CameraBoard;
using static ToolControlDevice.Hardware.CameraBoard.CameraCalibrationData;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class WhiteStripWorker : AbstractCalibrationWorker
    {
        protected override string Title { get { return ToolControlSystem.LocalizedText.GUIStrings.WhiteStrip; } }

        /// <summary>
        /// Created only in TasksCompleted, so it is null before then.
        /// </summary>
        private WhiteStripAnalyzer mWhiteStripAnalyzer;

        /// <summary>
        /// One entry per camera in the strip, each an array with one finder per analysed drawer:
        /// index 0 for drawer 1, 1 for drawer 2, 2 for the bottom drawer.
        /// </summary>
        private readonly List<WhiteStripFinder[]> mWhiteStripLeft = new();
        private readonly List<WhiteStripFinder[]> mWhiteStripRight = new();

        private readonly WhiteStripFinder.Settings mWhiteStripFinderSettings;

        /// <summary>
        /// Number of drawer positions whose finders are kept for each camera.
        /// </summary>
        private const int NUM_DRAWERS_ANALYZED = 3;

        public WhiteStripWorker(string modeTitle, IDeviceInfo info, IToolboxHAL hardware, bool logStartingInfo = true)
            : base(modeTitle, GetDrawerIds(hardware), info, hardware, logStartingInfo)
        {
            // Settings are loaded once for this device's serial number and shared by every camera
            // controller.
            mWhiteStripFinderSettings = WhiteStripFinder.LoadSettings(info.Device.SerialNumber);

            // Sized to the camera count but not filled here.
            mFinalCameraCalibrationData = new CameraCalibrationData[mHardware.CameraSetInterface.Count()];

            // initialize the stripFinder arrays (4 arrays of 3 for each drawer that gets analyzed)
            for (int i = 0; i < CalibrationConstants.HorizontalStrip.NumCameras; i++)
            {
                mWhiteStripLeft.Add(new WhiteStripFinder[NUM_DRAWERS_ANALYZED]);
                // The right list stays empty when mTwoStrips is false; OnTaskDone writes to it
                // only for right-strip tasks.
                if (mTwoStrips)
                    mWhiteStripRight.Add(new WhiteStripFinder[NUM_DRAWERS_ANALYZED]);
            }
        }

        private static List<int> GetDrawerIds(IToolboxHAL hardware)
        {
            int numberOfDrawers = hardware.CameraCalibrationDataSet[0].NumToolboxDrawers;
            // Bottom drawer first, then 2 and 1; with exactly 2 drawers, drawer 2 is listed twice
            // and both tasks use the same slot.
            return new List<int> { numberOfDrawers, 2, 1 };
        }

        #region ApplicationWorkflow

        protected override CameraController GetCameraController(
            int idx,
            IHardwareCommandExecuter camera,
            int drawerPosition,
            bool isRightStrip)
        {
            // Index 0 is flagged as the left end and index 3 as the right end; other indexes are
            // neither.
            return new CameraControllerWhiteStripVM(camera, drawerPosition, mInfo, mWhiteStripFinderSettings, isLeft: idx == 0, isRight: idx == 3);
        }

        #region GetCalAppAudioPromptInfo

        protected override string GetInstructions(WorkerTask theTask)
        {
            // Drawer 2 and any id over 2 get extra text; drawer 1 uses the base instructions
            // alone.
            if (theTask.DrawerId == 2)
                return base.GetInstructions(theTask) + Environment.NewLine + GUIStrings.WhiteStripAdditionalInstructions__Drawer2;
            if (theTask.DrawerId > 2)
                return base.GetInstructions(theTask) + Environment.NewLine + GUIStrings.WhiteStripAdditionalInstructions__BottomDrawer;
            return base.GetInstructions(theTask);
        }

        protected override List<SoundInfo> GetAudioPrompts(WorkerTask theTask)
        {
            var result = new List<SoundInfo>();
            // The placement prompt uses the full-strip wording first, otherwise right or left; a
            // drawer-specific extra prompt follows for drawer 2 or any id over 2.
            if (theTask.IsFullStrip)
                result.Add(new SoundInfo(SoundFiles.WhiteStripPlaceInDrawer, string.Format(EnumStrings.SoundFiles_WhiteStripPlaceInDrawer, theTask.DrawerId)));
            else if (theTask.IsRightStrip)
                result.Add(new SoundInfo(SoundFiles.WhiteStripPlaceInDrawer_Right, string.Format(EnumStrings.SoundFiles_WhiteStripPlaceInDrawer_Right, theTask.DrawerId)));
            else
                result.Add(new SoundInfo(SoundFiles.WhiteStripPlaceInDrawer_Left, string.Format(EnumStrings.SoundFiles_WhiteStripPlaceInDrawer_Left, theTask.DrawerId)));

            if (theTask.DrawerId == 2)
                result.Add(new SoundInfo(SoundFiles.WhiteStripAdditionalInstructions_Drawer2));
            else if (theTask.DrawerId > 2)
                result.Add(new SoundInfo(SoundFiles.WhiteStripAdditionalInstructions_BottomDrawer));

            return result;
        }
        #endregion GetCalAppAudioPromptInfo

        #endregion ApplicationWorkflow

        #region CalibrationWorkerLogic
        // called, when one drawer position is finished
        protected override void OnTaskDone(WorkerTask task, IEnumerable<IFinder> finders)
        {
            List<WhiteStripFinder> wsFinders = finders.Select(f => (WhiteStripFinder)f).ToList();
            // draw all strips for the current drawer position
            int drawerArrayIndex = Math.Min(NUM_DRAWERS_ANALYZED, task.DrawerId) - 1; // this array contains 3 elements, one for each of the drawers where the strips get analyzed. If the drawer's id (one-based) is bigger than 3, just use array-index 2 (which is the element that contains our bottom drawer)
            // The slot comes from the camera id minus the strip's first camera id, and from the
            // drawer index capped at 3; e.g. camera 5 on the right strip of bottom drawer 7 goes
            // to [5 - 3][min(3, 7) - 1] = [2][2].
            foreach (WhiteStripFinder wsFinder in wsFinders)
            {
                int wsFinderCameraId = wsFinder.CameraId;

                if (!task.IsRightStrip)
                    mWhiteStripLeft[wsFinderCameraId - CalibrationConstants.CAL_STRIP_LEFT.CameraIds[0]][drawerArrayIndex] = wsFinder;
                else
                    mWhiteStripRight[wsFinderCameraId - CalibrationConstants.CAL_STRIP_RIGHT.CameraIds[0]][drawerArrayIndex] = wsFinder;
            }
        }

        // called, after all the drawers are analyzed
        protected override void TasksCompleted()
        {
            // Built from the filled arrays only after the last task has stored its finders.
            mWhiteStripAnalyzer = new WhiteStripAnalyzer(mWhiteStripLeft, mWhiteStripRight);
            InvalidateDrawerTrainingAllDrawers(); // be cafeful: up to this point nothing got applied, that's why it's done this late

            // i follows the camera set in order and indexes the analyzer's Correcteds, so
            // Correcteds needs one entry per camera in the same order.
            int i = 0;
            List<HardwareCommandQueue> cameraCommandQueues = new List<HardwareCommandQueue>();
            foreach (var camera in mHardware.CameraSetInterface)
            {
                var camCmd = new HardwareCommandQueue(camera, ConditionLocations.WHITE_STRIP_CALIBRATION, null);

                // first send correct sensor crop to camera
                var cameraChipConfig = new CameraCalibrationData.CameraChipConfigData
                {
                    RowSize = CalibrationConstants.CameraSystem.ViewHeight,
                    RowStartImageSpace = mWhiteStripAnalyzer.Correcteds[i].First().CameraViewRowStart,
                };
                // Commands are queued as crop, window burn, then cut-ins. The crop takes its row
                // start from this camera's first corrected strip (ROI top minus 16), with a height
                // of 288.
                camCmd.Commands.Enqueue(new SendCalDataCommand(cameraChipConfig, null));

                // second burn danger and slow zone into camera
                camCmd.Commands.Enqueue(new BurnCameraWindowDataCommand(null));

                // and then then set cutIn values
                camCmd.Commands.Enqueue(
                    new SetCutInValuesCommand(
                        mWhiteStripAnalyzer.Correcteds[i].Select(c => c.TopCutIn).ToArray(),
                        mWhiteStripAnalyzer.Correcteds[i].Select(c => c.BottomCutIn).ToArray(),
                    null));

                cameraCommandQueues.Add(camCmd);
                i++;
            }

            // The callback ignores the result condition and always calls Finish.
            new MultiHardwareCommandQueues(cameraCommandQueues, result =>
            {
                Finish();
            });
        }

        #endregion CalibrationWorkerLogic
    }
}
