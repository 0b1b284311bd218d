/*
 * Shows the debayered calibration image with the active drawer's limits drawn over it. Red rows
 * mark the top and bottom cut-ins, and on the first and last camera gold and yellow columns mark
 * the dot location and one fiducial spacing either side. The image is built on the first read of
 * ImageData and cached, so the overlays and the gain line in DetailDisplays are added once.
 */
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Commands;
using System;
using System.Collections.Generic;
using ToolControlGUI.Shared.Images;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class DrawerLimitsFinder : IFinder
    {
        public List<string> DetailDisplays { get; } = new List<string>();

        private readonly CameraCalibrationData mCamCalData;

        private readonly CalibrationImage mCalImage;
        private int[] mImageData;

        /// <summary>
        /// Drawer ids start at 1; 0 or less shows the plain image.
        /// </summary>
        private readonly int mActiveDrawer;
        public DrawerLimitsFinder(CalibrationImage calImage, CameraCalibrationData camCalData, int activeDrawerId)
        {
            mCalImage = calImage;
            mCamCalData = camCalData;
            mActiveDrawer = activeDrawerId;
        }

        public bool IsValid => true;
        public System.Drawing.Size Resolution => mCalImage.Resolution;

        public int[] ImageData
        {
            get
            {
                if(mImageData==null)
                {
                    CreateImageData();
                }
                return mImageData;
            }
        }

        private void CreateImageData()
        {
            mImageData = new CalibrationImageDebayered(mCalImage).ImageData;

            if (mActiveDrawer>0)
            {

                // Overlays are drawn only when the image height equals the full view height;
                // otherwise the image is shown without them.
                if (CalibrationConstants.CameraSystem.ViewHeight == mCalImage.Resolution.Height)
                {
                    // Example: a top cut-in of 40 puts the red line at row 56, and a bottom cut-in
                    // of 40 puts the other line at ViewHeight − 57.
                    int top = mCamCalData.CutInsTop[mActiveDrawer - 1];
                    int bottom = mCamCalData.CutInsBottom[mActiveDrawer - 1];

                    mImageData.AddRowIndicator(mCalImage.Resolution, top+16, System.Drawing.Color.Red);
                    mImageData.AddRowIndicator(mCalImage.Resolution, CalibrationConstants.CameraSystem.ViewHeight - bottom - 17, System.Drawing.Color.Red);

                    // Only the outermost cameras, id 1 and id NumSystemCameras, get column
                    // markers.
                    if(mCalImage.CameraId==1 || mCalImage.CameraId==mCamCalData.NumSystemCameras)
                    {
                        int col = mCamCalData.DrawerCalData[mActiveDrawer - 1].DotLocationOffset;
                        double fidSpacingInPixels = mCamCalData.DrawerCalData[mActiveDrawer-1].FidSpacingInPixels;

                        mImageData.AddColumnIndicator(mCalImage.Resolution, col, System.Drawing.Color.Gold);
                        // Example: offset 300 and spacing 120.4 give yellow lines at 180 and 420.
                        mImageData.AddColumnIndicator(mCalImage.Resolution, (int)Math.Round(col - fidSpacingInPixels), System.Drawing.Color.Yellow);
                        mImageData.AddColumnIndicator(mCalImage.Resolution, (int)Math.Round(col + fidSpacingInPixels), System.Drawing.Color.Yellow);
                    }
                }
            }

            DetailDisplays.Add($"RGB:{mCalImage.RedGainAnalog}/{mCalImage.GreenGainAnalog}/{mCalImage.BlueGainAnalog}");
        }

        public string VerifiedSummary => null;
        public string LogInfo()
        {
            return string.Empty;
        }
    }
}
