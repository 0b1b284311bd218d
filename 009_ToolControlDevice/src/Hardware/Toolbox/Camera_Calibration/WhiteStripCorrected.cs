/*
 * Holds a white strip finder together with its top and bottom cut-in values and the camera's ROI
 * top row, and derives the ROI bottom row and the view start row from them.
 */
using static ToolControlDevice.Hardware.CameraBoard.CameraCalibrationData;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class WhiteStripCorrected
    {
        #region Input
        public WhiteStripFinder Finder { get; }
        public int TopCutIn { get; }
        public int BottomCutIn { get; }
        public int CameraRoiTopRow { get; }
        /// <summary>
        /// Inclusive last row: a top row of 20 gives 20 + 256 - 1 = 275.
        /// </summary>
        public int CameraRoiBottomRow => CameraRoiTopRow + CalibrationConstants.CameraSystem.RoiHeight - 1;
        /// <summary>
        /// Sixteen rows above the ROI, which centres the 256-row ROI in the 288-row view.
        /// </summary>
        public int CameraViewRowStart => CameraRoiTopRow - 16;
        #endregion

        public WhiteStripCorrected(
            WhiteStripFinder finder, int topCutIn, int bottomCutIn,
            int cameraRoiTopRow)
        {
            Finder = finder;
            TopCutIn = topCutIn;
            BottomCutIn = bottomCutIn;
            CameraRoiTopRow = cameraRoiTopRow;
        }
    }
}
