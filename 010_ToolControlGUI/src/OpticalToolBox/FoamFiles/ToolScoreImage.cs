using ToolControlSystem;
using System.Drawing;
using System.Drawing.Imaging;


namespace ToolControlGUI.OpticalToolBox.FoamFiles
{
    public class ToolScoreImage : AbstractImageArray
    {
        public int[] ScoreArray;
        public int OverScanPixelsEachDirection { get; }

        /// <summary>
        /// The score image covers the target window plus an overscan margin on each side. Parts
        /// that fall outside the camera image are clamped away.
        /// </summary>
        public ToolScoreImage(ImageHci imageHci, System.Drawing.Rectangle targetWindow, int overScanPixelsEachDirection, PixelHCI referenceScorePixel) 
            : base(targetWindow.Width + (overScanPixelsEachDirection * 2), targetWindow.Height + (overScanPixelsEachDirection * 2))
        {
            OverScanPixelsEachDirection = overScanPixelsEachDirection;
            ScoreArray = new int[Width * Height];

            // First adjust target window to prevent out of bounds memory access
            int startRow = 0;
            int endRow = Height;
            int startCol = 0;
            int endCol = Width;

            int srcStartY = targetWindow.Y - overScanPixelsEachDirection;
            if (srcStartY < 0)
            {
                // The skipped rows stay outside the copied range and are filled with 64 by the
                // loop below.
                startRow -= srcStartY;
                srcStartY = 0;
            }
            int srcEndY = targetWindow.Y + targetWindow.Height + overScanPixelsEachDirection;
            if (srcEndY > imageHci.Height)
            {
                // Rows below the image are left out of the copy. Past endRow they are filled with 64.
                endRow -= (srcEndY - imageHci.Height);
            }

            int srcStartX = targetWindow.X - overScanPixelsEachDirection;
            if (srcStartX < 0)
            {
                startCol -= srcStartX;
                srcStartX = 0;
            }
            int srcEndX = targetWindow.X + targetWindow.Width + overScanPixelsEachDirection;
            if (srcEndX > imageHci.Width)
            {
                endCol -= (srcEndX - imageHci.Width);
            }

            // First top part - rows above the source image are filled with 64's
            int scoreArrayIndex = 0;
            // Only the columns within the image bounds are filled here. Clipped columns at the
            // sides stay 0.
            for (int rowIndex = 0; rowIndex < startRow; rowIndex++)
            {
                // Color rows above the sample image with 64 pixel value
                for (int colIndex = startCol; colIndex < endCol; colIndex++)
                {
                    ScoreArray[scoreArrayIndex + colIndex] = 64;
                }
                scoreArrayIndex += Width;
            }

            int targetChroma = referenceScorePixel.Chroma;
            int targetHue = referenceScorePixel.Hue;
            int tagetIntensity = referenceScorePixel.Intensity;

            int sourceArrayIndex = srcStartY * imageHci.Width;
            scoreArrayIndex = startRow * Width;

            for (int rowIndex = startRow; rowIndex < endRow; rowIndex++)
            {
                int srcImgIndex = sourceArrayIndex + srcStartX;
                int targetScoreArrayIndex = scoreArrayIndex + startCol;
                for (int col = startCol; col < endCol; col++)
                {
                    PixelHCI currentPixel = imageHci.Pixels[srcImgIndex++];
                    if (currentPixel.IsValid)
                    {
                        int chromaDiff = System.Math.Abs(currentPixel.Chroma - targetChroma);

                        int hueDiff = System.Math.Abs(currentPixel.Hue - targetHue);
                        // Hue wraps at 256, so the distance is the shorter way around. For
                        // example, 250 vs 5 gives 11.
                        if (hueDiff > 128)
                        {
                            // Hue is kind of a circular value, close to 256, but with sign difference
                            hueDiff = 256 - hueDiff;
                        }

                        int intensityDiff = System.Math.Abs(currentPixel.Intensity - tagetIntensity);

                        // The score is the worst channel difference, so lower means closer to the
                        // reference colour.
                        int maxDiff = System.Math.Max(chromaDiff, System.Math.Max(hueDiff, intensityDiff));
                        // Zero diff (perfect match) will cause programming errors, as this pixel
                        // can never be considered a candidate for another pixel when zero representes a matrix fill pixel
                        // Change zero values to 1
                        if (maxDiff == 0)
                            maxDiff++;

                        ScoreArray[targetScoreArrayIndex++] = maxDiff;
                    }
                    else
                    {
                        // Use an abritrary amount, 32 + 32 = 64.
                        ScoreArray[targetScoreArrayIndex++] = 64;
                    }
                }
                sourceArrayIndex += imageHci.Width;
                scoreArrayIndex += Width;
            }

            // Bottom part - rows below the source image are filled with 64's
            for (int rowIndex = endRow; rowIndex < Height; rowIndex++)
            {
                for (int colIndex = startCol; colIndex < endCol; colIndex++)
                {
                    ScoreArray[rowIndex * Width + colIndex] = 64;
                }
            }


        }

        protected override int[] GetArgbPixels()
        {
            int[] data = new int[ScoreArray.Length];
            for (int i = 0; i < ScoreArray.Length; i++)
            {
                int intensity = ScoreArray[i];
                // Copies the score into the blue, green and red bytes to give a grey pixel, with
                // the alpha byte left at 0.
                data[i] = intensity | (intensity << 8) | (intensity << 16);
            }

            return data;
        }
    }
}
