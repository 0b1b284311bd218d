/*
 * Re-samples a bitmap into a single-channel Bayer mosaic of the desired size. For each output
 * position in row-major order, BayerIndices names the filter colour at that site, and the matching
 * 8-bit channel of the source pixel is stored as one byte.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public static class ImageToCalImageConverter
    {
        public static byte[] Convert(Bitmap convertTarget, Size desiredSize)
        {
            byte[] retVal = new byte[desiredSize.Width * desiredSize.Height];
            BayerIndices bayerIndices = new BayerIndices(desiredSize.Width, desiredSize.Height);
            int nextByte = 0;

            // Locking as Format32bppArgb makes each int one pixel laid out as 0xAARRGGBB. With 4
            // bytes per pixel the stride equals the row width, so the rows copy as one block.
            BitmapData bmpdata = convertTarget.LockBits(new Rectangle(0, 0, convertTarget.Width, convertTarget.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            int[] sourceData = new int[bmpdata.Width * bmpdata.Height];
            Marshal.Copy(bmpdata.Scan0, sourceData, 0, sourceData.Length);
            convertTarget.UnlockBits(bmpdata);

            for (int row = 0; row < desiredSize.Height; row++)
            {
                for (int col = 0; col < desiredSize.Width; col++)
                {
                    int pixelData = 0;
                    // Output positions beyond the source bitmap stay 0, and source pixels beyond
                    // the desired size are dropped.
                    if(col < convertTarget.Width && row < convertTarget.Height)
                    {
                        pixelData = sourceData[row * bmpdata.Width + col];
                    }

                    int bayerValue;
                    // Example: source 0xFF102030 gives 0x10 at a red site, 0x20 at either green
                    // site and 0x30 at a blue site.
                    switch(bayerIndices.Color)
                    {
                        case BayerIndices.PixelColor.Red:
                            bayerValue = (pixelData & 0xFF0000) >> 16;
                            break;
                        case BayerIndices.PixelColor.Blue:
                            bayerValue = (pixelData & 0x0000FF);
                            break;
                        case BayerIndices.PixelColor.Green1:
                        case BayerIndices.PixelColor.Green2:
                            bayerValue = (pixelData & 0x00FF00) >> 8;
                            break;
                        default:
                            bayerValue = 0;
                            break;
                    }

                    retVal[nextByte++] = (byte)bayerValue;
                    // Advancing once per output pixel keeps BayerIndices in step with nextByte.
                    bayerIndices.Advance();
                }
            }

            return retVal;
        }

    }
}
