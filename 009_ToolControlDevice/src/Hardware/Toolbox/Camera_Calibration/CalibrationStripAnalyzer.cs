using System.Collections.Generic;
using System.Linq;
using System.Text;
using static ToolControlDevice.Hardware.Toolbox.Camera_Calibration.CalibrationConstants;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
  /// <summary>
  /// Turns one drawer's calibration strip images into the values sent to the camera boards. All
  /// lists are indexed by camera id minus one. With a right strip, cameras up to the last one that
  /// only the left strip holds take the left strip's results and the others the right strip's.
  /// Everything runs in the constructor.
  /// </summary>
  public class CalibrationStripAnalyzer
  {
    #region Properties

    public List<int> ColumnStarts { get; }
    public List<RGB> ColorGains { get; }
    public List<double[]> DewarpColumns { get; }
    public List<double[]> DewarpRows { get; }
    public List<double> FidSpacingsInDewarpedSpace { get; }
    public List<CalibrationStripRcpCorrected> Rcps { get; }
    public List<int> CanvasOffsets { get; }

    #endregion Properties

    private readonly List<CalibrationStripCorrections> mLeftStrip;
    private readonly List<CalibrationStripCorrections> mRightStrip;
    private readonly List<CalibrationStripCorrections> mCameraCorrections;
    private readonly List<CalibrationStripWhiteBalance> mWhiteBalances;

    #region C'tors

    /// <summary>
    /// Full analysis: column starts and dewarps are worked out from the strip.
    /// </summary>
    public CalibrationStripAnalyzer(int[] rowStarts, int dotLocationOffset,
      List<CalibrationStripFinder> leftFinders, List<CalibrationStripFinder> rightFinders)
    {
      mLeftStrip = CreateStrip(leftFinders, rowStarts, null);
      mRightStrip = CreateStrip(rightFinders, rowStarts, null);

      if (mRightStrip == null)
      {
        CalibrationStripHorizontalAlignmentGenerator.CalibrationStripHorizontalAlignmentCorrecteds_OneStrip(mLeftStrip);
      }
      else
      {
        CalibrationStripHorizontalAlignmentGenerator.CalibrationStripHorizontalAlignmentCorrecteds_TwoStrips(mLeftStrip, mRightStrip);
      }

      // Every camera is dewarped to the mean raw fid spacing, so all views share one scale.
      double targetFidSpacing = AllCorrections().Average(c => c.FidSpacingInRawSpace);
      if (mRightStrip == null)
      {
        CalibrationStripDewarpCorrectedGenerator.CalibrationStripDewarpCorrecteds_OneStrip(targetFidSpacing, mLeftStrip);
      }
      else
      {
        CalibrationStripDewarpCorrectedGenerator.CalibrationStripDewarpCorrecteds_TwoStrips(targetFidSpacing, mLeftStrip, mRightStrip);
      }

      mCameraCorrections = SelectPerCamera(rowStarts.Length);
      ColumnStarts = mCameraCorrections.Select(c => c.HorizontalAlignment.ColumnStart).ToList();
      CreateRcps();

      mWhiteBalances = mCameraCorrections.Select(c => new CalibrationStripWhiteBalance(c.Finder)).ToList();
      ColorGains = mWhiteBalances.Select(w => w.ColorGains).ToList();
      DewarpColumns = mCameraCorrections.Select(c => c.Dewarp.ViewDewarpedToViewRawX).ToList();
      DewarpRows = mCameraCorrections.Select(c => c.Dewarp.ViewDewarpedToViewRawY).ToList();
      FidSpacingsInDewarpedSpace = mCameraCorrections.Select(c => c.FidSpacingInDewarpedSpace).ToList();
      Rcps = mCameraCorrections.Select(c => c.Rcp).ToList();
      CanvasOffsets = CalibrationStripCanvasOffsetsGenerator.GetCanvasOffsets(Rcps, dotLocationOffset, FidSpacingsInDewarpedSpace[0]);
    }

    /// <summary>
    /// Analysis with the cameras' stored dewarps and column starts kept; only white balance and
    /// the RCPs come from the strip.
    /// </summary>
    public CalibrationStripAnalyzer(int[] rowStarts, int dotLocationOffset,
      CalibrationStripDewarpCorrected[] dewarpOverride, int[] columnStarts,
      List<CalibrationStripFinder> leftFinders, List<CalibrationStripFinder> rightFinders)
    {
      mLeftStrip = CreateStrip(leftFinders, rowStarts, columnStarts);
      mRightStrip = CreateStrip(rightFinders, rowStarts, columnStarts);

      CalibrationStripDewarpCorrectedGenerator.CalibrationStripDewarpCorrecteds_Override(dewarpOverride, mLeftStrip, mRightStrip);

      mCameraCorrections = SelectPerCamera(rowStarts.Length);
      ColumnStarts = columnStarts.ToList();
      CreateRcps();

      mWhiteBalances = mCameraCorrections.Select(c => new CalibrationStripWhiteBalance(c.Finder)).ToList();
      ColorGains = mWhiteBalances.Select(w => w.ColorGains).ToList();
      DewarpColumns = mCameraCorrections.Select(c => c.Dewarp.ViewDewarpedToViewRawX).ToList();
      DewarpRows = mCameraCorrections.Select(c => c.Dewarp.ViewDewarpedToViewRawY).ToList();
      FidSpacingsInDewarpedSpace = mCameraCorrections.Select(c => c.FidSpacingInDewarpedSpace).ToList();
      Rcps = mCameraCorrections.Select(c => c.Rcp).ToList();
      CanvasOffsets = CalibrationStripCanvasOffsetsGenerator.GetCanvasOffsets(Rcps, dotLocationOffset, FidSpacingsInDewarpedSpace[0]);
    }

    #endregion C'tors

    /// <summary>
    /// Reference fids are set in camera order, so pattern indices keep increasing along the strip.
    /// </summary>
    private static List<CalibrationStripCorrections> CreateStrip(List<CalibrationStripFinder> finders, int[] rowStarts, int[] columnStarts)
    {
      if (finders == null || finders.Count == 0) { return null; }

      var strip = finders.OrderBy(f => f.CameraId)
        .Select(f => new CalibrationStripCorrections(f, rowStarts[f.CameraId - 1], columnStarts?[f.CameraId - 1]))
        .ToList();
      int lastPatternIndex = 0;
      foreach (var corrections in strip)
      {
        corrections.SetReferenceFid(lastPatternIndex);
        lastPatternIndex = corrections.ReferenceFidPatternIndex;
      }
      return strip;
    }

    private IEnumerable<CalibrationStripCorrections> AllCorrections()
    {
      return mRightStrip == null ? mLeftStrip : mLeftStrip.Concat(mRightStrip);
    }

    /// <summary>
    /// Camera ids below the right strip's second camera are taken from the left strip (the worker
    /// reads exposures the same way).
    /// </summary>
    private List<CalibrationStripCorrections> SelectPerCamera(int numCameras)
    {
      return Enumerable.Range(1, numCameras)
        .Select(id => mRightStrip == null || id < CAL_STRIP_RIGHT.CameraIds[1]
          ? mLeftStrip.First(c => c.Finder.CameraId == id)
          : mRightStrip.First(c => c.Finder.CameraId == id))
        .ToList();
    }

    /// <summary>
    /// The fid spacing in dewarped space is measured on each camera's dewarped fids before its RCP
    /// is fitted, since stored dewarps were scaled for another drawer height.
    /// </summary>
    private void CreateRcps()
    {
      foreach (var corrections in AllCorrections())
      {
        corrections.FidSpacingInDewarpedSpace = MeasureFidSpacingInDewarpedSpace(corrections);
      }

      if (mRightStrip == null)
      {
        CalibrationStripRcpCorrectedGenerator.CalibrationStripRcpCorrecteds_OneStrip(mLeftStrip);
      }
      else
      {
        CalibrationStripRcpCorrectedGenerator.CalibrationStripRcpCorrecteds_TwoStrips(mLeftStrip, mRightStrip);
      }
    }

    /// <summary>
    /// Mean distance between matching fids of the first and last full columns, divided by how
    /// many columns apart they are, as the finder does in raw space.
    /// </summary>
    private static double MeasureFidSpacingInDewarpedSpace(CalibrationStripCorrections corrections)
    {
      var segment = corrections.Finder.CalibrationStripSegment;
      var fullColumns = Enumerable.Range(0, segment.Count).Where(i => segment[i].Value == CalStrip.ColumnMaxValue).ToList();
      int first = fullColumns.First();
      int last = fullColumns.Last();
      return segment[last].Fids.Select((f, row) =>
      {
        var a = corrections.Dewarp.FromCalibrationRawToViewDewarped(segment[first].Fids[row].Center);
        var b = corrections.Dewarp.FromCalibrationRawToViewDewarped(f.Center);
        return (b - a).Length;
      }).Average() / (last - first);
    }

    public string LogInfo()
    {
      var sb = new StringBuilder();
      for (int i = 0; i < mCameraCorrections.Count; i++)
      {
        sb.AppendLine($"CameraId {i + 1}:");
        sb.AppendLine($"\t{nameof(ColumnStarts)} = {ColumnStarts[i]}");
        sb.AppendLine($"\t{nameof(ColorGains)} = {ColorGains[i].LogInfo()} ({mWhiteBalances[i].LogInfo()})");
        sb.AppendLine($"\t{nameof(FidSpacingsInDewarpedSpace)} = {FidSpacingsInDewarpedSpace[i]}");
        sb.AppendLine($"\t{mCameraCorrections[i].LogInfo()}");
      }
      sb.AppendLine($"{nameof(CanvasOffsets)} = {string.Join(",", CanvasOffsets)}");
      return sb.ToString();
    }
  }
}
