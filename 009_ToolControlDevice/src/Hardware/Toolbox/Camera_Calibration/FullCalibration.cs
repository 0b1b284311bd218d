/*
 * Defines the full calibration sequence. The constructor sets the prestart warning, noting
 * protected RGB gains when the lock parameter is on, and then starts the calibrator. The worker
 * list begins with a white strip pass and a full calibration strip pass on drawer 1, followed by a
 * position strip pass. Each further drawer then gets an RCP-only calibration strip pass and a
 * position strip pass. One exposure array and one row-start array are shared by all of these
 * workers.
 */
using System;
using System.Collections.Generic;
using ToolControlSystem.Enums;
using ToolControlSystem;
using ToolControlSystem.LocalizedText;
using Common;
using GuiShared;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    /// <summary>
    /// 
    /// </summary>
	public class FullCalibration : AbstractCalibrator
	{
		#region Member Vars

		#endregion Member Vars

		#region Properties
        /// <summary>
        /// 
        /// </summary>
		protected override ConditionLocations Location { get; } = ConditionLocations.FullCalibration_011;
        /// <summary>
        /// 
        /// </summary>
		public override string PrestartWarning { get; } = GUIStrings.FullCalibrationPrestartWarning;

		#endregion Properties

		#region C'tors

        /// <summary>
        /// 
        /// </summary>
        /// <param name="info"></param>
        /// <param name="toolboxHardware"></param>
        /// <param name="callback"></param>
		public FullCalibration(IDeviceInfo info, ToolboxHardware toolboxHardware, Action<object> callback)
			: base(info, toolboxHardware, callback)
		{
			// Add warning that RGB values are locked during full cal.
			if (info.DeviceParameters.CameraRgbLock)
			{
				// The warning set here replaces the property's initializer value, so the
				// protected-gains note appears only when the lock is on.
				PrestartWarning = GUIStrings.FullCalibrationPrestartWarning + " (* " + GUIStrings.CameraRgbGainValuesProtected + " *)";
			}
			else
			{
				PrestartWarning = GUIStrings.FullCalibrationPrestartWarning;
			}

			Start();
		}

		#endregion C'tors

		#region Static API

        /// <summary>
        /// 
        /// </summary>
        /// <param name="toolboxHardware"></param>
        /// <returns></returns>
		public static ConditionInfo PreConditionCheck(ToolboxHardware toolboxHardware)
		{
			return AbstractCalibrator.PreConditionCheck(toolboxHardware);
		}

		#endregion Static API

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
		protected override List<AbstractCalibrationWorker> GetWorkers()
		{
			var hardware = mToolboxHardware.HardwareLayer;

			// Zero-filled until the first calibration strip worker writes each camera's shutter
			// width. The later drawers' workers then read these as their starting exposures.
			var lastExposures = new int[hardware.CameraCalibrationDataSet[0].NumSystemCameras];

			var lastRowStarts = new int[hardware.CameraCalibrationDataSet[0].NumSystemCameras];

			string title = GUIStrings.Full;

			var tasks = new List<AbstractCalibrationWorker>()
			{
				new WhiteStripWorker(title, mInfo, hardware, true),
				new CalibrationStripWorker(title, 1, mInfo, hardware, true, false, lastExposures, false),
				new PositionStripWorker(title, true, 1, mInfo, hardware, lastRowStarts, false),
			};

			// Drawer 1 is already handled by the full calibration workers above, so the loop
			// starts at 2. With a single drawer it adds nothing.
			for (int i = 2; i <= hardware.CameraCalibrationDataSet[0].NumToolboxDrawers; ++i)
			{
				tasks.Add(new CalibrationStripWorker(title, i, mInfo, hardware, false, false, lastExposures, false));
				tasks.Add(new PositionStripWorker(title, true, i, mInfo, hardware, lastRowStarts, false));
			}

			return tasks;
		}
	}
}
