/*
 * Builds a preview image that places every camera's corrected calibration image in one shared
 * master-final coordinate space. The constructor first maps each camera's raw image corners
 * forward to find a bounding box. It then walks every pixel of that box, maps the pixel back into
 * each camera's raw calibration image, and merges the hits from overlapping cameras into one
 * packed int. Finally it draws a rectangle per camera around its view area and loads the buffer as
 * the image source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using ToolControlGUI;
using ToolControlGUI.Shared.Images;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
  public class CalibrationStripCorrectedVM : AbstractImageOverlayVM
  {
    public CalibrationStripCorrectedVM(List<CalibrationStripCorrections> corrections, IDisplayManagerInfo info, string titleText = null)
      : base(titleText, info, true)
    {
      var corners = FindImageCorners(corrections);
      var ulc = corners.Item1;
      // The corners are inclusive, hence the +1: ulc (-3, 2) and lrc (1280, 290) give a 1284 by
      // 289 image.
      var resolution = new Size(corners.Item2.X - corners.Item1.X + 1, corners.Item2.Y - corners.Item1.Y + 1);

      var data = CreateImageData(corrections, ulc, resolution);

      LoadImageSource(data, resolution);
    }

    Tuple<Point, Point> FindImageCorners(List<CalibrationStripCorrections> corrections)
    {
      List<System.Windows.Point> masterCornerUpperLeft = new List<System.Windows.Point>();
      List<System.Windows.Point> masterCornerUpperRight = new List<System.Windows.Point>();
      List<System.Windows.Point> masterCornerLowerLeft = new List<System.Windows.Point>();
      List<System.Windows.Point> masterCornerLowerRight = new List<System.Windows.Point>();

      foreach (var correction in corrections)
      {
        masterCornerUpperLeft.Add(correction.Rcp.FromCalibrationRawToMasterFinal(0, 0));
        masterCornerUpperRight.Add(correction.Rcp.FromCalibrationRawToMasterFinal(correction.Finder.Resolution.Width - 1, 0));
        masterCornerLowerLeft.Add(correction.Rcp.FromCalibrationRawToMasterFinal(0, correction.Finder.Resolution.Height - 1));
        masterCornerLowerRight.Add(correction.Rcp.FromCalibrationRawToMasterFinal(correction.Finder.Resolution.Width - 1, correction.Finder.Resolution.Height - 1));
      }

      // Floor on the minimum and Ceiling on the maximum make the box cover every mapped corner; an
      // empty corrections list makes Min throw.
      var ulc = new Point(
        (int)Math.Floor(masterCornerUpperLeft.Union(masterCornerLowerLeft).Min(c => c.X)),
        (int)Math.Floor(masterCornerUpperLeft.Union(masterCornerUpperRight).Min(c => c.Y)));

      var lrc = new Point(
        (int)Math.Ceiling(masterCornerUpperRight.Union(masterCornerLowerRight).Max(c => c.X)),
        (int)Math.Ceiling(masterCornerLowerLeft.Union(masterCornerLowerRight).Max(c => c.Y)));

      return new Tuple<Point, Point>(ulc, lrc);
    }

    int[] CreateImageData(List<CalibrationStripCorrections> corrections, Point ulc, Size resolution)
    {
      int[] data = new int[resolution.Width * resolution.Height];
      int dataIndex = 0;
      // The loop counters are master-final coordinates, while dataIndex advances row-major from 0
      // across the buffer.
      for (int row = ulc.Y; row - ulc.Y < resolution.Height; ++row)
      {
        for (int col = ulc.X; col - ulc.X < resolution.Width; ++col)
        {
          // Hits are collected in corrections order, so the merge case below, and the byte a
          // camera's value lands in, depend on that camera's position in the list.
          var greyAndColor = corrections.Select(c => GetImageData(c, col, row)).Where(p => p.HasValue).Select(p => p.Value).ToList();
          
          switch(greyAndColor.Count)
          {
            case 0:
              data[dataIndex] = 0;
              break;
            case 1:
              data[dataIndex] = greyAndColor[0];
              break;
            case 2:
              // For two cameras, the second keeps its two low bytes and the first's middle byte
              // moves into the top byte; for example, 0x404040 and 0x808080 give 0x408080.
              data[dataIndex] = greyAndColor[1] & 0x00FFFF | (greyAndColor[0] & 0x00FF00) << 8;
              break;
            case 3:
              // For three cameras, the middle bytes of the first, second and third go to the top,
              // middle and low bytes; for example, 0x101010, 0x202020 and 0x303030 give 0x102030.
              data[dataIndex] = greyAndColor[1] & 0x00FF00 | (greyAndColor[0] & 0x00FF00) << 8 | (greyAndColor[2] & 0x00FF00) >> 8;
              break;
            case 4:
              // For four cameras, addition binds before >> 9, so the low byte is the floored
              // average of the first and fourth middle bytes (0x10 and 0x30 give 0x20); the second
              // goes on top and the third stays in the middle.
              data[dataIndex] = greyAndColor[2] & 0x00FF00 | (greyAndColor[1] & 0x00FF00) << 8 | (greyAndColor[0] & 0x00FF00) + (greyAndColor[3] & 0x00FF00) >> 9;
              break;
            default:
              throw new NotImplementedException("Expected 4 or less overlapping cameras");
          }

          ++dataIndex;
        }
      }

      foreach (var correction in corrections)
      {
        // Each rectangle spans the camera's view origin, taken relative to its calibration image
        // origin, plus a fixed raw width and height, mapped into master-final space and then
        // shifted by ulc into buffer coordinates.
        Point maskUpperLeft = correction.Rcp.FromCalibrationRawToMasterFinalRounded(correction.ViewOrigin.X - correction.Finder.CalImage.Origin.X, correction.ViewOrigin.Y - correction.Finder.CalImage.Origin.Y);
        Point maskLRC = correction.Rcp.FromCalibrationRawToMasterFinalRounded(
          correction.ViewOrigin.X - correction.Finder.CalImage.Origin.X + 320 * 4,
          correction.ViewOrigin.Y - correction.Finder.CalImage.Origin.Y + 144 * 2);

        Size maskRegion = new Size(maskLRC.X - maskUpperLeft.X, maskLRC.Y - maskUpperLeft.Y);

        Point maskOrigin = new Point(maskUpperLeft.X - ulc.X, maskUpperLeft.Y - ulc.Y);

        data.AddRectangle(resolution, maskOrigin, maskRegion, System.Drawing.Color.Red, 4);
      }

      return data;
    }

    int? GetImageData(CalibrationStripCorrections segment, int masterFinalX, int masterFinalY)
    {
      var calImageCoord = segment.Rcp.FromMasterFinalToCalibrationRawRounded(masterFinalX, masterFinalY);
      // Coordinate 0 on either axis is rejected along with anything at or beyond the width or
      // height, so such pixels contribute no hit.
      if (calImageCoord.X <= 0 || calImageCoord.X >= segment.Finder.Resolution.Width)
      {
        return null;
      }

      if (calImageCoord.Y <= 0 || calImageCoord.Y >= segment.Finder.Resolution.Height)
      {
        return null;
      }

      // Row-major index into the finder's raw image data.
      var index = calImageCoord.X + calImageCoord.Y * segment.Finder.Resolution.Width;

      return segment.Finder.ImageData[index];
    }
  }
}
