/*
 * Computes each camera's view column start so that neighbouring cameras' regions of interest
 * overlap by at least OVERLAP_MINIMUM_IN_FIDS fids. Shifts are kept in fid units in an array
 * indexed by camera ID minus one. A first pass over ports in ascending order lowers each camera's
 * shift by its gap to the left neighbour. A second pass in descending order raises each shift by
 * its gap to the right neighbour, and both passes read the shifts already changed.
 * StoreColumnStarts then converts the shifts into pixel column starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
  public static class CalibrationStripHorizontalAlignmentGenerator
  {
    const int OVERLAP_MINIMUM_IN_FIDS = 2;

    public static void CalibrationStripHorizontalAlignmentCorrecteds_OneStrip(
      List<CalibrationStripCorrections> strip,
      int[] columnStartOverride = null)
    {
      // The override must hold at least four entries, is applied by list position, and skips both
      // shift passes.
      if (columnStartOverride != null) 
      {
        for (int i = 0; i < 4; ++i)
        {
          strip[i].CreateHorizontalAlignment(columnStartOverride[i]);
        }
      }
      else
      {
        strip.ForEach((s) => s.CreateHorizontalAlignment());

        // The array is sized by the left strip's last camera ID; segments are picked by position
        // but shifts are read by CameraId - 1, so the two agree only when strip[i] has camera ID i
        // + 1.
        var shifts = new double[CalibrationConstants.CAL_STRIP_LEFT.CameraIds.Last()];

        for (int dataPort = 1; dataPort <= shifts.Count(); ++dataPort)
        {
          int previousPort = dataPort - 1;
          // The first port has no left neighbour, and in the second pass the last port has no
          // right neighbour.
          var leftSegmentCorrections = previousPort > 0 ? strip[previousPort - 1] : null;
          var rightSegmentCorrections = strip[dataPort - 1];

          // When moving right starting from the right edge each step 
          // decrement shift value by number_of_overlapping_fids - number_of_roi_fids;
          shifts[dataPort - 1] -= GetGap(leftSegmentCorrections, rightSegmentCorrections, shifts);
        }

        for (int dataPort = shifts.Count(); dataPort >= 1; --dataPort)
        {
          int nextPort = dataPort + 1;
          var leftSegmentCorrections = strip[dataPort - 1];
          var rightSegmentCorrections = nextPort <= shifts.Count() ? strip[nextPort - 1] : null;

          // When moving left starting from the left edge each step 
          // increment shift value by number_of_overlapping_fids - number_of_roi_fids;
          shifts[dataPort - 1] += GetGap(leftSegmentCorrections, rightSegmentCorrections, shifts);
        }

        StoreColumnStarts(strip, shifts);
      }
    }

    /// <summary>
    /// Generates horizontal alignments for all the cameras in both strips.
    /// </summary>
    public static void CalibrationStripHorizontalAlignmentCorrecteds_TwoStrips(List<CalibrationStripCorrections> leftStrip, List<CalibrationStripCorrections> rightStrip,
      int[] columnStartOverride = null)
    {
      if (columnStartOverride != null)
      {
        for (int i = 0; i < 4; ++i)
        {
          // This path writes into existing HorizontalAlignment objects, so
          // CreateHorizontalAlignment must already have run for both strips; the right strip reads
          // entry i plus the first camera ID configured for the right strip.
          leftStrip[i].HorizontalAlignment.ColumnStart = columnStartOverride[i];
          rightStrip[i].HorizontalAlignment.ColumnStart = columnStartOverride[i + CalibrationConstants.CAL_STRIP_RIGHT.CameraIds.First()];
        }
      }
      else
      {
        leftStrip.ForEach((s) => s.CreateHorizontalAlignment());
        rightStrip.ForEach((s) => s.CreateHorizontalAlignment());

        var shifts = new double[CalibrationConstants.CAL_STRIP_RIGHT.CameraIds.Last()];

        // From port 4 on, port p maps to rightStrip[p - rightCameraIdOffset], so that ID must be
        // at most 3 for port 4 to index the right strip.
        var rightCameraIdOffset = rightStrip.First().Finder.CameraId;

        for (int dataPort = 1; dataPort <= shifts.Count(); ++dataPort)
        {
          int previousPort = dataPort - 1;

          CalibrationStripCorrections leftSegment = null;
          CalibrationStripCorrections rightSegment = null;

          // Ports 1 to 3 take their neighbours from the left strip, and port 4 onward from the
          // right strip.
          if (dataPort < 4)
          {
            rightSegment = leftStrip[dataPort - 1];

            if (previousPort > 0) { leftSegment = leftStrip[previousPort - 1]; }
          }
          else
          {
            leftSegment = rightStrip[previousPort - rightCameraIdOffset];

            if (dataPort <= shifts.Count()) { rightSegment = rightStrip[dataPort - rightCameraIdOffset]; }
          }

          // When moving right starting from the right edge each step 
          // decrement shift value by number_of_overlapping_fids - number_of_roi_fids;
          shifts[dataPort - 1] -= GetGap(leftSegment, rightSegment, shifts);
        }

        for (int dataPort = shifts.Count(); dataPort >= 1; --dataPort)
        {
          int nextPort = dataPort + 1;

          CalibrationStripCorrections leftSegment = null;
          CalibrationStripCorrections rightSegment = null;

          // Ports 1 and 2 pair left-strip neighbours, and from port 3 the pair comes from the
          // right strip; the dataPort > 0 test always holds inside this loop.
          if (nextPort < 4)
          { 
            rightSegment = leftStrip[nextPort - 1];

            if (dataPort > 0) { leftSegment = leftStrip[dataPort - 1]; }
          }
          else
          {
            leftSegment = rightStrip[dataPort - rightCameraIdOffset];

            if (nextPort <= shifts.Count()) { rightSegment = rightStrip[nextPort - rightCameraIdOffset]; }
          }

          // When moving left starting from the left edge each step 
          // increment shift value by number_of_overlapping_fids - number_of_roi_fids;
          shifts[dataPort - 1] += GetGap(leftSegment, rightSegment, shifts);
        }

        StoreColumnStarts(leftStrip.Union(rightStrip).ToList(), shifts);

        // Reading ViewOrigin here fixes it from the column starts just stored, so this must follow
        // StoreColumnStarts; the two cross-strip entries then take the other strip's origin in
        // place of their own.
        leftStrip[3].ViewOrigin = rightStrip[1].ViewOrigin;
        rightStrip[0].ViewOrigin = leftStrip[2].ViewOrigin;
      }

    }

    static double GetGap(CalibrationStripCorrections leftSegment, CalibrationStripCorrections rightSegment, double[] shifts)
    {
      // A missing right neighbour uses 21 * 4 as its left edge, and a missing left neighbour uses
      // 0 as its right edge.
      var leftEdge = rightSegment == null ? 21d * 4 : rightSegment.HorizontalAlignment.GetRoiLeftEdgePatternIndex(shifts[rightSegment.Finder.CameraId - 1]);
      var rightEdge = leftSegment == null ? 0d : leftSegment.HorizontalAlignment.GetRoiRightEdgePatternIndex(shifts[leftSegment.Finder.CameraId - 1]);

      // For example, a left edge of 40 and a right edge of 41 give 2 + (40 - 41) = 1, so the shift
      // moves by one fid; a right edge of 45 gives -3, which is clamped to 0 and leaves the shift
      // unchanged.
      double gap = OVERLAP_MINIMUM_IN_FIDS + (leftEdge - rightEdge);
      return Math.Max(0d, gap);
    }

    static void StoreColumnStarts(List<CalibrationStripCorrections> strip, double[] shiftsInFids)
    {
      foreach (var correction in strip)
      {
        // The shift in fids times the raw fid spacing, plus half the sensor width left over beyond
        // the view width, plus the calibration image origin.
        double columnStart = shiftsInFids[correction.Finder.CameraId - 1] * correction.Finder.FidSpacing + (correction.Finder.Resolution.Width - CalibrationConstants.CameraSystem.ViewWidth) / 2d + correction.Finder.CalImage.Origin.X;
        // Rounded to a multiple of 4 with Math.Round's default ties-to-even: -16 stays -16, 13
        // becomes 12, and 10 (2.5 quarters) becomes 8.
        correction.HorizontalAlignment.ColumnStart = 4 * (int)(Math.Round(columnStart / 4));
      }
    }
  }
}
