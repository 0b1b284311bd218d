/*
 * A camera controller with no finder and zero padding, which passes its constructor arguments
 * straight to CameraController and gives it no LED controller.
 */
using System;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Commands;
using ToolControlGUI;
using GuiShared.Device.Hardware.Interfaces;
using ToolControlOperations;
using ToolControlSystem.Wcf;
namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class CameraControllerFocusRig : CameraController
    {
        public CameraControllerFocusRig(IHardwareCommandExecuter camera, IDisplayManagerInfo info, CameraCalibrationData.CameraChipConfigData configOverride = null,
            int minimumShutterWidth = 0,  Action<CameraController> overlayFinishedCallback = null, TakeImageCommandDebugInfo cameraDebugInfo = null) 
            : base(camera, info, configOverride, minimumShutterWidth,  overlayFinishedCallback, cameraDebugInfo)
        {
        }
        /// <summary>
        /// Returns null for every calibration image.
        /// </summary>
        protected override IFinder GetFinder(CalibrationImage calImage)
        {
            return null;
        }
        /// <summary>
        /// Fixed at 0 whatever the image.
        /// </summary>
        public override int Padding
        {
            get
            {
                return 0;
            }
        }
    }
}
