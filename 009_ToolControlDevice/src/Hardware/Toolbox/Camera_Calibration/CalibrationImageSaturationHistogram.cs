/*
 * Computes an HSL-style lightness and a saturation for each pixel of a calibration image. The
 * lightness is returned as the per-pixel value and the saturation is kept in mSaturationData. Both
 * are drawn as two 64-row histograms stacked in one 128-row image: saturation in yellow on top,
 * lightness in white below. mSaturationData is sized to the full image before
 * ProcessCalibrationImage runs, because ProcessBayerResults writes into it by pixel index.
 * Optional yellow limit markers go at bins 80 and 128.
 */
using System.Linq;
using ToolControlDevice.Hardware.Commands;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class CalibrationImageSaturationHistogram : AbstractCalibrationImageHistogram
    {
        private readonly int[] mSaturationData;
        private readonly bool mPaintLimitIndicators;

        public CalibrationImageSaturationHistogram(CalibrationImage calImage, System.Drawing.Rectangle roi, bool paintLimitIndicators=true) : base(calImage, roi)
        {
            mPaintLimitIndicators = paintLimitIndicators;
            mSaturationData = new int[calImage.Resolution.Width * calImage.Resolution.Height];
            ProcessCalibrationImage(calImage);
        }

        protected override int[] CreateDisplayImage(int[] intermediateImage, System.Drawing.Size imageResolution)
        {
            int[] saturationHistogram = BuildHistogram(mSaturationData, imageResolution);
            int maxBinValue = saturationHistogram.Max();
            double scaleMultiplier = 64.0D / maxBinValue;

            for (int col = 0; col < NUM_HISTOGRAM_BINS; col++)
            {
                saturationHistogram[col] = (int)(saturationHistogram[col] * scaleMultiplier);
            }

            // Twice the height: rows 0–63 hold the saturation chart and rows 64–127 the lightness
            // chart. pixelNumber carries on from the first drawing loop into the second.
            int[] histogramDisplay = new int[64 * NUM_HISTOGRAM_BINS * 2];

            int currentRowValue = 64;
            int pixelNumber = 0;
            for (int row = 0; row < 64; row++)
            {
                for (int col = 0; col < NUM_HISTOGRAM_BINS; col++)
                {
                    if (saturationHistogram[col] > currentRowValue)
                    {
                        histogramDisplay[pixelNumber] = YELLOW_COLOR;
                    }
                    pixelNumber++;
                }

                currentRowValue--;
            }


            // Histogram of the lightness values returned by ProcessBayerResults, scaled again on
            // their own maximum.
            saturationHistogram = BuildHistogram(intermediateImage, imageResolution);
            maxBinValue = saturationHistogram.Max();
            scaleMultiplier = 64.0D / maxBinValue;

            for (int col = 0; col < NUM_HISTOGRAM_BINS; col++)
            {
                saturationHistogram[col] = (int)(saturationHistogram[col] * scaleMultiplier);
            }

            currentRowValue = 64;
            for (int row = 0; row < 64; row++)
            {
                for (int col = 0; col < NUM_HISTOGRAM_BINS; col++)
                {
                    if (saturationHistogram[col] > currentRowValue)
                    {
                        histogramDisplay[pixelNumber] = WHITE_COLOR;
                    }
                    pixelNumber++;
                }

                currentRowValue--;
            }

            if(mPaintLimitIndicators)
            {
                // This path returns what PaintIndicatorsAtHistogramTop builds and does not set
                // ImageResolution here.
                return PaintIndicatorsAtHistogramTop(histogramDisplay, 255, new System.Collections.Generic.List<(int, int)>() { (80,YELLOW_COLOR), (128, YELLOW_COLOR) }, 128, NUM_HISTOGRAM_BINS);
            }

            ImageResolution = new System.Drawing.Size(NUM_HISTOGRAM_BINS, 128);
            return histogramDisplay;
        }

        protected override int ProcessBayerResults(BayerIndices index, int red, int green, int blue)
        {
            int max = System.Math.Max(red, System.Math.Max(green, blue));
            int min = System.Math.Min(red, System.Math.Min(green, blue));
            // intensity is max + min (0 to 510), and luminance is its half.
            int intensity = max + min;
            int luminance = intensity >> 1;

            int saturation;
            // Saturation on a 0–255 scale: grey gives 0 and a zero channel gives 255, which also
            // caps the 256 the low-lightness formula would give there. Example: max 200, min 100
            // gives intensity 300 and luminance 150, above 128, so 100 × 256 / 212 = 120.
            if (max == min)
            {
                saturation = 0;
            }
            else if (min == 0)
            {
                saturation = 0xFF;
            }
            else if (luminance <= 128)
            {
                saturation = ((max - min) << 8) / intensity;
            }
            else
            {
                saturation = ((max - min) << 8) / (512 - intensity);
            }
            // Stored at the centre pixel's index in an array the size of the full image.
            mSaturationData[index.MiddleCenter] = saturation;

            return luminance;
        }

    }
}
