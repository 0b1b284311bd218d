using System;
using ToolControlDevice.Hardware.Commands;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class CameraControllerTargetIntensity : AbstractHistogramCameraController
    {
        private readonly Action<(int camId, ExposureMonitor exposureController)> mCallback;

        private readonly ExposureMonitor mExposureController;
        protected override bool LogConfigDataChanges => false;

        protected override void StartAutoBrightness()
        {
            base.StartAutoBrightness();
            // Every auto-brightness run starts again from the monitor's starting shutter width,
            // not from the stored value.
            mAlteredConfigData.ShutterWidth = mExposureController.StartingIntensity;
        }

        protected override IFinder GetFinder(CalibrationImage calImage) => new BrightnessHistogramFinder(calImage, mHistogramActive, mHistogramRoi, mExposureController);

        protected override void OnFinished()
        {
            // Hands the final monitor state to the owner before the base finishing steps run.
            mCallback?.Invoke((mCamera.DeviceId, mExposureController));
            base.OnFinished();
        }
    }
}
