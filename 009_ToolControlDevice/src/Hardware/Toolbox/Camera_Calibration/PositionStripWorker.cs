/*
 * Runs the position-strip step of camera calibration for one drawer, using only the first and last
 * camera. Each camera gets a controller that reports a warning when the detected strip centre is
 * not correctly ordered against the stored dot locations of neighbouring drawers. When the task
 * ends, the left and right finders are kept, their shutter widths are saved as the next starting
 * exposures, and their centres are turned into view-space dot locations. These feed new canvas
 * offsets for this drawer, which go to every camera board, while only the outer boards also get
 * drawer data; Finish is called only if the combined command result is success.
 */
using GuiShared;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlDevice.Hardware.CameraBoard;
using static ToolControlDevice.Hardware.CameraBoard.CameraCalibrationData;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlGUI.Shared.Images;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class PositionStripWorker : AbstractCalibrationWorker
    {
        // Inputs
        private readonly bool mIsFullCalibration;
        /// <summary>
        /// One-based drawer id: DrawerCalData is read at mDrawerId - 1 for this drawer, mDrawerId -
        /// 2 for the one above and mDrawerId for the one below.
        /// </summary>
        private readonly int mDrawerId;
        protected override string Title { get { return ToolControlSystem.LocalizedText.GUIStrings.PositionStrip; } }

        // Output
        private PositionStripFinder PositionStripLeft;
        /// <summary>
        /// Both strips are set in OnTaskDone and read in TasksCompleted, so a task must have
        /// finished before the results are applied.
        /// </summary>
        private PositionStripFinder PositionStripRight;

        /// <summary>
        /// One shutter width per system camera, indexed by DeviceId - 1. Only the first and last
        /// entries are updated, and an array passed in by the caller is written in place.
        /// </summary>
        private readonly int[] mLastExposures;

        public PositionStripWorker(
            string modeTitle,
            bool isFullCalibration,
            int drawerId,
            IDeviceInfo info,
            IToolboxHAL hardware,
            int[] lastExposures = null,
            bool logStartingInfo = true)
            : base(modeTitle, new List<int>{ drawerId }, info, hardware, logStartingInfo)
        {
            mIsFullCalibration = isFullCalibration;
            mDrawerId = drawerId;
            // Without a prior array, every camera controller starts with exposure 0.
            mLastExposures = lastExposures ?? new int[hardware.CameraCalibrationDataSet[0].NumSystemCameras];
        }

        protected override bool HasTwoStrips(int numCameras)
        {
            return false;
        }

        protected override int[] GetCameraIds(bool isRightStrip)
        {
            // Only the outermost cameras are used; with six cameras this gives ids 1 and 6.
            return new[] { 1, mHardware.CameraSetInterface.Count() };
        }

        #region Application Workflow

        #region CalAppAudioPromptInfo

        protected override string GetInstructions(WorkerTask theTask)
        {
            return $"{Title} - {ToolControlSystem.LocalizedText.GUIStrings.Drawer} {theTask.DrawerId} - {ToolControlSystem.LocalizedText.GUIStrings.CalibrationPositionStripInstructions}";
        }

        protected override List<SoundInfo> GetAudioPrompts(WorkerTask theTask)
        {
            return new List<SoundInfo>
            {
                new SoundInfo(
                    ToolControlSystem.Enums.SoundFiles.CalibrationPositionStripLocate,
                    string.Format(ToolControlSystem.LocalizedEnums.EnumStrings.SoundFiles_PositionStripLocate, theTask.DrawerId)
                )
            };
        }

        protected override List<ScreenObjectSelectorDisplay> GetAdditionalButtons(WorkerTask task)
        {
            return CreateLegend(PositionStripFinder.GetDotColorLegend());
        }
        #endregion GetCalAppAudioPromptInfo

        protected override CameraController GetCameraController(
            int idx,
            IHardwareCommandExecuter camera,
            int drawerPosition,
            bool isRightStrip)
        {
            // Spacing shrinks for lower drawer positions: position 0 gives 48 pixels, position 2
            // gives 48 * 23.5 / 27.5, about 41.0.
            double pixelSpacing = CalibrationConstants.Fid.GetApproximatePixelSpacing(drawerPosition);
            // DeviceId is one-based, hence the -1 into the zero-based calibration array; the row
            // start may be null.
            int? rowStartImageSpace = mStartingCameraCalibrationData[camera.DeviceId - 1].CameraChipConfig.RowStartImageSpace;
            // The callback gives the controller a warning string for a found strip, or null when
            // its centre fits between the neighbouring drawers.
            var cameraVM = new CameraControllerPositionStripVM(camera, pixelSpacing, mInfo,
                finder => DotLocationMarginCheck(finder, camera.DeviceId - 1),
                mLastExposures[camera.DeviceId - 1],
                rowStart: rowStartImageSpace,
                rowSize: CalibrationConstants.CameraSystem.ViewHeight);
            return cameraVM;
        }

        /// <summary>
        /// Returns a warning naming the first conflicting drawer, or null. On the left camera, dot
        /// locations must grow with drawer id, so above &lt; centre &lt; below; on the right they
        /// must shrink, so below &lt; centre &lt; above. Equal values also count as a conflict.
        /// </summary>
        private string DotLocationMarginCheck(PositionStripFinder finder, int camIdx)
        {
            int positionStripCenterInViewSpace = GetPositionStripCenterInViewSpace(finder, camIdx);

            string GetWarningMessage(int violatingDrawerId, int violatingDrawerDotLocation) => string.Format("{0} ({1} {2}={3}; {4} {5}={6})",
                ToolControlSystem.LocalizedText.GUIStrings.PossibleIncorrectDrawer,
                ToolControlSystem.LocalizedText.GUIStrings.CurrentDrawerAbbreviation,
                mDrawerId, positionStripCenterInViewSpace,
                ToolControlSystem.LocalizedText.GUIStrings.ConflictingDrawerAbbreviation,
                violatingDrawerId, violatingDrawerDotLocation);

            // Index 0 is the left board; any other index, including the last, is handled as the
            // right one.
            var isLeft = camIdx == 0; // boards are zero indexed
            // Drawer 1 has no drawer above it to compare with.
            if (mDrawerId != 1)
            {
                // mDrawerId - 2 is the zero-based entry of the drawer above; e.g. drawer 3 reads
                // entry 1, which is drawer 2.
                int drawerAboveDotLocation = mStartingCameraCalibrationData[camIdx].DrawerCalData[mDrawerId - 2].DotLocationOffset;
                // Example on the left camera: drawer above at 400 and current centre 380 gives a
                // warning naming drawer mDrawerId - 1.
                if ((isLeft && drawerAboveDotLocation >= positionStripCenterInViewSpace) ||
                    (!isLeft && positionStripCenterInViewSpace >= drawerAboveDotLocation))
                {
                    return GetWarningMessage(mDrawerId - 1, drawerAboveDotLocation);
                }
            }

            // The drawer below is compared only in a partial calibration, and never for the last
            // drawer, which has none below.
            if (mIsFullCalibration == false &&
                mDrawerId != mStartingCameraCalibrationData[camIdx].NumToolboxDrawers)
            {
                // mDrawerId used as a zero-based index is the entry of the next drawer down.
                int drawerBelowDotLocation = mStartingCameraCalibrationData[camIdx].DrawerCalData[mDrawerId].DotLocationOffset;
                if ((isLeft && positionStripCenterInViewSpace >= drawerBelowDotLocation) ||
                    (!isLeft && drawerBelowDotLocation >= positionStripCenterInViewSpace))
                {
                    return GetWarningMessage(mDrawerId + 1, drawerBelowDotLocation);
                }
            }
            return null; // no violations
        }

        /// <summary>
        /// Moves the centre from calibration-raw space to view space by adding the image origin X
        /// and subtracting the chip's column start; e.g. 100 + 200 - 16 = 284. ColumnStart must
        /// have a value, or .Value throws.
        /// </summary>
        private int GetPositionStripCenterInViewSpace(PositionStripFinder finder, int cameraIdx)
        {
            return finder.CenterXInCalibrationRawSpace + finder.CalImage.Origin.X - mStartingCameraCalibrationData[cameraIdx].CameraChipConfig.ColumnStart.Value;
        }

        #endregion Application Workflow

        #region Calibration Worker Logic

        protected override void OnTaskDone(WorkerTask task, IEnumerable<IFinder> finders)
        {
            // The first finder is kept as the left strip and the last as the right one, matching
            // the two camera ids from GetCameraIds.
            IEnumerable<PositionStripFinder> c = finders.Select(f => (PositionStripFinder)f);
            PositionStripLeft = c.First();
            PositionStripRight = c.Last();
        }

        protected override void TasksCompleted()
        {
            // Saves the shutter widths actually used into the first and last exposure slots, so an
            // array passed in by the caller carries them forward.
            mLastExposures[0] = PositionStripLeft.CalImage.ShutterWidth;
            mLastExposures[mLastExposures.Length - 1] = PositionStripRight.CalImage.ShutterWidth;
            InvalidateDrawerTraining(mDrawerId); // be cafeful: up to this point nothing got applied, that's why it's done this late

            // Camera 0's fid spacing for this drawer is used for the whole canvas calculation.
            float fidSpacingInPixels = mStartingCameraCalibrationData[0].DrawerCalData[mDrawerId - 1].FidSpacingInPixels;
            // Pairs each camera's starting dewarp correction with that camera's stored Rcp for
            // this drawer, in camera order, so index i matches camera i.
            var finalDewarpsCorrected = mStartingCameraCalibrationData
                .Select(d => d.DrawerCalData[mDrawerId - 1])
                .Select((d, i) => new CalibrationStripRcpCorrected(mStartingDewarpCorrected[i], d.Rcp))
                .ToList();
            int viewDotLocationLeft = GetPositionStripCenterInViewSpace(PositionStripLeft, 0);
            int viewDotLocationRight = GetPositionStripCenterInViewSpace(PositionStripRight, mHardware.CameraSetInterface.Count() - 1);

            // Holds every drawer's offsets from camera 0's data. Array.Copy writes into this
            // drawer's existing array, so camera 0's stored data changes too, and the other
            // drawers' offsets are sent unchanged.
            var canvasOffsets = mStartingCameraCalibrationData[0].DrawerCalData.Select(d => d.Offsets).ToList();
            // Copies NumSystemCameras values, so the generator must return at least that many.
            Array.Copy(CalibrationStripCanvasOffsetsGenerator.GetCanvasOffsets(finalDewarpsCorrected, viewDotLocationLeft, fidSpacingInPixels).ToArray(), canvasOffsets[mDrawerId - 1], mStartingCameraCalibrationData[0].NumSystemCameras);

            List<HardwareCommandQueue> cameraCommandQueues = new List<HardwareCommandQueue>();
            int camIdx = 0;
            foreach (var camera in mHardware.CameraSetInterface)
            {
                mLogInfo.AppendLine($"CameraID = {camIdx + 1}");
                var camBoardQueue = new HardwareCommandQueue(camera, ConditionLocations.POSITION_STRIP_CALIBRATION, null);

                // Only the outer boards see the position strip, so only they get drawer data;
                // inner boards receive only the canvas offsets.
                if (camIdx == 0 || camIdx == mHardware.CameraSetInterface.Count() - 1)
                {
                    // the position strip calibration determines the drawer rfid position
                    int viewDotLocation = camIdx == 0 ? viewDotLocationLeft : viewDotLocationRight;
                    float fidSpacing = mStartingCameraCalibrationData[camIdx].DrawerCalData[mDrawerId - 1].FidSpacingInPixels;
                    var rcp = mStartingCameraCalibrationData[camIdx].DrawerCalData[mDrawerId - 1].Rcp;
                    mLogInfo.AppendLine("  SetCameraDrawerData:");
                    mLogInfo.AppendLine($"      {nameof(mDrawerId)} = {mDrawerId}");
                    mLogInfo.AppendLine($"      {nameof(fidSpacing)} = {fidSpacing}");
                    mLogInfo.AppendLine($"      {nameof(viewDotLocation)} = {viewDotLocation}");
                    mLogInfo.AppendLine("      rcp = " + rcp.LogInfo());
                    // Drawer data is queued before the canvas offsets on the same board.
                    camBoardQueue.Commands.Enqueue(new SetCameraDrawerData(mDrawerId, fidSpacing, viewDotLocation, rcp));
                }

                // Every board receives the offset arrays for all drawers, not just this one.
                camBoardQueue.Commands.Enqueue(new SetCanvasOffsetsCommand(canvasOffsets));
                cameraCommandQueues.Add(camBoardQueue);

                camIdx++;
            }

            // The queue object is not kept; completion arrives only through
            // OnCameraCommandsFinished.
            new MultiHardwareCommandQueues(cameraCommandQueues, OnCameraCommandsFinished);
        }

        private void OnCameraCommandsFinished(ConditionInfo result)
        {
            // On any other condition the worker does not finish.
            if (result.Condition == ConditionCodes.Success)
                Finish();
        }

        #endregion Calibration Worker Logic
    }
}
