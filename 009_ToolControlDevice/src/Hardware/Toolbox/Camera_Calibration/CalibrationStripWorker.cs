/*
 * Runs a calibration strip pass for one drawer. The constructor chooses which of white balance,
 * dewarp with column starts, and RCP to perform. Each camera gets a controller, and the finders
 * from each finished task are stored per strip side. When all tasks are done, an analyzer computes
 * new values from the stored finders and the drawer training is invalidated. One command queue per
 * camera then sends the chip config, dewarp and drawer RCP data. Finish is called only when the
 * queues report success.
 */
using Common;
using GuiShared;
using GuiShared.Device.Hardware.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Commands;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
	/// <summary>
	/// To run calibration strip worker
	/// </summary>
	public class CalibrationStripWorker : AbstractCalibrationWorker
	{
		#region Member Vars

		private readonly int mDrawerId;
		private readonly bool mDoWhiteBalance;
		private readonly bool mDoDewarpAndColumnStarts;
		private readonly bool mDoRcp;
		private List<CalibrationStripFinder> CalibrationStripLeft;
		private List<CalibrationStripFinder> CalibrationStripRight;
		/// <summary>
		/// Indexed by camera id minus one. A caller-supplied array is shared with other workers and
		/// is overwritten in TasksCompleted. Without one, a zero-filled array sized to the system
		/// camera count is used.
		/// </summary>
		private readonly int[] mLastExposures;

		#endregion Member Vars

		#region Properties

		protected override string Title
		{
			get
			{
				if (mDoRcp) { return GUIStrings.CalibrationStrip; }
				if (mDoWhiteBalance) { return GUIStrings.WhiteBalance; }
				return GUIStrings.CalibrationStrip;
			}
		}

		#endregion Properties

		#region C'tors

		/// <summary>
		/// 
		/// </summary>
		/// <param name="modeTitle"></param>
		/// <param name="drawerId"></param>
		/// <param name="info"></param>
		/// <param name="hardware"></param>
		/// <param name="fullCalibration"></param>
		/// <param name="whiteBalanceOnly">lock or disable calling Global Initializer</param>
		public CalibrationStripWorker(string modeTitle, int drawerId, IDeviceInfo info, IToolboxHAL hardware, bool fullCalibration = false, bool whiteBalanceOnly = false, int[] lastExposures = null, bool logStartingInfo = true)
			: base(modeTitle, new List<int> { drawerId }, info, hardware, logStartingInfo)
		{
			mDrawerId = drawerId;
			// Full calibration enables all three steps, except white balance when the RGB lock
			// parameter is set. White-balance-only enables just that step, and any other call runs
			// RCP only. If both flags are true, fullCalibration takes precedence.
			if (fullCalibration == true)
			{
				// Disable white balance when CameraRgbLock is enabled.
				if (info.DeviceParameters.CameraRgbLock)
				{
					Log.Write("Skipping white balance due to CameraRgbLock");
					mDoWhiteBalance = false;
				}
				else
				{
					mDoWhiteBalance = true;
				}

				mDoDewarpAndColumnStarts = true;
				mDoRcp = true;
			}
			else if (whiteBalanceOnly == true)
			{
				mDoWhiteBalance = true;
				mDoDewarpAndColumnStarts = false;
				mDoRcp = false;
			}
			else
			{
				mDoWhiteBalance = false;
				mDoDewarpAndColumnStarts = false;
				mDoRcp = true;
			}

			mLastExposures = lastExposures ?? new int[hardware.CameraCalibrationDataSet[0].NumSystemCameras];

			// The check runs after the fields are set, so full or white-balance runs on any drawer
			// other than 1 fail here.
			if ((fullCalibration | whiteBalanceOnly) && drawerId != 1) { throw new ArgumentException("Full calibration or white balance possible only on drawer 1!!!"); }
		}

		#endregion C'tors

		#region API

		/// <summary>
		/// 
		/// </summary>
		/// <returns></returns>
		protected override CameraController GetCameraController(
			int idx, IHardwareCommandExecuter camera, int drawerPosition, bool isRightStrip)
		{
			double approxSpacing = CalibrationConstants.Fid.GetApproximatePixelSpacing(drawerPosition);
			int idPlusOne = idx + 1;
			// Camera ids are one-based while idx is zero-based, so idx 0 matches id 1. The first
			// and last flags compare against the strip side being imaged.
			bool isFirst = (idPlusOne == CalibrationConstants.CAL_STRIP_LEFT.CameraIds.Min() && !isRightStrip)
				|| (idPlusOne == CalibrationConstants.CAL_STRIP_RIGHT.CameraIds.Min() && isRightStrip);
			bool isLast = (idPlusOne == CalibrationConstants.CAL_STRIP_LEFT.CameraIds.Max() && !isRightStrip)
				|| (idPlusOne == CalibrationConstants.CAL_STRIP_RIGHT.CameraIds.Max() && isRightStrip);
			int? rowStart = mStartingCameraCalibrationData[camera.DeviceId - 1].CameraChipConfig.RowStartImageSpace;

			int? colStart = null;
			int? colSize = null;
			// When dewarp and column starts are not being recalibrated, the controller is windowed
			// to the stored column start and the standard view width. Otherwise both stay null.
			if (!mDoDewarpAndColumnStarts)
			{
				colStart = mStartingCameraCalibrationData[camera.DeviceId - 1].CameraChipConfig.ColumnStart;
				colSize = CalibrationConstants.CameraSystem.ViewWidth;
			}

			return new CameraControllerCalibrationStripVM(
				camera, approxSpacing, mInfo, isFirst, isLast,
				mDoWhiteBalance, mLastExposures[camera.DeviceId - 1],
				rowStart, CalibrationConstants.CameraSystem.ViewHeight,
				colStart, colSize);
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="theTask"></param>
		/// <returns></returns>
		protected override string GetInstructions(WorkerTask theTask)
		{
			if (theTask.IsFullStrip == true)
			{
				return base.GetInstructions(theTask);
			}
			else
			{
				// A partial strip adds the instruction about placing the strip over the side dots.
				return base.GetInstructions(theTask) + Environment.NewLine + GUIStrings.CalibrationStripOverSideDots;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="theTask"></param>
		/// <returns></returns>
		protected override List<SoundInfo> GetAudioPrompts(WorkerTask theTask)
		{
			SoundInfo info;
			if (theTask.IsFullStrip == true)
			{
				info = new SoundInfo(
					ToolControlSystem.Enums.SoundFiles.InsertCalibrationStripDrawer1,
					string.Format(EnumStrings.SoundFiles_CalibrationStripPlaceInDrawer, theTask.DrawerId));
			}
			else if (theTask.IsRightStrip == true)
			{
				info = new SoundInfo(
					ToolControlSystem.Enums.SoundFiles.InsertCalibrationStripDrawer1_Right,
					string.Format(EnumStrings.SoundFiles_CalibrationStripPlaceInDrawer_Right, theTask.DrawerId));
			}
			else
			{
				info = new SoundInfo(
					ToolControlSystem.Enums.SoundFiles.InsertCalibrationStripDrawer1_Left,
					string.Format(EnumStrings.SoundFiles_CalibrationStripPlaceInDrawer_Left, theTask.DrawerId));
			}

			return new List<SoundInfo>() { info };
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="task"></param>
		/// <returns></returns>
		protected override List<GuiShared.ViewModels.ScreenObjectSelectorDisplay> GetAdditionalButtons(WorkerTask task)
		{
			return CreateLegend(CalibrationStripFinder.GetDotColorLegend());
		}

		/// <summary>
		/// 
		/// </summary>
		protected override void OnTaskDone(WorkerTask task, IEnumerable<IFinder> finders)
		{
			// Each finder is cast to CalibrationStripFinder, which throws if a task produced
			// another finder type. The new list replaces any earlier result for that side.
			var cals = finders.Select(f => (CalibrationStripFinder)f).ToList();
			if (task.IsRightStrip == false) { CalibrationStripLeft = cals; }
			else { CalibrationStripRight = cals; }
		}

		/// <summary>
		/// 
		/// </summary>
		public CalibrationStripAnalyzer CalStripAnalyzer { get; private set; }
		/// <summary>
		/// 
		/// </summary>
		protected override void TasksCompleted()
		{
			// Value throws if any camera's stored row start is null.
			var rowStarts = mStartingCameraCalibrationData.Select(d => d.CameraChipConfig.RowStartImageSpace.Value).ToArray();
			var dotLocationOffset = mStartingCameraCalibrationData[0].DrawerCalData[mDrawerId - 1].DotLocationOffset;

			// The first constructor is used when the strip images must yield new column starts and
			// dewarp. The second receives the stored dewarp and column starts instead.
			if (mDoDewarpAndColumnStarts)
			{
				CalStripAnalyzer = new CalibrationStripAnalyzer(
					rowStarts, dotLocationOffset,
					CalibrationStripLeft, CalibrationStripRight);
			}
			else
			{
				var colStarts = mStartingCameraCalibrationData.Select(d => d.CameraChipConfig.ColumnStart.Value).ToArray();
				CalStripAnalyzer = new CalibrationStripAnalyzer(
					rowStarts, dotLocationOffset,
					mStartingDewarpCorrected, colStarts,
					CalibrationStripLeft, CalibrationStripRight);
			}

			// The analyzer's canvas offsets are copied into this drawer's entry of the per-drawer
			// offsets list. The whole list is later sent to each camera.
			var tempColumnStarts = mStartingCameraCalibrationData[0].DrawerCalData
				.Select(d => d.Offsets).ToList();
			Array.Copy(CalStripAnalyzer.CanvasOffsets.ToArray(), tempColumnStarts[mDrawerId - 1], CalStripAnalyzer.CanvasOffsets.Count);

			// Chip configuration or dewarp changes invalidate every drawer's training, while an
			// RCP-only run invalidates just this drawer.
			if (mDoDewarpAndColumnStarts || mDoWhiteBalance)
			{
				InvalidateDrawerTrainingAllDrawers();
			}
			else if (mDoRcp)
			{
				InvalidateDrawerTraining(mDrawerId);
			}

			int camIdx = 0;
			var commandQueues = new List<HardwareCommandQueue>();
			foreach (var camera in mHardware.CameraSetInterface)
			{
				// With only a left strip, every exposure comes from the left list. With both
				// strips, the first three cameras use the left list, and the rest map into the
				// right list by subtracting the first right camera id and adding one. For example,
				// if that id were 4, camIdx 3 maps to right index 0.
				if (CalibrationStripRight == null || camIdx < 3)
				{
					mLastExposures[camIdx] = CalibrationStripLeft[camIdx].CalImage.ShutterWidth;
				}
				else
				{
					mLastExposures[camIdx] = CalibrationStripRight[camIdx - CalibrationConstants.CAL_STRIP_RIGHT.CameraIds[0] + 1].CalImage.ShutterWidth;
				}
				mLogInfo.AppendLine(string.Format("  CameraID = {0}", camIdx + 1));
				var cmdQueue = new HardwareCommandQueue(camera, ConditionLocations.calibration_strip_010, null, 100);
				
				if (mDoDewarpAndColumnStarts || mDoWhiteBalance)
				{
					// Send the camera chip configurations
					var camConfig = new CameraCalibrationData.CameraChipConfigData();
					if (mDoDewarpAndColumnStarts)
					{
						camConfig.ColumnSize = CalibrationConstants.CameraSystem.ViewWidth;
						camConfig.ColumnStart = CalStripAnalyzer.ColumnStarts[camIdx];
					}
					if (mDoWhiteBalance)
					{
						camConfig.SetRedGain((int)Math.Round(CalStripAnalyzer.ColorGains[camIdx].Red));
						camConfig.SetGreenGain((int)Math.Round(CalStripAnalyzer.ColorGains[camIdx].Green));
						camConfig.SetBlueGain((int)Math.Round(CalStripAnalyzer.ColorGains[camIdx].Blue));
					}

					mLogInfo.AppendLine("      SendCalDataCommand: camConfig = " + camConfig.LogInfo());

					// The burn command is queued directly after the config in the same camera
					// queue, so it follows the config.
					cmdQueue.Commands.Enqueue(new SendCalDataCommand(camConfig, null, true));

					// Burn Camera to Flash
					cmdQueue.Commands.Enqueue(new BurnCameraWindowDataCommand());
				}

				if (mDoDewarpAndColumnStarts)
				{
					// Send the Dewarp values
					mLogInfo.AppendLine("      SendDewarpAveragesDataCommand:");
					mLogInfo.AppendLine("          DewarpColumns = " + string.Join(",", CalStripAnalyzer.DewarpColumns[camIdx]));
					mLogInfo.AppendLine("          DewarpRows = " + string.Join(",", CalStripAnalyzer.DewarpRows[camIdx]));
					cmdQueue.Commands.Enqueue(new SendDewarpAveragesDataCommand(
						CalStripAnalyzer.DewarpColumns[camIdx], CalStripAnalyzer.DewarpRows[camIdx]));
				}

				if (mDoRcp)
				{
					// Send the Setup information
					int dotLocation = 0;
					// For the first and last cameras in the drawer, we need to sync together
					if (camIdx == 0 || camIdx == mHardware.CameraSetInterface.Count() - 1)
					{
						dotLocation = mStartingCameraCalibrationData[camIdx].DrawerCalData[mDrawerId - 1].DotLocationOffset
							+ mStartingCameraCalibrationData[camIdx].CameraChipConfig.ColumnStart.Value
							- CalStripAnalyzer.ColumnStarts[camIdx];
					}
					mLogInfo.Append("      SetCameraDrawerData:");
					mLogInfo.Append(string.Format(" {0} = {1},", nameof(mDrawerId), mDrawerId));
					mLogInfo.Append(string.Format(" FidSpacingsInDewarpedSpace = {0},", CalStripAnalyzer.FidSpacingsInDewarpedSpace[camIdx]));
					mLogInfo.Append(string.Format(" {0} = {1},", nameof(dotLocation), dotLocation));
					mLogInfo.AppendLine(" Rcp = " + CalStripAnalyzer.Rcps[camIdx].LogInfo());

					cmdQueue.Commands.Enqueue(new SetCameraDrawerData(mDrawerId,
						CalStripAnalyzer.FidSpacingsInDewarpedSpace[camIdx], dotLocation, CalStripAnalyzer.Rcps[camIdx]));
					// Each camera receives the offsets list for all drawers, not just this one.
					cmdQueue.Commands.Enqueue(new SetCanvasOffsetsCommand(tempColumnStarts));
				}

				commandQueues.Add(cmdQueue);

				camIdx++;
			}

			// OnCameraCommandsFinished is passed as the completion callback for the queues of all
			// cameras.
			new MultiHardwareCommandQueues(commandQueues, OnCameraCommandsFinished);
		}

		/// <summary>
		/// On any condition other than Success, the analyzer results are not logged and Finish is
		/// not called.
		/// </summary>
		private void OnCameraCommandsFinished(ConditionInfo result)
		{
			if (result.Condition == ToolControlSystem.Enums.ConditionCodes.Success)
			{
				mLogInfo.AppendLine("CalStripAnalyzer:");
				mLogInfo.Append(CalStripAnalyzer.LogInfo().PrependAllLines("\t"));

				Finish();
			}
		}

		#endregion API
	}
}
