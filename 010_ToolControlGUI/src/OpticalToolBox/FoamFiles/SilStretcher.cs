using System;
using System.Collections.Generic;
using ToolControlSystem;


namespace ToolControlGUI.OpticalToolBox.FoamFiles
{
    /**
     * Utility class to streth a Silhouette by a given percentage in X and Y directions
     * 
     * The Strip/Run Code technique used here somewhat reduces the complexity of this operation because each 
     * morphological operation can be done on individual elements. A typical image stretch would have to deal 
     * with holes that would appear from bilinearvaluation; with strip/run code each strip segment can be stretched 
     * horizontally, and with duplicate rows added/removed to adjust the vertical position. 
     * 
     * This class assumes that using nearest neighbor is satisfactory.
     */
    public static class SilStretcher
    {
        /// <summary>
        /// Converts fiducial spacing in pixels to pixels per foam point using the fixed 25.4 and
        /// 864.0 factors.
        /// </summary>
        public static double GetPixelsPerFoamPoint(double fidSpacingInPixels)
        {
            return fidSpacingInPixels * 25.4 / 864.0;
        }


        /// <summary>
        /// Scales position, size and every strip by pixelsPerPoint with nearest-neighbour sampling.
        /// Each output row copies the nearest source row.
        /// </summary>
        public static SilData StretchSilByScaleFactor(SilData sil, double pixelsPerPoint)
        {
            SilData tempSil = new SilData();

            //  First adjust the ulc of the silhouette
            tempSil.Ulc = new XY { X = (int)Math.Round(sil.Ulc.X * (pixelsPerPoint), MidpointRounding.AwayFromZero),
                                   Y = (int) Math.Round(sil.Ulc.Y * (pixelsPerPoint), MidpointRounding.AwayFromZero) };

            tempSil.Width = (int)Math.Round(sil.Width * (pixelsPerPoint), MidpointRounding.AwayFromZero);
            tempSil.Height = (int)Math.Round(sil.Height * (pixelsPerPoint), MidpointRounding.AwayFromZero);

            // start a new list and make one entry per feature dot row
            // run-length code each row of pixels, expanding in the Y direction as necessary.      
            List<List<Strip>> silSils = new List<List<Strip>>(tempSil.Height);

            for (int i = 0; i < tempSil.Height; i++)
            {
                List<Strip> silOnly = new List<Strip>();

                // Use (i) and pixels_per_point to determine the original y value to get strips from
                int originalFeatureY = (int) Math.Min(Math.Round(i / pixelsPerPoint, MidpointRounding.AwayFromZero), sil.Height - 1);

                foreach (Strip strip in sil.RunCodes[originalFeatureY])
                {
                    // Use strip and pixels_per_point to calculate new offset and length
                    int newOffset = (int)Math.Round(pixelsPerPoint * strip.Offset, MidpointRounding.AwayFromZero);
                    int newLength = (int)Math.Round(pixelsPerPoint * strip.Length, MidpointRounding.AwayFromZero);

                    //  It's possible for this result that stretching lengths are zero, don't want this.
                    if (newLength == 0)
                    {
                        // A strip is never allowed to vanish, even when scaled below half a pixel.
                        newLength = 1;
                    }

                    // It's also possible that the length calculated by the scaling factor will exceed the total line length
                    // if so then reduce to fit total line length
                    if (newOffset + newLength > tempSil.Width)
                    {
                        // Strips are clipped to the scaled width, since separate rounding of
                        // offset and length can overshoot it.
                        newLength = tempSil.Width - newOffset;
                    }

                    // Add this new run-length-coded item to the data structure
                    silOnly.Add(new Strip(newOffset, newLength));
                }

                // Add this new image line into whole image data structure
                silSils.Add(silOnly);
            }

            tempSil.RunCodes = silSils;

            return tempSil;
        }

      
    }
}
