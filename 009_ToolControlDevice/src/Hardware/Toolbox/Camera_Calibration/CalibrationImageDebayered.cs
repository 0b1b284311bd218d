/*
 * Turns a calibration image into a displayable pixel array by packing each debayered red, green
 * and blue triple into one integer and returning the packed array unchanged.
 */
using System.Drawing;
using ToolControlDevice.Hardware.Commands;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class CalibrationImageDebayered : AbstractCalibrationImageDisplay
    {
        public CalibrationImageDebayered(CalibrationImage calImage)
        {
            ProcessCalibrationImage(calImage);
        }

        protected override int ProcessBayerResults(BayerIndices index, int red, int green, int blue)
        {
            // Packs into 0xRRGGBB, so each channel must stay within 0 to 255; e.g. red 255, green
            // 128, blue 0 gives 0xFF8000.
            return (red << 16) | (green << 8) | (blue << 0);
        }

        protected override int[] CreateDisplayImage(int[] bayerImage, Size imageResolution)
        {
            // nothing to do anymore
            ImageResolution = imageResolution;
            return bayerImage;
        }
    }
}
