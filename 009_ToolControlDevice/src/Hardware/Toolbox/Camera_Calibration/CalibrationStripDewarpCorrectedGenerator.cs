using System.Collections.Generic;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
  /// <summary>
  /// Each strip is taken to hold exactly four cameras.
  /// </summary>
  public static class CalibrationStripDewarpCorrectedGenerator
  {
    /// <summary>
    /// Generates dewarp corrections for all the cameras in the strip.
    /// 
    /// 1) Adds dewarp correction to all segments in the strip
    /// </summary>
    public static void CalibrationStripDewarpCorrecteds_OneStrip(double fidSpacing, List<CalibrationStripCorrections> strip)
    {
      for (int i = 0; i < 4; ++i)
      {
        strip[i].CreateDewarp(fidSpacing);
      }
    }

    /// <summary>
    /// Generates dewarp corrections for all the cameras in both strips.
    /// 
    /// 1) Adds dewarp correction to all segments in the strip
    /// </summary>
    public static void CalibrationStripDewarpCorrecteds_TwoStrips(double fidSpacing, List<CalibrationStripCorrections> leftStrip, List<CalibrationStripCorrections> rightStrip)
    {
      leftStrip[0].CreateDewarp(fidSpacing);
      leftStrip[1].CreateDewarp(fidSpacing);
      // In the two-strip layout the overlapping cameras reuse another camera's dewarp: right strip
      // camera 0 takes left camera 2's, and left camera 3 takes right camera 1's.
      var anchor = leftStrip[2].CreateDewarp(fidSpacing);
      rightStrip[0].CreateDewarp(anchor);
      var rightAnchor11 = rightStrip[1].CreateDewarp(fidSpacing);
      leftStrip[3].CreateDewarp(rightAnchor11);
      rightStrip[2].CreateDewarp(fidSpacing);
      rightStrip[3].CreateDewarp(fidSpacing);
    }

    public static void CalibrationStripDewarpCorrecteds_Override(CalibrationStripDewarpCorrected[] dewarpOverride, List<CalibrationStripCorrections> leftStrip, List<CalibrationStripCorrections> rightStrip = null)
    {
      // Override arrays are indexed by camera id minus one, so ids must start at 1 and be
      // contiguous.
      leftStrip.ForEach((s) => s.CreateDewarp(dewarpOverride[s.Finder.CameraId - 1]));
      rightStrip?.ForEach((s) => s.CreateDewarp(dewarpOverride[s.Finder.CameraId - 1]));
    }
  }
}
