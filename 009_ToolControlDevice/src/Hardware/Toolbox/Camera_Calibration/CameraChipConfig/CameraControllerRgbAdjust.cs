/*
 * Provides step-wise red, green, blue and global analog gain adjustment for a camera chip
 * configuration, on top of the hue-histogram calibration controller it extends. Each gain has an
 * increase and a decrease command; a command is enabled only when RGB adjustment was switched on
 * and the stepped value stays within its min/max range. Executing a command changes the base's
 * altered config data by one, logs the new value and raises the base's pending-adjustment flag.
 * When the view finishes, the current gains are handed to the callback before the base finishing
 * logic runs.
 */
using System;
using System.Windows.Input;
using Common;
using GuiShared;
using ToolControlSystem;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.Interfaces;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration.CameraChipConfig
{
    public class CameraControllerRgbAdjust : CameraControllerHueHistogram
    {
        /// <summary>
        /// Fixed at construction; when false, every gain command reports it cannot execute and
        /// OnFinished never invokes the callback.
        /// </summary>
        private readonly bool mRgbAdjustEnabled;
        /// <summary>
        /// Starts false, so only the first read of LogConfigDataChanges returns true.
        /// </summary>
        private bool mFirstConfigChangeLogged;
        /// <summary>
        /// Receives the device id and the four gains, each possibly null if the config data holds
        /// no value.
        /// </summary>
        private Action<(int deviceId, int? redGain, int? grenGain, int? blueGain, int? analogGain)> mCallback;

        /// <summary>
        /// With rgbAdjustEnabled the gain commands are offered and the final gains go to the
        /// callback when the view finishes.
        /// </summary>
        public CameraControllerRgbAdjust(GuiShared.Device.Hardware.Interfaces.IHardwareCommandExecuter camera, ToolControlGUI.IDisplayManagerInfo info,
            CameraCalibrationData.CameraChipConfigData chipConfigDataOverride, CameraCalibrationData camCalData,
            Action<(int deviceId, int? redGain, int? grenGain, int? blueGain, int? analogGain)> callback,
            GuiShared.Device.Hardware.Interfaces.IHardwareCommandExecuter ledController, bool rgbAdjustEnabled)
            : base(camera, info, chipConfigDataOverride, camCalData, null, ledController)
        {
            // The callback is stored here but only invoked from OnFinished, and only when RGB
            // adjustment is enabled.
            mCallback = callback;
            mRgbAdjustEnabled = rgbAdjustEnabled;

            // Each CanExecuteDelegate checks the enable flag first, so a disabled controller never
            // reads the config data to evaluate the range check.
            IncreaseRedGainCommand = new ToolControlGUI.Shared.AdvancedCommand(info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.CameraControllerRgbAdjust_IncreaseRedGain)
            {
                CanExecuteDelegate = x => mRgbAdjustEnabled && IncreaseRedGainCommandCanExecute(),
                ExecuteDelegate = x => IncreaseRedGainCommandExecute()
            };
            DecreaseRedGainCommand = new ToolControlGUI.Shared.AdvancedCommand(info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.CameraControllerRgbAdjust_DecreaseRedGain)
            {
                CanExecuteDelegate = x => mRgbAdjustEnabled && DecreaseRedGainCommandCanExecute(),
                ExecuteDelegate = x => DecreaseRedGainCommandExecute()
            };
            IncreaseGreenGainCommand = new ToolControlGUI.Shared.AdvancedCommand(info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.CameraControllerRgbAdjust_IncreaseGreenGain)
            {
                CanExecuteDelegate = x => mRgbAdjustEnabled && IncreaseGreenGainCommandCanExecute(),
                ExecuteDelegate = x => IncreaseGreenGainCommandExecute()
            };
            DecreaseGreenGainCommand = new ToolControlGUI.Shared.AdvancedCommand(info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.CameraControllerRgbAdjust_DecreaseGreenGain)
            {
                CanExecuteDelegate = x => mRgbAdjustEnabled && DecreaseGreenGainCommandCanExecute(),
                ExecuteDelegate = x => DecreaseGreenGainCommandExecute()
            };
            IncreaseBlueGainCommand = new ToolControlGUI.Shared.AdvancedCommand(info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.CameraControllerRgbAdjust_IncreaseBlueGain)
            {
                CanExecuteDelegate = x => mRgbAdjustEnabled && IncreaseBlueGainCommandCanExecute(),
                ExecuteDelegate = x => IncreaseBlueGainCommandExecute()
            };
            DecreaseBlueGainCommand = new ToolControlGUI.Shared.AdvancedCommand(info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.CameraControllerRgbAdjust_DecreaseBlueGain)
            {
                CanExecuteDelegate = x => mRgbAdjustEnabled && DecreaseBlueGainCommandCanExecute(),
                ExecuteDelegate = x => DecreaseBlueGainCommandExecute()
            };
            IncreaseGlobalAnalogGainCommand = new ToolControlGUI.Shared.AdvancedCommand(info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.CameraControllerRgbAdjust_IncreaseAnalogGain)
            {
                CanExecuteDelegate = x => mRgbAdjustEnabled && IncreaseGlobalAnalogGainCommandCanExecute(),
                ExecuteDelegate = x => IncreaseGlobalAnalogGainCommandExecute()
            };
            DecreaseGlobalAnalogGainCommand = new ToolControlGUI.Shared.AdvancedCommand(info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.CameraControllerRgbAdjust_DecreaseAnalogGain)
            {
                CanExecuteDelegate = x => mRgbAdjustEnabled && DecreaseGlobalAnalogGainCommandCanExecute(),
                ExecuteDelegate = x => DecreaseGlobalAnalogGainCommandExecute()
            };
        }

        /// <summary>
        /// Returns true only on the first read and false on every read after it, e.g. first get
        /// gives true, second and later gets give false.
        /// </summary>
        protected override bool LogConfigDataChanges
        {
            get
            {
                if (!mFirstConfigChangeLogged)
                {
                    mFirstConfigChangeLogged = true;
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Uses the base finder when there is one and otherwise falls back to a CameraViewFinder on
        /// the same calibration image, so this never returns null.
        /// </summary>
        protected override IFinder GetFinder(CalibrationImage calImage)
        {
            var baseFinder = base.GetFinder(calImage);
            if (baseFinder != null)
                return baseFinder;
            return new CameraViewFinder(calImage);
        }

        public ICommand IncreaseRedGainCommand { get; }

        public ICommand DecreaseRedGainCommand { get; }

        public ICommand IncreaseGreenGainCommand { get; }

        public ICommand DecreaseGreenGainCommand { get; }

        public ICommand IncreaseBlueGainCommand { get; }
        public ICommand DecreaseBlueGainCommand { get; }

        public ICommand DecreaseGlobalAnalogGainCommand { get; }

        public ICommand IncreaseGlobalAnalogGainCommand { get; }


        #region Command Management

        /// <summary>
        /// With a red gain of CAMERA_GAIN_VALUE_MAX - 1 this is true, and one increase step brings
        /// it to the maximum, after which it turns false; a null gain also gives false.
        /// </summary>
        private bool IncreaseRedGainCommandCanExecute()
        {
            var val = mAlteredConfigData.GetRedGain();
            return val.HasValue && val.Value < CameraCalibrationData.CameraChipConfigData.CAMERA_GAIN_VALUE_MAX;
        }

        /// <summary>
        /// Reads the gain with .Value, which throws on null, so it depends on the command only
        /// running after IncreaseRedGainCommandCanExecute returned true.
        /// </summary>
        private void IncreaseRedGainCommandExecute()
        {
            mAlteredConfigData.SetRedGain(mAlteredConfigData.GetRedGain().Value + 1);
            WriteToLog($"increase red gain to {mAlteredConfigData.GetRedGain().Value}");
            // The change is only made to the altered config data and flagged as pending here;
            // nothing in this class writes it to the camera.
            mPendingConfigDataAdjustment = true;
        }

        /// <summary>
        /// Mirrors the increase check: false when the red gain is null or already at
        /// CAMERA_GAIN_VALUE_MIN.
        /// </summary>
        private bool DecreaseRedGainCommandCanExecute()
        {
            var val = mAlteredConfigData.GetRedGain();
            return val.HasValue && val.Value > CameraCalibrationData.CameraChipConfigData.CAMERA_GAIN_VALUE_MIN;
        }

        private void DecreaseRedGainCommandExecute()
        {
            mAlteredConfigData.SetRedGain(mAlteredConfigData.GetRedGain().Value - 1);
            WriteToLog($"decrease red gain to {mAlteredConfigData.GetRedGain().Value}");
            mPendingConfigDataAdjustment = true;
        }

        /// <summary>
        /// Same range rule as red, applied to the green gain.
        /// </summary>
        private bool IncreaseGreenGainCommandCanExecute()
        {
            var val = mAlteredConfigData.GetGreenGain();
            return val.HasValue && val.Value < CameraCalibrationData.CameraChipConfigData.CAMERA_GAIN_VALUE_MAX;
        }

        private void IncreaseGreenGainCommandExecute()
        {
            mAlteredConfigData.SetGreenGain(mAlteredConfigData.GetGreenGain().Value + 1);
            WriteToLog($"increase green gain to {mAlteredConfigData.GetGreenGain().Value}");
            mPendingConfigDataAdjustment = true;
        }

        /// <summary>
        /// False at CAMERA_GAIN_VALUE_MIN or when there is no green gain value.
        /// </summary>
        private bool DecreaseGreenGainCommandCanExecute()
        {
            var val = mAlteredConfigData.GetGreenGain();
            return val.HasValue && val.Value > CameraCalibrationData.CameraChipConfigData.CAMERA_GAIN_VALUE_MIN;
        }

        private void DecreaseGreenGainCommandExecute()
        {
            mAlteredConfigData.SetGreenGain(mAlteredConfigData.GetGreenGain().Value - 1);
            WriteToLog($"decrease green gain to {mAlteredConfigData.GetGreenGain().Value}");
            mPendingConfigDataAdjustment = true;
        }

        /// <summary>
        /// Blue uses the same CAMERA_GAIN_VALUE_MAX bound as red and green.
        /// </summary>
        private bool IncreaseBlueGainCommandCanExecute()
        {
            var val = mAlteredConfigData.GetBlueGain();
            return val.HasValue && val.Value < CameraCalibrationData.CameraChipConfigData.CAMERA_GAIN_VALUE_MAX;
        }

        private void IncreaseBlueGainCommandExecute()
        {
            mAlteredConfigData.SetBlueGain(mAlteredConfigData.GetBlueGain().Value + 1);
            WriteToLog($"increase blue gain to {mAlteredConfigData.GetBlueGain().Value}");
            mPendingConfigDataAdjustment = true;
        }

        private bool DecreaseBlueGainCommandCanExecute()
        {
            var val = mAlteredConfigData.GetBlueGain();
            return val.HasValue && val.Value > CameraCalibrationData.CameraChipConfigData.CAMERA_GAIN_VALUE_MIN;
        }

        /// <summary>
        /// Unlike the other handlers, this one logs through Log.Write with the camera id added to
        /// the message.
        /// </summary>
        private void DecreaseBlueGainCommandExecute()
        {
            mAlteredConfigData.SetBlueGain(mAlteredConfigData.GetBlueGain().Value - 1);
            Log.Write($"Camera {CameraId}: decrease blue gain to {mAlteredConfigData.GetBlueGain().Value}");
            mPendingConfigDataAdjustment = true;
        }

        /// <summary>
        /// The analog gain is bounded by its own GLOBAL_ANALOG_GAIN_MIN_VALUE rather than the
        /// colour-gain limits.
        /// </summary>
        private bool DecreaseGlobalAnalogGainCommandCanExecute()
        {
            var val = mAlteredConfigData.GlobalAnalogGain;
            return val.HasValue && val.Value > CameraCalibrationData.CameraChipConfigData.GLOBAL_ANALOG_GAIN_MIN_VALUE;
        }

        private void DecreaseGlobalAnalogGainCommandExecute()
        {
            // Nullable arithmetic would keep a null as null, but the can-execute check already
            // rules out a null value before this runs.
            mAlteredConfigData.GlobalAnalogGain = mAlteredConfigData.GlobalAnalogGain - 1;
            WriteToLog($"decrease global analog gain to {mAlteredConfigData.GlobalAnalogGain.Value}");
            mPendingConfigDataAdjustment = true;
        }

        /// <summary>
        /// False when the analog gain is null or has reached GLOBAL_ANALOG_GAIN_MAX_VALUE.
        /// </summary>
        private bool IncreaseGlobalAnalogGainCommandCanExecute()
        {
            var val = mAlteredConfigData.GlobalAnalogGain;
            return val.HasValue && val.Value < CameraCalibrationData.CameraChipConfigData.GLOBAL_ANALOG_GAIN_MAX_VALUE;
        }

        private void IncreaseGlobalAnalogGainCommandExecute()
        {
            mAlteredConfigData.GlobalAnalogGain = mAlteredConfigData.GlobalAnalogGain + 1;
            WriteToLog($"increase global analog gain to {mAlteredConfigData.GlobalAnalogGain.Value}");
            mPendingConfigDataAdjustment = true;
        }

        #endregion

        /// <summary>
        /// The gains are read and passed to the callback before base.OnFinished runs.
        /// </summary>
        protected override void OnFinished()
        {
            if (mRgbAdjustEnabled)
            {
                mCallback?.Invoke((mCamera.DeviceId, mAlteredConfigData.GetRedGain(), mAlteredConfigData.GetGreenGain(), mAlteredConfigData.GetBlueGain(), mAlteredConfigData.GlobalAnalogGain));
            }
            base.OnFinished();
        }
    }
}
