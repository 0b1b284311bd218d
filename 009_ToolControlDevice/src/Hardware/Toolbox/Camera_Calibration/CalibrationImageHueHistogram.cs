/*
 * Turns each pixel of a calibration image region into a hue bin number and draws the counts as a
 * 64-row bar chart, one column per bin, with optional coloured bin ranges and markers along the
 * top. ProcessBayerResults maps an RGB triple to a bin, CreateDisplayImage builds, scales and
 * paints the histogram, and PaintHistogramInColorBinValues recolours the bars from the bin
 * transitions. The hue circle covers bins 0 to 251 at 42 bins per sixth of the circle, and bin 254
 * collects pixels with no usable hue. TagColorToIntPixel packs the tag colours into 0xRRGGBB
 * integers for the display buffer.
 */
using System.Linq;
using System.Collections.Generic;
using ToolControlDevice.Hardware.Commands;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class CalibrationImageHueHistogram : AbstractCalibrationImageHistogram
    {
        public enum IndicatorModes
        {
            None,
            SecondaryHueMarkers,
            BinTransitionMarkers
        }

        private readonly IndicatorModes mIndicatorMode;

        /// <summary>
        /// Bin for pixels too bright, too grey or too dark to give a hue; CreateDisplayImage
        /// spreads its count over bins 253 to 255.
        /// </summary>
        private const int INVALID_HUE_BIN_NUMBER = 254;
        /// <summary>
        /// Bins per sixth of the hue circle, so the full circle is 6 × 42 = 252 bins.
        /// </summary>
        private const int HUE_SCALE_MULTIPLER = 42;

        private readonly int[] mBinTransitions;
        /// <summary>
        /// The fields are assigned before ProcessCalibrationImage so they are already in place for
        /// any override that runs during processing.
        /// </summary>
        public CalibrationImageHueHistogram(CalibrationImage calImage, System.Drawing.Rectangle roi, int[] binTransitions=null, IndicatorModes indicatorMode=IndicatorModes.None) : base(calImage, roi)
        {
            mBinTransitions = binTransitions;
            mIndicatorMode = indicatorMode;
            ProcessCalibrationImage(calImage);
        }


        protected override int ProcessBayerResults(BayerIndices index, int red, int green, int blue)
        {
            int retVal;
            // Despite the names, hue holds the largest channel and saturation the smallest.
            int hue = System.Math.Max(red, System.Math.Max(green, blue));
            int saturation = System.Math.Min(red, System.Math.Min(green, blue));

            // Rejects near-white pixels (smallest channel above 250), near-grey ones (spread under
            // 10) and dark ones (largest channel under 30).
            if(saturation > 250 || hue - saturation < 10 || hue<30)
            {
                return INVALID_HUE_BIN_NUMBER;
            }

            // Hexcone hue: the dominant channel picks the sector offset (0, 2 or 4 sixths) and the
            // other two channels place the pixel inside it. A tie with red takes the red branch.
            // Example: red 200, green 50, blue 100 gives 42 × (−50 / 150) = −14.
            if(hue==red)
            {
                retVal = (int)(HUE_SCALE_MULTIPLER*((double)(green - blue) / (hue - saturation)));
            } else if(hue==green)
            {
               retVal = (int)(HUE_SCALE_MULTIPLER * (2.0 + (double)(blue - red) / (hue - saturation)));
            } else
            {
                retVal = (int)(HUE_SCALE_MULTIPLER * (4.0 + (double)(red - green) / (hue - saturation)));
            }
            // Only the red sector can go negative, down to −42. Adding 252 wraps it to the top of
            // the circle, so −14 becomes 238 and every result stays within 0 to 251.
            if(retVal < 0)
            {
                retVal += (INVALID_HUE_BIN_NUMBER - 2);
            }
            
            return retVal;
        }

        protected override int[] CreateDisplayImage(int[] intermediateImage, System.Drawing.Size imageResolution)
        {
            int[] intermediateHistogram = BuildHistogram(intermediateImage, imageResolution);
            // The rejected count is split in three and written to bins 253, 254 and 255. This
            // gives a three-column bar a third as tall, which also keeps it from dominating the
            // scale.
            int indicatorValue = intermediateHistogram[INVALID_HUE_BIN_NUMBER] / 3;
            intermediateHistogram[253] = indicatorValue;
            intermediateHistogram[INVALID_HUE_BIN_NUMBER] = indicatorValue;
            intermediateHistogram[255] = indicatorValue;


            int maxBinValue = intermediateHistogram.Max();
            // Scales so the tallest bin becomes 64, the display height.
            double scaleMultiplier = 64.0D / maxBinValue;

            int row;
            int col;
            for (col = 0; col < NUM_HISTOGRAM_BINS; col++)
            {
                intermediateHistogram[col] = (int)(intermediateHistogram[col] * scaleMultiplier);
            }

            int[] histogramDisplay = new int[64 * NUM_HISTOGRAM_BINS];


            // The local function shares row and col with the enclosing method, which is why every
            // later loop reassigns both before use.
            void PaintGridLines(int rowSpacing, int colSpacing)
            {
                for (row = 0; row < 64; row += rowSpacing)
                {
                    for (col = 0; col < NUM_HISTOGRAM_BINS; col += colSpacing)
                    {
                        histogramDisplay[row * NUM_HISTOGRAM_BINS + col] = WHITE_COLOR;
                    }
                }
            }

            // Dots every 8th row at every 21st column, then every 4th row at every 42nd column, so
            // the sector boundaries get denser dots.
            PaintGridLines(8, HUE_SCALE_MULTIPLER / 2);
            PaintGridLines(4, HUE_SCALE_MULTIPLER);

            // Row 0 is the top. A column is lit in a row when its height exceeds that row's
            // threshold, which runs from 64 down to 1. A bin of height 10 lights rows 55 to 63,
            // and even a full-height bin of 64 leaves row 0 empty.
            int currentRowValue = 64;
            int pixelNumber = 0;
            for (row = 0; row < 64; row++)
            {
                for (col = 0; col < NUM_HISTOGRAM_BINS; col++)
                {
                    if (intermediateHistogram[col] > currentRowValue)
                    {
                        // 250 marks bar pixels for PaintHistogramInColorBinValues. It equals
                        // TagColorToIntPixel(TagColors.Blue), so bars stay blue when no bin
                        // transitions were given. Bars overwrite any grid dots they cross.
                        histogramDisplay[pixelNumber] = 250;
                    }
                    pixelNumber++;
                }

                currentRowValue--;
            }

            if(mBinTransitions!=null)
            {
                PaintHistogramInColorBinValues(histogramDisplay, mBinTransitions);
            }

            switch(mIndicatorMode)
            {
                case IndicatorModes.None:
                    // Only this branch sets ImageResolution here; the indicator branches return
                    // the array built by PaintIndicatorsAtHistogramTop.
                    ImageResolution = new System.Drawing.Size(NUM_HISTOGRAM_BINS, 64);
                    return histogramDisplay;
                case IndicatorModes.SecondaryHueMarkers:
                    // Markers at 42, 126 and 210, midway between the red, green and blue positions
                    // 0, 84 and 168, drawn in yellow, cyan and magenta.
                    return PaintIndicatorsAtHistogramTop(
                        histogramDisplay, 
                        252, 
                        new List<(int, int)>() 
                        { 
                            (HUE_SCALE_MULTIPLER, TagColorToIntPixel(TagColors.Yellow)),
                            (HUE_SCALE_MULTIPLER*3, TagColorToIntPixel(TagColors.Cyan)),
                            (HUE_SCALE_MULTIPLER*5, TagColorToIntPixel(TagColors.Magenta))
                        },
                        64,
                        NUM_HISTOGRAM_BINS,
                        indicatorHeight:4);
                case IndicatorModes.BinTransitionMarkers:
                    // One white marker per bin transition.
                    return PaintIndicatorsAtHistogramTop(histogramDisplay,
                        252,
                        mBinTransitions.Select(bt => (bt,WHITE_COLOR)).ToList(),
                        64,
                        NUM_HISTOGRAM_BINS,
                        indicatorHeight: 4);
                default:
                    throw new System.NotImplementedException(mIndicatorMode.ToString());
            }

        }

        /// <summary>
        /// Recolours every bar pixel (value 250) by the colour band its column falls in.
        /// colorBinLimits holds six band ends taken from the transitions, then 252 and
        /// NUM_HISTOGRAM_BINS, so columns past 252 get white. binTransitions needs at least six
        /// entries, since indices 0 and 5 are read.
        /// </summary>
        private void PaintHistogramInColorBinValues(int[] histogramDisplay, int[] binTransitions)
        {

            int[] colorValues = new int[8];

            int nextBinTransition;
            int[] colorBinLimits = new int[8];
            int ctBinLimits = 0;
            int ctBin = 0;
            TagColors firstColor;

            // A negative first transition wraps: it is stored plus 252 in slot 5 (−10 becomes 242)
            // and skipped by the copy loop, and painting starts at Yellow. A last transition above
            // 252 wraps into slot 0 instead (260 becomes 8), and painting starts at Magenta.
            if (binTransitions[0] < 0)
            {
                colorBinLimits[5] = binTransitions[0] + 252;
                ctBin++;
                firstColor = TagColors.Yellow;
            } else if(binTransitions[5]>252)
            {
                colorBinLimits[0] = binTransitions[5] - 252;
                ctBinLimits++;
                firstColor = TagColors.Magenta;
            } else
            {
                firstColor = TagColors.Red;
            }

            // Fills the remaining slots up to index 5 from the transitions, stopping early if they
            // run out.
            while (ctBinLimits < colorBinLimits.Length - 2 && ctBin < binTransitions.Length)
            {
                colorBinLimits[ctBinLimits++] = binTransitions[ctBin++];
            }

            TagColors nextColor = firstColor;
            // Fills seven colours cycling from firstColor. nextColor++ relies on the TagColors
            // values following each other up to Magenta, which wraps to Red. The eighth entry is
            // white, for the invalid bins.
            for (int i = 0; i < colorValues.Length - 1; i++)
            {
                colorValues[i] = TagColorToIntPixel(nextColor);
                if (nextColor == TagColors.Magenta)
                {
                    nextColor = TagColors.Red;
                }
                else
                {
                    nextColor++;
                }
            }
            colorValues[colorValues.Length - 1] = WHITE_COLOR;




            colorBinLimits[colorBinLimits.Length - 2] = 252;
            colorBinLimits[colorBinLimits.Length - 1] = NUM_HISTOGRAM_BINS;

            int row;
            int pixel = 0;
            for (row = 0; row < 64; row++)
            {
                nextBinTransition = 0;
                ctBinLimits = 0;
                for (int col = 0; col < NUM_HISTOGRAM_BINS; col++)
                {
                    // A column equal to a limit keeps the earlier band. The band advances by at
                    // most one per column, so the limits must increase.
                    if (colorBinLimits[ctBinLimits] < col)
                    {
                        ctBinLimits++;
                        nextBinTransition++;
                    }

                    if(histogramDisplay[pixel]==250)
                    {
                        histogramDisplay[pixel] = colorValues[nextBinTransition];
                    }
                    
                    pixel++;
                }
            }
        }

        public static int TagColorToIntPixel(TagColors tagColor)
        {
            //format ARGB
            int red;
            int green;
            int blue;

            switch(tagColor)
            {
                case TagColors.Red:
                    red = 250;
                    green = 0;
                    blue = 0;
                    break;
                case TagColors.Yellow:
                    red = 250;
                    green = 250;
                    blue = 0;
                    break;
                case TagColors.Green:
                    red = 0;
                    green = 250;
                    blue = 0;
                    break;
                case TagColors.Cyan:
                    red = 0;
                    green = 250;
                    blue = 250;
                    break;
                case TagColors.Blue:
                    red = 0;
                    green = 0;
                    blue = 250;
                    break;
                case TagColors.Magenta:
                    red = 250;
                    green = 0;
                    blue = 250;
                    break;
                default:
                    throw new System.NotImplementedException(tagColor.ToString());
            }

            // The alpha byte stays zero despite the ARGB note; yellow becomes 0xFAFA00.
            return red << 16 | green << 8 | blue;
        }
    }
}
