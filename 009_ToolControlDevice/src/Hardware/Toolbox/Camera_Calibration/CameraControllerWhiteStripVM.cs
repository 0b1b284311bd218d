/*
 * Camera controller for white-strip calibration. It extends the default chip window by 288 rows
 * and picks its columns for a left, right or inner camera position, then builds a WhiteStripFinder
 * for each image from the drawer position and finder settings given at construction.
 */
using GuiShared.Device.Hardware.Interfaces;
using System;
using ToolControlDevice.Hardware.Commands;
using static ToolControlDevice.Hardware.CameraBoard.CameraCalibrationData;
using ToolControlGUI;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class CameraControllerWhiteStripVM : CameraController
    {
        const int WINDOW_ROW_EXPANSION = 288;

        readonly int mDrawerPosition;
        readonly WhiteStripFinder.Settings mWhiteStripFinderSettings;

        /// <summary>
        /// The image window is the default one grown by WINDOW_ROW_EXPANSION rows, with the
        /// columns of the left, inner or right camera position.
        /// </summary>
        public CameraControllerWhiteStripVM(IHardwareCommandExecuter camera, int drawerPosition, IDisplayManagerInfo info,
            WhiteStripFinder.Settings whiteStripFinderSettings, bool isLeft, bool isRight)
            : base(camera, info, new CameraChipConfigData
            {
                RowSize = mConfigDefaults.RowSize + WINDOW_ROW_EXPANSION,
                RowStartImageSpace = mConfigDefaults.RowStartImageSpace,
                ColumnStart = GetColumnStart(isLeft),
                ColumnSize = GetColumnSize(isLeft || isRight)
            })
        {
            mDrawerPosition = drawerPosition;
            mWhiteStripFinderSettings = whiteStripFinderSettings;
        }
       
        protected override IFinder GetFinder(CalibrationImage calImage)
        {
            return new WhiteStripFinder(calImage, mDrawerPosition, mWhiteStripFinderSettings);
        }

        /// <summary>
        /// With a default ColumnSize of 1000 the half width is 4 * round(125) = 500; the left
        /// position starts at the default start plus 500, any other at the default start.
        /// </summary>
        private static int GetColumnStart(bool isFirst)
        {
            return !isFirst ? mConfigDefaults.ColumnStart.Value : mConfigDefaults.ColumnStart.Value + 4 * (int)Math.Round(mConfigDefaults.ColumnSize.Value / 8.0);
        }
        /// <summary>
        /// Either edge position uses the half width, and an inner one the full default width. The
        /// left window is therefore the right half of the default span, and the right window its
        /// left half.
        /// </summary>
        private static int GetColumnSize(bool isEdge)
        {
            return isEdge ? 4 * (int)Math.Round(mConfigDefaults.ColumnSize.Value / 8.0) : mConfigDefaults.ColumnSize.Value;
        }
    }
}
