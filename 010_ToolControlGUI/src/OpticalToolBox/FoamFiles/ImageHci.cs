/*
 * Converts a 32-bit bitmap into a row-major array of hue/chroma/intensity pixels, then derives one
 * reference pixel for a target hue band. The constructor copies the locked bitmap once into
 * Pixels. GetAverageScorePixel makes two passes over that array. The first builds a 64-bin hue
 * histogram and picks the busiest bin inside the requested band. The second averages chroma and
 * intensity over that bin plus its busier neighbour. Progress messages go through WriteLog, either
 * to a caller's StringBuilder or to the shared Log.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using Common;
using System.Text;
using ToolControlGUI.OpticalToolBox.FoamFiles;

namespace ToolControlGUI.OpticalToolBox.FoamFiles
{
    public class ImageHci : AbstractImageArray
    {
        public PixelHCI[] Pixels { get; }

        public ImageHci(Bitmap bitmap) 
            : base(bitmap.Width, bitmap.Height)
        {
            
                var bmpData = bitmap.LockBits(new Rectangle(0, 0,bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
                // Format32bppRgb gives one int per pixel, so the byte stride divided by
                // sizeof(int) is the row pitch in ints. Rows may carry padding past Width, which
                // is why the loop below indexes the bitmap by stride but Pixels by Width.
                var stride = bmpData.Stride / sizeof(int);
                var bytes = new int[stride * bmpData.Height];
                Marshal.Copy(bmpData.Scan0, bytes, 0, bytes.Length);
                bitmap.UnlockBits(bmpData);
                Pixels = new PixelHCI[Width * Height];
                for (int y = 0; y < Height; y++)
                {
                    int yIndexImageObj = y * Width;
                    int yIndexBitmap = y * stride; 
                    for (int x = 0;x < Width; x++)
                    {
                        Pixels[yIndexImageObj++] = new PixelHCI(bytes[yIndexBitmap++]);
                    }
                }
        }
        


        /// <summary>
        /// Returns a pixel whose Hue is the lower edge of the winning division and whose Chroma and
        /// Intensity are rounded means; IsValid is set only when the band held at least one valid
        /// pixel.
        /// </summary>
        public PixelHCI GetAverageScorePixel
            (double targetHue, double targetHueWidthEachDirection, StringBuilder customLog = null)
        {
            // Both arguments are fractions of the hue circle: targetHue must be in [0, 1) and the
            // half-width in [0, 0.5), so the band stays narrower than the full circle; anything
            // else throws.
            if (targetHue < 0 || targetHue >= 1 || targetHueWidthEachDirection < 0 || targetHueWidthEachDirection >= 0.5)
            {
                throw new Exception();
            }

            WriteLog(string.Format("Getting average score pixel using TargetHue = {0:0.00}, margin in each direction = {1:0.00} (range {2:0.00} : {3:0.00})", 
                targetHue, targetHueWidthEachDirection, 
                targetHue - targetHueWidthEachDirection, targetHue + targetHueWidthEachDirection), customLog);

            int numberDivisions = 64;

            PixelHCI ret = new PixelHCI();
            
            //First scan the image for the hue category with the most pixels
            int[] hueDivisions = new int[numberDivisions];
            // With 64 divisions over 256 hue values this is 0.25, so each division spans four hue
            // values, e.g. hue 37 lands in bin 9; invalid pixels are not counted.
            double multiplyToGetIndex = numberDivisions / (double)PixelHCI.FULL_RANGE_HUE;
            for (int i = 0; i < Width * Height; i++)
            {
                PixelHCI pixel = Pixels[i];
                if (pixel.IsValid)
                {
                    int hueIndex = (int)(pixel.Hue * multiplyToGetIndex);
                    hueDivisions[hueIndex]++;
                }
            }

            //Now determine which hue to use
            //HUE SCORE DECISION
            int indexMin = (int)Math.Floor((targetHue - targetHueWidthEachDirection) * numberDivisions);
            // Example: targetHue 0.95 with half-width 0.1 gives indexMin floor(54.4) = 54 and
            // indexMax ceil(67.2) = 68, so bins 54 to 67 are scanned and 64 to 67 wrap round to
            // bins 0 to 3.
            int indexMax = (int)Math.Ceiling((targetHue + targetHueWidthEachDirection) * numberDivisions);
            int highestPixelCountInHueDivision = 0;
            int hueDivisionWithMaxNumberOfPixels = 0;
            for (int i = indexMin; i < indexMax; i++)
            {
                int indexToUse = i;
                if (indexToUse >= numberDivisions) indexToUse -= numberDivisions;
                else if (indexToUse < 0) indexToUse += numberDivisions;
                // Using >= lets a later bin win a tie, and since counts are never negative an
                // empty band ends on the last scanned bin; ret.Hue is that bin's lower edge, e.g.
                // bin 9 gives 9 / 0.25 = 36.
                if (hueDivisions[indexToUse] >= highestPixelCountInHueDivision)
                {
                    hueDivisionWithMaxNumberOfPixels = indexToUse;
                    highestPixelCountInHueDivision =  hueDivisions[indexToUse];
                    ret.Hue = (byte)(indexToUse / multiplyToGetIndex);
                }
            }
            // With no valid pixel in the band, IsValid stays false although Hue has been set.
            if(highestPixelCountInHueDivision > 0)
            {
                ret.IsValid = true;
            }

            

            //NOW AVERAGE THE CHROMA AND INTENSITY FOR PIXELS IN THIS HUE DIVISION

            //First determine the immediately adjacent divisions so we can choose an intensity/chroma that will
            //be robust to lighting changes
            int divisionBelow = hueDivisionWithMaxNumberOfPixels - 1;
            if(divisionBelow < 0)
            {
                divisionBelow = numberDivisions - 1;
            }
            int divisionAbove = hueDivisionWithMaxNumberOfPixels + 1;
            if(divisionAbove == numberDivisions)
            {
                divisionAbove = 0;
            }

            int hueMin = 0, hueMax = 0;
            bool useWrapAroundCompare = false;
            // The accepted range covers the winning bin and whichever neighbour holds more pixels,
            // the upper one on a tie. Example: best bin 10 with bin 9 heavier gives hueMin 36,
            // hueMax 44; best bin 63 with bin 0 heavier gives hueMin 252, hueMax 4, which needs
            // the wrap-around test.
            if (hueDivisions[divisionBelow] > hueDivisions[divisionAbove])
            {
                hueMin = (int)(divisionBelow / multiplyToGetIndex);
                hueMax = (int)((hueDivisionWithMaxNumberOfPixels + 1) / multiplyToGetIndex);
                if (divisionBelow == numberDivisions - 1)
                {
                    useWrapAroundCompare = true;
                }
            }
            else
            {
                hueMin = (int)(hueDivisionWithMaxNumberOfPixels / multiplyToGetIndex);
                hueMax = (int)((divisionAbove+1) / multiplyToGetIndex);
                if(divisionAbove == 0)
                {
                    useWrapAroundCompare = true;
                }
            }

            if (useWrapAroundCompare)
            {
                WriteLog(string.Format("Calculating target score pixel chroma/intensity stats using wraparound compare (accept pixelHue < {0} || pixelHue >= {1})", hueMax, hueMin), customLog);
            }
            else
            {
                WriteLog(string.Format("Calculating target score pixel chroma/intensity stats using standard compare (accept {0} <= pixelHue < {1})", hueMin, hueMax), customLog);
            }


            int pixelsIncluded = 0, totalChromaIncluded = 0, totalIntensityIncluded = 0;
            for (int i = 0; i < Width * Height; i++)
            {
                PixelHCI pixel = Pixels[i];
                if (pixel.IsValid)
                {
                    // In wrap-around mode the range straddles hue 0, so a pixel qualifies when
                    // above hueMin or below hueMax rather than between them.
                    if (useWrapAroundCompare)
                    {
                        if (pixel.Hue < hueMax || pixel.Hue >= hueMin)
                        {
                            totalChromaIncluded += pixel.Chroma;
                            totalIntensityIncluded += pixel.Intensity;
                            pixelsIncluded++;
                        }
                    }
                    else
                    {
                        if (pixel.Hue >= hueMin && pixel.Hue < hueMax)
                        {
                            totalChromaIncluded += pixel.Chroma;
                            totalIntensityIncluded += pixel.Intensity;
                            pixelsIncluded++;
                        }
                    }
                    
                }
            }
            // With no pixels in range, Chroma and Intensity keep their default of zero.
            if (pixelsIncluded > 0)
            {
                ret.Chroma = (byte)Math.Round((totalChromaIncluded) / (double)pixelsIncluded);
                ret.Intensity = (byte)Math.Round((totalIntensityIncluded) / (double)pixelsIncluded);
            }

            WriteLog(string.Format("Target Pixel Results: Hue = {0} ({1:0.00}), chroma = {2}, intensity = {3} From {4} pixels ({5:0.0}% of image)",
                ret.Hue, ret.Hue / (double)PixelHCI.FULL_RANGE_HUE,
                ret.Chroma,ret.Intensity, pixelsIncluded, 100*pixelsIncluded / (double)(this.Width * this.Height)), customLog);

            return ret;
        }

        /// <summary>
        /// Writes to customLog when one is given, otherwise to the application log, never to both.
        /// </summary>
        void WriteLog(string message, StringBuilder customLog)
        {
            if(customLog != null)
            {
                customLog.AppendLine(message);
            }else
            {
                Log.Write(message);
            }
        }




    }
}
