/*
 * Holds one camera's calibration state: the strip finder's results, a reference fid, and the
 * horizontal alignment, dewarp and RCP corrections built from them. The Create methods depend on
 * one another in order. The horizontal alignment needs the reference fid. The dewarp reads
 * ViewOrigin, which without an override comes from the alignment's column start, and the RCP wraps
 * the current dewarp.
 */
using System;
using System.Linq;
using System.Text;
using System.Drawing;
using ToolControlDevice.Hardware.CameraBoard;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
  public class CalibrationStripCorrections
  {
    private Point? mViewOrigin;
    private FidCandidate mReferenceFidCalibrationRaw;

    public double FidSpacingInDewarpedSpace { get; set; }
    public double FidSpacingInRawSpace { get { return Finder.FidSpacing; } }

    public CalibrationStripFinder Finder { get; }
    private System.Action<int> mSetColumnStart;
    /// <summary>
    /// Without a constructor override, the first read fixes the origin from
    /// HorizontalAlignment.ColumnStart and caches it, so the alignment must exist and hold its
    /// final column start by then; the setter can still replace the origin afterwards.
    /// </summary>
    public Point ViewOrigin
    {
      get
      {
        if (mViewOrigin == null)
        {
          mSetColumnStart(HorizontalAlignment.ColumnStart);
        }

        return (Point)mViewOrigin;
      }
      set
      {
        mViewOrigin = value;
      }
    }

    public CalibrationStripCorrections(
      CalibrationStripFinder finder, 
      int cameraViewStartingRow,
      int? columnStartOverride = null)
    {
      Finder = finder;
      if (columnStartOverride != null)
      {
        ViewOrigin = new Point((int)columnStartOverride, cameraViewStartingRow);
      }
      else
      {
        mSetColumnStart = (columnStart) =>
        {
          ViewOrigin = new Point(columnStart, cameraViewStartingRow);
        };
      }
    }

    /// <summary>
    /// Reads Rcp, so one of the CreateRcp overloads must have run first.
    /// </summary>
    public string LogInfo()
    {
      StringBuilder logEntry = new StringBuilder();
      logEntry.Append(string.Format("{0}:{1};", "CameraId", Finder.CameraId));
      logEntry.Append("Rcp = " + Rcp.LogInfo());

      return logEntry.ToString();
    }
   
    public int ReferenceFidPatternIndex { get; private set;  }

    public void SetReferenceFid(int lastPatternIndex)
    {
      // Ranks the fid columns by how far their mean fid X lies from the image centre and takes the
      // two nearest; fewer than two columns makes Skip(1).First throw.
      var halfway = Finder.CalImage.Resolution.Width / 2;
      var columns = Finder.CalibrationStripSegment
        .OrderBy(s => Math.Abs(halfway - s.Fids.Average(f => f.Center.X))).ToList();

      var leftColumn = columns.First();
      var rightColumn = columns.Skip(1).First();

      var leftFid = leftColumn.Fids.First();
      var rightFid = rightColumn.Fids.First();

      // The nearest column is kept only if its first fid sits more than half a fid spacing above
      // the other column's first fid; with spacing 20 and first-fid Y values 35 and 30, 35 > 20,
      // so the second column is used.
      if (leftFid.Center.Y > rightFid.Center.Y - FidSpacingInRawSpace / 2)
      {
        leftColumn = rightColumn;
      }

      var offset = Finder.CalibrationStripSegment.IndexOf(leftColumn);

      // The chosen column's position in the segment list offsets every pattern index candidate,
      // and the first result at or above lastPatternIndex is taken; First throws if none
      // qualifies.
      ReferenceFidPatternIndex = Finder
        .PatternIndexCandidates.Select(c => c + offset)
        .First(pi => pi >= lastPatternIndex);

      mReferenceFidCalibrationRaw = leftColumn.Fids.First();
    }

    public CalibrationStripHorizontalAlignmentCorrected HorizontalAlignment { get; private set; }
    public CalibrationStripHorizontalAlignmentCorrected CreateHorizontalAlignment(int columnStartOverride = -1)
    {
      HorizontalAlignment = new CalibrationStripHorizontalAlignmentCorrected(Finder, mReferenceFidCalibrationRaw, ReferenceFidPatternIndex, columnStartOverride);
      return HorizontalAlignment;
    }

    public CalibrationStripDewarpCorrected Dewarp { get; private set;  }
    public CalibrationStripDewarpCorrected CreateDewarp(double targetFidSpacing)
    {
      Dewarp = new CalibrationStripDewarpCorrected(Finder, targetFidSpacing, ViewOrigin);
      return Dewarp;
    }

    public CalibrationStripDewarpCorrected CreateDewarp(CalibrationStripDewarpCorrected dewarpOverride)
    {
      Dewarp = new CalibrationStripDewarpCorrected(Finder, dewarpOverride, ViewOrigin);
      return Dewarp;
    }

    public CalibrationStripRcpCorrected Rcp { get; private set;  }

    public CalibrationStripRcpCorrected CreateRcp(CameraCalibrationData.AffineTransform rcpOverride)
    {
      Rcp = new CalibrationStripRcpCorrected(Dewarp, rcpOverride);
      return Rcp;
    }

    /// <summary>
    /// Uses FidSpacingInDewarpedSpace and the reference fid, so SetReferenceFid, CreateDewarp and
    /// that spacing must all be done before this overload or the parameterless one runs.
    /// </summary>
    public CalibrationStripRcpCorrected CreateRcp(CalibrationStripRcpCorrected anchor, CalibrationStripRcpCorrected anchorToMaster = null)
    {
      Rcp = new CalibrationStripRcpCorrected(Dewarp, FidSpacingInDewarpedSpace, mReferenceFidCalibrationRaw, ReferenceFidPatternIndex, anchor, anchorToMaster);
      return Rcp;
    }

    public CalibrationStripRcpCorrected CreateRcp()
    {
      Rcp = new CalibrationStripRcpCorrected(Dewarp, FidSpacingInDewarpedSpace, mReferenceFidCalibrationRaw, ReferenceFidPatternIndex);
      return Rcp;
    }
  }
}
