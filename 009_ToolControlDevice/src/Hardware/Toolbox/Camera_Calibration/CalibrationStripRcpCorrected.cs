using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ToolControlDevice.Hardware.CameraBoard;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
  /// <summary>
  /// One camera's rotation and translation from its dewarped view into master space, the space
  /// shared by all cameras of the toolbox. Master space is the strip's own grid: the column of the
  /// anchor's reference fid at x = 0, the strip's top row at y = 0 and one fid spacing (in dewarped
  /// pixels) per column and row. The transform is the least-squares rigid fit of the camera's
  /// dewarped fid centres to where the strip pattern says they are.
  /// </summary>
  public class CalibrationStripRcpCorrected : CameraCalibrationData.AffineTransform
  {
    public CalibrationStripDewarpCorrected Dewarp { get; }
    public int ReferenceFidPatternIndex { get; }
    public double FidSpacingInDewarpedSpace { get; }

    /// <summary>
    /// Takes a stored transform as it is.
    /// </summary>
    public CalibrationStripRcpCorrected(CalibrationStripDewarpCorrected dewarp, CameraCalibrationData.AffineTransform rcp)
    {
      Dewarp = dewarp;
      LoadAffine(rcp);
    }

    /// <summary>
    /// Without an anchor this camera defines master space. With an anchor the fit is made to the
    /// anchor's grid, which is master space unless anchorToMaster is given: then the anchor's grid
    /// belongs to another strip, and the point is taken back into the anchor camera's view and on
    /// to master space by anchorToMaster, the same camera's transform from the first strip.
    /// </summary>
    public CalibrationStripRcpCorrected(
      CalibrationStripDewarpCorrected dewarp,
      double fidSpacingInDewarpedSpace,
      FidCandidate referenceFidCalibrationRaw,
      int referenceFidPatternIndex,
      CalibrationStripRcpCorrected anchor = null,
      CalibrationStripRcpCorrected anchorToMaster = null)
    {
      Dewarp = dewarp;
      ReferenceFidPatternIndex = referenceFidPatternIndex;
      FidSpacingInDewarpedSpace = fidSpacingInDewarpedSpace;

      int gridOriginPatternIndex = anchor?.ReferenceFidPatternIndex ?? referenceFidPatternIndex;
      double gridSpacing = anchor?.FidSpacingInDewarpedSpace ?? fidSpacingInDewarpedSpace;

      var viewPoints = new List<Point>();
      var gridPoints = new List<Point>();
      var segment = dewarp.Finder.CalibrationStripSegment;
      int referenceColumnIdx = segment.FindIndex(c => c.Fids.Contains(referenceFidCalibrationRaw));
      for (int columnIdx = 0; columnIdx < segment.Count; columnIdx++)
      {
        var column = segment[columnIdx];
        // Bit i of the column value is the fid in row i from the top; fids are sorted top down.
        var rows = Enumerable.Range(0, CalibrationConstants.CalStrip.NumRows).Where(r => ((column.Value >> r) & 1) == 1).ToList();
        if (rows.Count != column.Fids.Count) { continue; }

        int patternIndex = referenceFidPatternIndex + columnIdx - referenceColumnIdx;
        for (int i = 0; i < rows.Count; i++)
        {
          viewPoints.Add(dewarp.FromCalibrationRawToViewDewarped(column.Fids[i].Center));
          gridPoints.Add(new Point((patternIndex - gridOriginPatternIndex) * gridSpacing, rows[i] * gridSpacing));
        }
      }

      var fit = FitRigid(viewPoints, gridPoints);
      LoadAffine(anchorToMaster == null ? fit : Merge(Merge(fit, Invert(anchor)), anchorToMaster));
    }

    public void LoadAffine(CameraCalibrationData.AffineTransform affine)
    {
      Cosine = affine.Cosine;
      Sine = affine.Sine;
      DeltaX = affine.DeltaX;
      DeltaY = affine.DeltaY;
    }

    #region To<>From Calls - Public

    public Point FromViewRawToMasterFinal(double x, double y)
    {
      return Apply(this, Dewarp.FromViewRawToViewDewarped(x, y));
    }

    public Point FromCalibrationRawToMasterFinal(double x, double y)
    {
      return Apply(this, Dewarp.FromCalibrationRawToViewDewarped(new Point(x, y)));
    }

    public System.Drawing.Point FromCalibrationRawToMasterFinalRounded(int x, int y)
    {
      return Round(FromCalibrationRawToMasterFinal(x, y));
    }

    public System.Drawing.Point FromMasterFinalToCalibrationRawRounded(int x, int y)
    {
      return Round(Dewarp.FromViewDewarpedToCalibrationRaw(Apply(Invert(this), new Point(x, y))));
    }

    #endregion

    private static Point Apply(CameraCalibrationData.AffineTransform affine, Point p)
    {
      return new Point(
        affine.Cosine * p.X - affine.Sine * p.Y + affine.DeltaX,
        affine.Sine * p.X + affine.Cosine * p.Y + affine.DeltaY);
    }

    private static System.Drawing.Point Round(Point p)
    {
      return new System.Drawing.Point((int)Math.Round(p.X), (int)Math.Round(p.Y));
    }

    private static CameraCalibrationData.AffineTransform Invert(CameraCalibrationData.AffineTransform affine)
    {
      double norm = affine.Cosine * affine.Cosine + affine.Sine * affine.Sine;
      double cosine = affine.Cosine / norm;
      double sine = -affine.Sine / norm;
      return new CameraCalibrationData.AffineTransform()
      {
        Cosine = cosine,
        Sine = sine,
        DeltaX = -(cosine * affine.DeltaX - sine * affine.DeltaY),
        DeltaY = -(sine * affine.DeltaX + cosine * affine.DeltaY),
      };
    }

    /// <summary>
    /// Rotation and translation taking the from points onto the to points with the least sum of
    /// squared distances: the angle comes from the cross and dot sums about the centroids, and the
    /// translation moves the rotated centroid of from onto that of to.
    /// </summary>
    private static CameraCalibrationData.AffineTransform FitRigid(List<Point> from, List<Point> to)
    {
      double fromX = from.Average(p => p.X), fromY = from.Average(p => p.Y);
      double toX = to.Average(p => p.X), toY = to.Average(p => p.Y);
      double dot = 0, cross = 0;
      for (int i = 0; i < from.Count; i++)
      {
        double fx = from[i].X - fromX, fy = from[i].Y - fromY;
        double tx = to[i].X - toX, ty = to[i].Y - toY;
        dot += fx * tx + fy * ty;
        cross += fx * ty - fy * tx;
      }

      double angle = Math.Atan2(cross, dot);
      double cosine = Math.Cos(angle);
      double sine = Math.Sin(angle);
      return new CameraCalibrationData.AffineTransform()
      {
        Cosine = cosine,
        Sine = sine,
        DeltaX = toX - (cosine * fromX - sine * fromY),
        DeltaY = toY - (sine * fromX + cosine * fromY),
      };
    }
  }
}
