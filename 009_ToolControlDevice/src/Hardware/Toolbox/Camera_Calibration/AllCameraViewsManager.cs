/*
 * Runs a viewing session across every camera of a toolbox. Constructing the manager puts the
 * system into locked maintenance mode, and the mode-change callback then launches one multi-camera
 * view with a view controller per camera. When that view finishes, Finish walks through a wait
 * screen and a drawer warning, and only then switches back to production. PreConditionCheck is
 * static and can be asked before any manager exists.
 */
using System;
using System.Linq;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlHardware.Communication.Commands;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class AllCameraViewsManager
    {
        private readonly IDeviceInfo mInfo;
        private readonly IToolboxHAL mHardwareLayer;
        private readonly Action<object> mOnFinishedCallback;

        public AllCameraViewsManager(IDeviceInfo info, ToolboxHardware boxHardware, Action<object> onFinishedCallback)
        {
            mInfo = info;
            mHardwareLayer = boxHardware.HardwareLayer;
            mOnFinishedCallback = onFinishedCallback;

            // Cameras and calibration entries are paired by position, so camCalData must follow
            // the camera order and have at least as many entries as there are cameras.
            var camCalData = mHardwareLayer.CameraCalibrationDataSet;
            mHardwareLayer.SetSystemModeManaged(new ToolBoxSecureHelper(mInfo, SystemModes.MaintenanceLocked, result =>
            {
                // The view's completion callback ignores its result and controller arguments and
                // always goes on to Finish.
                new MultiCameraControllerVM(null,
                        mHardwareLayer.CameraSetInterface
                        .Select((c, idx) => (CameraController)new CameraControllerCameraView(c, camCalData[idx], mInfo)).ToList(),
                        mInfo, GUIStrings.AllCameras, (_result, _cntrlr) => { Finish(); }, null, false).Launch();
            }, false, false));
        }

        /// <summary>
        /// A null hardware object, or one without login support, yields ToolboxesRequireLogin;
        /// otherwise the condition carries the default code.
        /// </summary>
        public static ToolControlSystem.ConditionInfo PreConditionCheck(ToolboxHardware toolboxHardware)
        {
            ToolControlSystem.Enums.ConditionCodes preconditionFailureReason = default(ToolControlSystem.Enums.ConditionCodes);
            if (toolboxHardware == null || !toolboxHardware.SupportsLogin)
            {
                preconditionFailureReason = ToolControlSystem.Enums.ConditionCodes.ToolboxesRequireLogin;
            }
            return new ToolControlSystem.ConditionInfo(preconditionFailureReason, ToolControlSystem.Enums.ConditionLocations.GUIAllCameraCalibManager, null);
        }

        private void Finish()
        {
            // The wait screen's action only sleeps 2.5 seconds; the drawer warning opens from its
            // completion callback.
            new PleaseWaitVM(() => { System.Threading.Thread.Sleep(2500); }, GUIStrings.WaitingForOtherCameras, mInfo, ToolControlSystem.Enums.ConditionLocations.GUIMessageControllerMultiCamController, () =>
            {
                new MessageOverlayVM(GUIStrings.CloseDrawersWarning, mInfo, () =>
                {
                    // Republishing Normal mode, reinitializing the hardware and calling the finish
                    // callback all happen inside the production mode-change result, so they run
                    // only after that switch reports back.
                    mHardwareLayer.SetSystemModeManaged(new ToolBoxSecureHelper(mInfo, SystemModes.Production, (result) =>
                    {
                        mInfo.EventManager.GetEvent<GuiShared.Events.ChangeDeviceOperatingModeEvent>().Publish(GuiShared.DeviceOperatingModes.Normal);
                        mInfo.HardwareLayer.Reinitialize();
                        mOnFinishedCallback?.Invoke(null);
                    }, true, false));
                }).Launch();
            }, true, null).Launch();
        }
    }
}
