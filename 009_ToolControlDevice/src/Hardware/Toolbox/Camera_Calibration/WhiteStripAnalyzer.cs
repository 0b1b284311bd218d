/*
 * Turns white-strip detections into per-camera cut-ins. For each camera it takes three
 * WhiteStripFinder results (leftmost, bottom, top) and places a 256-row window near the image
 * centre. The window is then shifted so strips are not cut by its edges. Top and bottom strip rows
 * for all 14 drawer positions come from linear fits against fid spacing. Correcteds holds one list
 * per camera in camera-id order from 1, each with one entry per drawer position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static ToolControlDevice.Hardware.Toolbox.Camera_Calibration.CalibrationConstants;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class WhiteStripAnalyzer
    {
        public List<List<WhiteStripCorrected>> Correcteds { get; }

        public WhiteStripAnalyzer(List<WhiteStripFinder[]> leftFinders, List<WhiteStripFinder[]> rightFinders = null, List<double> drawerFidSpacings = null)
        {
            Correcteds = new List<List<WhiteStripCorrected>>();
            // An empty right list is treated as absent, so every camera is read from the left
            // list.
            rightFinders = rightFinders?.Count == 0 ? null : rightFinders;
             
            // Each camera's id is read from the first finder of its array.
            int camCount = leftFinders.Select(f => f[0].CameraId).Max();
            if (rightFinders != null)
            {
                camCount = Math.Max(camCount, rightFinders.Select(f => f[0].CameraId).Max());
            }

            for (int i = 1; i <= camCount; i++)
            {
                WhiteStripFinder[] cameraFinders;
                // Cameras below 4 always come from the left list; indices are offset by the first
                // camera id of each strip.
                if (rightFinders == null || i < 4) 
                {
                    cameraFinders = leftFinders[i - CAL_STRIP_LEFT.CameraIds.First()];

                } else
                {
                    cameraFinders = rightFinders[i - CAL_STRIP_RIGHT.CameraIds.First()];
                }
                var cutIns = CalculateCutInsForCamera(cameraFinders, drawerFidSpacings);
                Correcteds.Add(cutIns);
            }
        }

        // Sorted in ascending order
        private List<WhiteStripCorrected> CalculateCutInsForCamera(WhiteStripFinder[] finders, List<double> drawerFidSpacings)
        {
            // Expects exactly leftmost, bottom and top finders in that order; any other count
            // throws.
            if (finders.Length != 3) throw new Exception();
            var sortedCutIns = new List<WhiteStripCorrected>();
            var leftmost = finders[0];
            var bottom = finders[1];
            var top = finders[2];
            var bottomDotSpacingPerSnake = bottom.NumRows / bottom.ApproximateFidSpacing;
            var topDotSpacingPerSnake = top.NumRows / top.ApproximateFidSpacing;
            WhiteStripFinder shorter;
            WhiteStripFinder longerSnake;
            // The larger rows-per-spacing ratio marks the longer snake; on a tie top is treated as
            // longer.
            if (bottomDotSpacingPerSnake > topDotSpacingPerSnake)
            {
                shorter = top;
                longerSnake = bottom;
            }
            else
            {
                shorter = bottom;
                longerSnake = top;
            }

            // Assume cali strip centers in the center of the image
            var cameraRoiTop = finders[0].CalImage.Resolution.Height / 2 - 128;
            // Adjust cameraRoiTop
            cameraRoiTop += CalculateCameraViewShift(leftmost, cameraRoiTop);
            // Each shift uses the window already moved by the previous call, so the order
            // leftmost, longer, shorter matters.
            cameraRoiTop += CalculateCameraViewShift(longerSnake, cameraRoiTop);
            cameraRoiTop += CalculateCameraViewShift(shorter, cameraRoiTop);

            // Maps fid spacing to a strip's top row through the top and bottom finders'
            // measurements; the next equation does the same for bottom rows.
            var topFidEquation = new LinearEquation(
                new System.Windows.Point(top.ApproximateFidSpacing, top.TopRowInRawCalibrationSpace), 
                new System.Windows.Point(bottom.ApproximateFidSpacing, bottom.TopRowInRawCalibrationSpace));
            var bottomFidEquation = new LinearEquation(
                new System.Windows.Point(top.ApproximateFidSpacing, top.BottomRowInRawCalibrationSpace), 
                new System.Windows.Point(bottom.ApproximateFidSpacing, bottom.BottomRowInRawCalibrationSpace));

            for (int drawerPosition = 0; drawerPosition < 14; drawerPosition++)
            {
                var predictedSpacingForDrawer = drawerFidSpacings?[drawerPosition] ?? Fid.GetApproximatePixelSpacing(drawerPosition);
                int topRowInRawCalibrationSpace;
                int bottomRowInRawCalibrationSpace;
                // Drawers up to the leftmost finder's position copy its rows instead of
                // extrapolating.
                if (drawerPosition <= leftmost.DrawerPosition)
                {
                    topRowInRawCalibrationSpace = leftmost.TopRowInRawCalibrationSpace;
                    bottomRowInRawCalibrationSpace = leftmost.BottomRowInRawCalibrationSpace;
                }
                else
                {
                    //Calculate position using straight line fitting from read real fid positions
                    topRowInRawCalibrationSpace = topFidEquation.InterpolateAndRound(predictedSpacingForDrawer);
                    bottomRowInRawCalibrationSpace = bottomFidEquation.InterpolateAndRound(predictedSpacingForDrawer);
                }
                // Top margin is measured from the window top and bottom margin from the window
                // bottom, each moved 8 rows inward and clamped at 0; window 384, rows 400 and 600
                // give 24 and 384 + 256 − 592 = 48.
                var topRowInCalibrationDewarpedSpace = Math.Max(topRowInRawCalibrationSpace + 8 - cameraRoiTop, 0);
                var bottomRowInCalibrationDewarpedSpace = Math.Max(cameraRoiTop + 256 - (bottomRowInRawCalibrationSpace - 8), 0);
                var columnOrigin = leftmost.CalImage.Origin.Y + cameraRoiTop;
                sortedCutIns.Add(new WhiteStripCorrected(
                    finders.FirstOrDefault(c => c.DrawerPosition == drawerPosition),
                    topRowInCalibrationDewarpedSpace,
                    bottomRowInCalibrationDewarpedSpace,
                     columnOrigin));
            }

            return sortedCutIns;
        }

        //If there's a whitestrip mark over the top/bottom search space boundary, find out the overlap length and then shift cameraRoiTop
        private int CalculateCameraViewShift(WhiteStripFinder drawer, int cameraRoiTop)
        {
            int res = 0;
            var top = cameraRoiTop + 256;
            var topWithMargin = drawer.TopRowInRawCalibrationSpace + 8;
            var bottomWithMargin = drawer.BottomRowInRawCalibrationSpace - 8;
            // Shifts only when the strip's margined span crosses exactly one window edge; a strip
            // over both edges or fully inside leaves the window.
            if (topWithMargin < cameraRoiTop && bottomWithMargin < top || bottomWithMargin > top && topWithMargin > cameraRoiTop)
            {
                var overlapTop = topWithMargin - cameraRoiTop;
                var overlapBottom = bottomWithMargin - top;
                // Above the top edge, both overlaps are negative and the smaller move wins: window
                // 384–640, strip 370–600 gives max(−14, −40) = −14, moving the window up 14.
                if (overlapTop < 0)
                {
                    res = Math.Max(overlapTop, overlapBottom);
                }
                else
                {
                    // Below the bottom edge, both overlaps are positive: strip 420–660 gives
                    // min(36, 20) = 20, moving the window down 20.
                    res = Math.Min(overlapTop, overlapBottom);
                }
            }
            return res;
        }
    }
}
