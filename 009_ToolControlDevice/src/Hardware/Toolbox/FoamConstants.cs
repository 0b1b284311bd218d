using System;
using ToolControlGUI.OpticalToolBox.FoamFiles;

namespace ToolControlDevice.Hardware.Toolbox
{
    /// <summary>
    /// Foam layout limits shared by drawer training and the drawer scan checks. Foam points are
    /// 1/96 inch; foam Y counts from the back of the drawer, as do the scanned image lines.
    /// </summary>
    public static class FoamConstants
    {
        /// <summary>
        /// The back inch of a drawer is never seen by the cameras: foam behind this line is trimmed
        /// off before alignment, and a scan is complete once it has reached this line.
        /// </summary>
        public const int BACK_LINE_FOAM_POINTS = 96;

        /// <summary>
        /// The back line in image lines for a drawer with the given fid spacing.
        /// </summary>
        public static int GetCompleteScanBackLineInPixels(double fidSpacingInPixels)
        {
            return (int)Math.Round(BACK_LINE_FOAM_POINTS * SilStretcher.GetPixelsPerFoamPoint(fidSpacingInPixels), MidpointRounding.AwayFromZero);
        }
    }
}
