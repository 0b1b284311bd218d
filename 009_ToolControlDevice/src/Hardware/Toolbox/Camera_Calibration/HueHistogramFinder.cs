/*
 * Finder that renders a hue histogram of a region of interest on the first access of ImageData. It
 * caches the pixels and resolution and adds detail lines for the region size, the analog RGB gains
 * and the bin transitions.
 */
using System.Collections.Generic;
using ToolControlDevice.Hardware.Commands;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class HueHistogramFinder : IFinder
    {
        public List<string> DetailDisplays { get; } = new List<string>();

        private readonly CalibrationImageHueHistogram.IndicatorModes mIndicatorMode;
        private readonly CalibrationImage mCalImage;
        private readonly System.Drawing.Rectangle mRoi;
        private readonly int[] mHueHistogramBinTransitions;

        private int[] mImageData;
        /// <summary>
        /// Stays the default empty size until ImageData has been read, so read ImageData before
        /// Resolution.
        /// </summary>
        private System.Drawing.Size mResolution;

        public HueHistogramFinder(CalibrationImage calImage, System.Drawing.Rectangle roi, int[] hueHistogramBinTransitions, CalibrationImageHueHistogram.IndicatorModes indicatorMode)
        {
            mCalImage = calImage;
            mRoi = roi;
            mHueHistogramBinTransitions = hueHistogramBinTransitions;
            mIndicatorMode = indicatorMode;
        }

        public bool IsValid => true;
        public int[] ImageData 
        { 
            get
            {
                if (mImageData == null)
                {
                    CreateImageData();
                }
                return mImageData;
            }
        }
        public System.Drawing.Size Resolution => mResolution;

        public string VerifiedSummary => null;
        public string LogInfo() => string.Empty;


        private void CreateImageData()
        {
            // Constructing the histogram runs the whole image processing, and mResolution is taken
            // from its ImageResolution afterwards.
            CalibrationImageHueHistogram hist = new CalibrationImageHueHistogram(mCalImage, mRoi, mHueHistogramBinTransitions, mIndicatorMode);
            mResolution = hist.ImageResolution;
            mImageData = hist.ImageData;
            // Detail lines are added once, since the cached data skips this method on later reads.
            DetailDisplays.Add($"▯:<{mRoi.Width}x{mRoi.Height}>");
            DetailDisplays.Add($"RGB:{mCalImage.RedGainAnalog}/{mCalImage.GreenGainAnalog}/{mCalImage.BlueGainAnalog}");
            DetailDisplays.Add("Bins: " + string.Join(",", mHueHistogramBinTransitions));
        }
    }
}
