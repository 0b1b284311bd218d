/*
 * Builds the RCP correction values for the calibration strip cameras in one of two ways. Without
 * an override, the first camera's CreateRcp returns an averager, and each later camera is built
 * against it. With an override, the given affine transforms are loaded directly. The two-strip
 * variant also passes the left strip's third RCP into every right-strip camera and loads it into
 * the right averager.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlSystem;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
	/// <summary>
	/// Generates the calibration strip RCP corrected values.
	/// </summary>
	public static class CalibrationStripRcpCorrectedGenerator
	{
		#region API

		public static void CalibrationStripRcpCorrecteds_OneStrip(
			List<CalibrationStripCorrections> strip,
			CameraCalibrationData.AffineTransform[] rcpOverride = null)
		{
			// Without an override the strip must have at least one entry, because First throws on
			// an empty list.
			if (rcpOverride == null)
			{
				// Generate RCPs from strip
				var rcpAverager = strip.First().CreateRcp();

				foreach (var corrections in strip.Skip(1))
				{
					corrections.CreateRcp(rcpAverager);
				}
			}
			else
			{
				// Generate RCPs from from rcpOverrides
				for (var i = 0; i < 4; i++)
				{
					// The override path reads positions 0 to 3, so both the strip and rcpOverride
					// need at least four entries.
					strip[i].CreateRcp(rcpOverride[i]);
				}
			}
		}

		public static void CalibrationStripRcpCorrecteds_TwoStrips(
			List<CalibrationStripCorrections> leftStrip,
			List<CalibrationStripCorrections> rightStrip,
			CameraCalibrationData.AffineTransform[] rcpOverride = null)
		{
			if (rcpOverride != null)
			{
				// Generate RCPs from from rcpOverrides
				for (var i = 0; i < 4; i++)
				{
					var cameraId = CalibrationConstants.CAL_STRIP_RIGHT.CameraIds.First();
					leftStrip[i].CreateRcp(rcpOverride[i]);
					// Right-strip overrides are offset by the first right camera id. For example,
					// if that id were 4, right camera i would take rcpOverride[i + 4].
					rightStrip[i].CreateRcp(rcpOverride[i + cameraId]);
				}
				return;
			}

			var leftAverager = leftStrip[0].CreateRcp();
			leftStrip[1].CreateRcp(leftAverager);
			var sharedWallRcp = leftStrip[2].CreateRcp(leftAverager);
			leftStrip[3].CreateRcp(leftAverager);

			var rightAverager = rightStrip[0].CreateRcp();
			rightStrip[1].CreateRcp(rightAverager, sharedWallRcp);
			rightStrip[2].CreateRcp(rightAverager, sharedWallRcp);
			rightStrip[3].CreateRcp(rightAverager, sharedWallRcp);
			rightAverager.LoadAffine(sharedWallRcp);
		}

		#endregion API
	}
}
