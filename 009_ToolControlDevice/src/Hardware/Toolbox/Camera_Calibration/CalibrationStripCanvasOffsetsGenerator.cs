using System;
using System.Collections.Generic;
using System.Linq;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
  /// <summary>
  /// Offsets are rounded to even values so every canvas starts on an even column.
  /// </summary>
  public static class CalibrationStripCanvasOffsetsGenerator
  {
    /// <summary>
    /// Generates canvas offsets for a canvas orientated left-to-right with no rotations to cameras.
    /// 
    /// Input: List of corrections with no rotation.  
    /// Output: List of offsets for camera canvases with the same order as the input.
    /// </summary>
    public static List<int> GetCanvasOffsets(IEnumerable<CalibrationStripRcpCorrected> corrections, int leftPositionStripCenterInRawSpace, double fidSpacingInRawSpace)
    {
      var leftDotLocationInRawSpace = leftPositionStripCenterInRawSpace - fidSpacingInRawSpace / 2;
      // All offsets are measured relative to the left fiducial dot as seen in the first camera's
      // master space.
      var leftDotLocationInMasterSpace = corrections.First().FromViewRawToMasterFinal(leftDotLocationInRawSpace, 0).X;

      // Maps each camera's raw x 640 to master space, subtracts 624 and the left dot position,
      // adds 128, then rounds to even; e.g. 1000.7 - 624 - 200 + 128 = 304.7 gives 304.
      return corrections
        .Select(c => c.FromViewRawToMasterFinal(320 * 2, 0).X)
        .Select(x => x - 312 * 2)
        .Select(x => x - leftDotLocationInMasterSpace)
        .Select(x => x + 64 * 2)
        .Select(x => 2 * (int)(Math.Round(x / 2))).ToList();
    }
  }
}
