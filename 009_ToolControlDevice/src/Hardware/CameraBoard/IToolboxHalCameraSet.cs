/*
 * Hardware entry points for a toolbox camera set: stitched drawer images, tool detection
 * summaries, one error-reporting command executer for each camera, and each camera's calibration
 * data.
 */
using System.Collections.Generic;
using ToolControlDevice.Hardware.Interfaces;

namespace ToolControlDevice.Hardware.CameraBoard
{
	public interface IToolboxHalCameraSet
	{
		IStitchedImageSetProvider StitchedImageProvider { get; set; }
		IToolDetectionSummaryEventProvider ToolDetectEventProvider { get; set; }
		IEnumerable<IHardwareCommandExecutorWithErrorEvent> CameraSetInterface { get; set; }
		List<CameraCalibrationData> CameraCalibrationDataSet { get; set; }
	}
}
