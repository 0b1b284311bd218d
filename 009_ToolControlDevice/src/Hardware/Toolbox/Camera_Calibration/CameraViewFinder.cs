/*
 * Shows a camera image without analysis. The pixel data is debayered on the first read of
 * ImageData and cached, and the analog RGB gains are added as a detail line at the same time. The
 * finder reports valid, gives a null summary and logs an empty string.
 */
using System.Collections.Generic;
using System.Drawing;
using ToolControlDevice.Hardware.Commands;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    /// <summary>
    /// 
    /// </summary>
    public class CameraViewFinder : IFinder
    {
        #region Member Vars

        private readonly CalibrationImage mCalImage;
        private int[] mImageData;

        #endregion Member Vars

        #region Properties
        /// <summary>
        /// 
        /// </summary>
        public List<string> DetailDisplays { get; } = new List<string>();
        /// <summary>
        /// 
        /// </summary>
        public CameraViewFinder(CalibrationImage calImage)
        {
            mCalImage = calImage;
        }
        /// <summary>
        /// 
        /// </summary>
        public bool IsValid { get { return true; } }
        /// <summary>
        /// 
        /// </summary>
        public Size Resolution
        {
            get { return mCalImage.Resolution; }
        }
        /// <summary>
        /// 
        /// </summary>
        public int[] ImageData
        {
            get
            {
                // Only the first read builds the data and adds the gains line. DetailDisplays
                // therefore stays empty until ImageData has been read once, and later reads add
                // nothing.
                if (mImageData == null)
                {
                    CreateImageData();
                }
                return mImageData;
            }
        }

        #endregion Properties

        /// <summary>
        /// 
        /// </summary>
        private void CreateImageData()
        {
            mImageData = new CalibrationImageDebayered(mCalImage).ImageData;
            DetailDisplays.Add($"RGB:{mCalImage.RedGainAnalog}/{mCalImage.GreenGainAnalog}/{mCalImage.BlueGainAnalog}");
        }

        /// <summary>
        /// 
        /// </summary>
        public string VerifiedSummary => null;

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public string LogInfo()
        {
            return string.Empty;
        }
    }
}
