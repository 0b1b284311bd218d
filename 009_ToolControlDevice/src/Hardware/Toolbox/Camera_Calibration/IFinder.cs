/*
 * Contracts for a camera calibration finder that reports validity, image data, resolution and
 * summary text, with an optional exposure suggestion.
 */
using System.Collections.Generic;
using System.Drawing;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration;

public interface IFinder
{
	bool IsValid { get; }

	int[] ImageData { get; }
	Size Resolution { get; }

	List<string> DetailDisplays { get; }

	string VerifiedSummary { get; }

	string LogInfo();
}

internal interface IFinderExposureControl : IFinder
{
	int GetSuggestedExposure(int currentExposure);
}
