using System;
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    /// <summary>
    /// Performs a single calibration worker that ONLY balances
    /// the red, green, and blue gain values (automatically adjusts
    /// these values to minimize the difference between these values)
    /// </summary>
    public class WhiteBalanceOnlyCalibration : AbstractCalibrator
    {
        private readonly int mDrawerId;
        protected override ConditionLocations Location { get; } = ConditionLocations.Toolbox_WhiteBalance_Start;

        public WhiteBalanceOnlyCalibration(IDeviceInfo info, ToolboxHardware toolboxHardware, Action<object> callback) : base(info, toolboxHardware, callback)
        {
            // This always calibrates drawer 1.
            mDrawerId = 1;

            Start();
        }

        public override string PrestartWarning => LocalizedText.GUIStrings.WhiteBalancePrestartWarning;
        public static ConditionInfo PreConditionCheck(ToolboxHardware toolboxHardware)
        {
            ConditionInfo baseCheck = AbstractCalibrator.PreConditionCheck(toolboxHardware);
            if(baseCheck.Condition != ConditionCodes.Success)
            {
                return baseCheck;
            }

            // White balance needs the RGB gain lock. Without it the gains count as protected, and
            // the check returns a condition code that stops the run.
            if(!toolboxHardware.DeviceParameters.CameraRgbLock)
            {
                return new ConditionInfo(ConditionCodes.Devices_Protected_Object, ConditionLocations.Toolbox_White_Balance_PreConditionCheck, LocalizedText.GUIStrings.CameraRgbGainValuesProtected);
            }

            return new ConditionInfo(ConditionCodes.Success, ConditionLocations.Toolbox_White_Balance_PreConditionCheck, null);
        }
        protected override List<AbstractCalibrationWorker> GetWorkers()
        {
            IToolboxHAL hal = mToolboxHardware.HardwareLayer;

            // One strip worker does the work, in its white-balance-only mode (no dewarp, column
            // starts or RCP).
            return new List<AbstractCalibrationWorker>() { new CalibrationStripWorker(LocalizedText.GUIStrings.WhiteBalance, mDrawerId, mInfo, hal, whiteBalanceOnly: true) };
        }
    }
}
