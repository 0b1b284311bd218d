/*
 * Camera controller that runs the brightness histogram view against a shared ExposureMonitor. Auto
 * brightness starts from the monitor's starting shutter width, and each image goes to a
 * BrightnessHistogramFinder along with the monitor. On finishing, the callback receives the
 * camera's device id and the monitor.
 */
using System;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Commands;
using ToolControlGUI;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class CameraControllerTargetIntensity : AbstractHistogramCameraController
    {
        private readonly Action<(int camId, ExposureMonitor exposureController)> mCallback;

        private readonly ExposureMonitor mExposureController;

        /// <summary>
        /// The callback gets the camera id and the exposure monitor when the view finishes.
        /// </summary>
        public CameraControllerTargetIntensity(IHardwareCommandExecuter camera, IDisplayManagerInfo info, CameraCalibrationData.CameraChipConfigData chipConfigDataOverride,
            CameraCalibrationData camCalData, ExposureMonitor exposureController, Action<(int camId, ExposureMonitor exposureController)> callback,
            IHardwareCommandExecuter ledController = null)
            : base(camera, info, chipConfigDataOverride, GUIStrings.ImageBrightness, ledController)
        {
            mExposureController = exposureController;
            mCallback = callback;
        }
        /// <summary>
        /// Configuration changes made in this view are not logged.
        /// </summary>
        protected override bool LogConfigDataChanges => false;

        protected override void StartAutoBrightness()
        {
            base.StartAutoBrightness();
            // Runs after the base start so the monitor's starting shutter width replaces whatever
            // shutter width the base set.
            mAlteredConfigData.ShutterWidth = mExposureController.StartingIntensity;
        }

        /// <summary>
        /// A finder is built for every image; whether the histogram is active is passed in rather
        /// than returning null.
        /// </summary>
        protected override IFinder GetFinder(CalibrationImage calImage) => new BrightnessHistogramFinder(calImage, mHistogramActive, mHistogramRoi, mExposureController);

        protected override void OnFinished()
        {
            // The callback runs before base.OnFinished and is skipped when null.
            mCallback?.Invoke((mCamera.DeviceId, mExposureController));
            base.OnFinished();
        }
    }
}
