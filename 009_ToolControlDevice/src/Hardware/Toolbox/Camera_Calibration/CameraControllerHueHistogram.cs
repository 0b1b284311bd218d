/*
 * Camera controller whose finder, while the histogram is active, draws a hue histogram of the
 * selected region with yellow, cyan and magenta markers. Its bars are coloured by the colour bin
 * boundaries converted from the camera's stored zoom ID bins.
 */
using GuiShared.Device.Hardware.Interfaces;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Commands;
using ToolControlGUI;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class CameraControllerHueHistogram : AbstractHistogramCameraController
    {
        protected readonly int[] mHueHistogramBinValues;

        /// <summary>
        /// The histogram marks the colour tag transitions stored in the camera's calibration data.
        /// </summary>
        public CameraControllerHueHistogram(IHardwareCommandExecuter camera, IDisplayManagerInfo info, CameraCalibrationData.CameraChipConfigData chipConfigDataOverride,
            CameraCalibrationData camCalData, TakeImageCommandDebugInfo cameraDebugInfo = null, IHardwareCommandExecuter ledController = null)
            : base(camera, info, chipConfigDataOverride, GUIStrings.CameraDebugToolHistogram, ledController, cameraDebugInfo)
        {
            // Null when there is no calibration data or it has no bins, in which case the
            // histogram skips bin colouring.
            mHueHistogramBinValues = camCalData?.ZoomIdColorBins == null ? null
                : ColorTagConfig.ColorTagBinEditorVM.ConvertCameraZoomIdBinsToColorBoundaries(camCalData.ZoomIdColorBins);
        }
        protected override IFinder GetFinder(CalibrationImage calImage)
        {
            if(mHistogramActive)
            {
                return new HueHistogramFinder(calImage, mHistogramRoi, mHueHistogramBinValues, CalibrationImageHueHistogram.IndicatorModes.SecondaryHueMarkers);
            }

            // No finder is supplied while the histogram is off.
            return null;
        }
    }
}
