/*
 * Recalibrates a single drawer by listing two workers in partial mode: a calibration-strip worker
 * and then a position-strip worker, both for the drawer id given at construction. Drawer is
 * assigned before Start, and GetWorkers reads Drawer.Value, so it must hold a value by then. The
 * static precondition check reuses the base check and reports success under this app's own
 * location code.
 */
using GuiShared.ViewModels;
using System;
using System.Collections.Generic;
using ToolControlDevice.Hardware.Commands;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class SingleDrawerCalibration : AbstractCalibrator
    {
        public SingleDrawerCalibration(int drawerId, IDeviceInfo info, ToolboxHardware toolboxHardware, Action<object> callback)
            : base(info, toolboxHardware, callback)
        {
            Drawer = drawerId;
            Start();
        }

        protected override ConditionLocations Location => ConditionLocations.SINGLE_DRAWER_CALIBRATION_APP;

        public override string PrestartWarning => ToolControlSystem.LocalizedText.GUIStrings.SingleDrawerCalibrationPrestartWarning;

        #region Calibration Workflow

        /// <summary>
        /// Declared with new, so it hides the base static method instead of overriding it; callers
        /// must name this class to get it.
        /// </summary>
        public new static ConditionInfo PreConditionCheck(ToolboxHardware toolboxHardware)
        {
            var baseCondition = AbstractCalibrator.PreConditionCheck(toolboxHardware);
            if (baseCondition.Condition != ConditionCodes.Success)
                return baseCondition;

            return new ConditionInfo(ConditionCodes.Success, ConditionLocations.SINDRAWERCALAPP_PRECOND_CHK);
        }

        protected override List<AbstractCalibrationWorker> GetWorkers()
        {
            var platform = mToolboxHardware.HardwareLayer;
            var modeTitle = ToolControlSystem.LocalizedText.GUIStrings.SingleDrawer;
            return new List<AbstractCalibrationWorker>()
            {
                new CalibrationStripWorker(modeTitle, Drawer.Value, mInfo, platform, fullCalibration: false),
                new PositionStripWorker(modeTitle, isFullCalibration: false, Drawer.Value, mInfo, platform, logStartingInfo: false)
            };
        }

        #endregion
    }
}
