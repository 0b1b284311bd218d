using static ToolControlDevice.Hardware.Toolbox.Camera_Calibration.CalibrationConstants;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
  /// <summary>
  /// One camera's horizontal placement on the strip. Pattern indices are continuous column
  /// positions on the strip, counted from the reference fid: a point one fid spacing right of the
  /// reference fid sits at ReferenceFidPatternIndex + 1. Shifts are in fids, 0 being the view
  /// centred in the calibration image.
  /// </summary>
  public class CalibrationStripHorizontalAlignmentCorrected
  {
    private readonly CalibrationStripFinder mFinder;
    private readonly FidCandidate mReferenceFidCalibrationRaw;
    private readonly int mReferenceFidPatternIndex;

    /// <summary>
    /// Sensor column of the view's left edge; -1 until the generator stores it, unless an override
    /// was given.
    /// </summary>
    public int ColumnStart { get; set; }

    public CalibrationStripHorizontalAlignmentCorrected(CalibrationStripFinder finder, FidCandidate referenceFidCalibrationRaw, int referenceFidPatternIndex, int columnStartOverride = -1)
    {
      mFinder = finder;
      mReferenceFidCalibrationRaw = referenceFidCalibrationRaw;
      mReferenceFidPatternIndex = referenceFidPatternIndex;
      ColumnStart = columnStartOverride;
    }

    public double GetRoiLeftEdgePatternIndex(double shiftInFids)
    {
      return GetPatternIndex(GetRoiLeftEdgeCalibrationRaw(shiftInFids));
    }

    public double GetRoiRightEdgePatternIndex(double shiftInFids)
    {
      return GetPatternIndex(GetRoiLeftEdgeCalibrationRaw(shiftInFids) + CameraSystem.RoiWidth - 1);
    }

    /// <summary>
    /// The ROI sits in the middle of the view, (1280 - 1248) / 2 = 16 columns from its left edge.
    /// </summary>
    private double GetRoiLeftEdgeCalibrationRaw(double shiftInFids)
    {
      double viewLeftEdge = (mFinder.Resolution.Width - CameraSystem.ViewWidth) / 2d + shiftInFids * mFinder.FidSpacing;
      return viewLeftEdge + (CameraSystem.ViewWidth - CameraSystem.RoiWidth) / 2d;
    }

    private double GetPatternIndex(double xCalibrationRaw)
    {
      return mReferenceFidPatternIndex + (xCalibrationRaw - mReferenceFidCalibrationRaw.Center.X) / mFinder.FidSpacing;
    }
  }
}
