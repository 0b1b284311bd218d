using ToolControlDevice.Hardware.Commands;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class CameraControllerHueHistogram : AbstractHistogramCameraController
    {
        protected readonly int[] mHueHistogramBinValues;
        /// <summary>
        /// When the histogram is inactive no finder is produced.
        /// </summary>
        protected override IFinder GetFinder(CalibrationImage calImage)
        {
            if(mHistogramActive)
            {
                return new HueHistogramFinder(calImage, mHistogramRoi, mHueHistogramBinValues, CalibrationImageHueHistogram.IndicatorModes.SecondaryHueMarkers);
            }

            return null;
        }
    }
}
