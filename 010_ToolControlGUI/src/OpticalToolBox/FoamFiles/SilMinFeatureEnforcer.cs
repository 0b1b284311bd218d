/*
 * Grows every horizontal or vertical run of silhouette pixels shorter than a minimum length by the
 * same amount at both ends, so each such run ends up at least that long. The run codes are turned
 * into a flat row-major matrix, and rows and then columns are scanned for short runs. If growing a
 * run would pass an edge, the matrix is enlarged and the silhouette's upper-left corner, width and
 * height are updated, with the stored run positions shifted to match. The filled matrix is then
 * turned back into run codes on the same SilData, which is changed in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ToolControlGUI.OpticalToolBox.FoamFiles
{
    public static class SilMinFeatureEnforcer
    {

        /// <summary>
        /// One short run found by a scan: X is its start column, Y its start row (both in matrix
        /// coordinates), and Size is its length along the scan direction.
        /// </summary>
        class Feature
        {
            public int X;
            public int Y;
            public int Size;
            public Feature(int x, int y, int size)
            {
                X = x;
                Y = y;
                Size = size;
            }
        }

        public static void ExpandSilFeaturesToMinSize(SilData sil, int minFeatureSize)
        {
            // Index is row * Width + column; a nonzero value marks a silhouette pixel.
            int[] silMatrix = SilToMatrix.SilRunCodesToMatrix(sil);

            //  Check each row for features smaller than min
            List<Feature> tooSmallFeatures = new List<Feature>();
            // A run opens at a nonzero pixel and closes at the next zero, with length j - start;
            // for example, the row 0 0 255 255 0 with a minimum of 3 records Feature(X=2, Y=row,
            // Size=2).
            for (int i = 0; i < sil.Height; i++)
            {
                bool startedFound = false;
                int startFoundIndex = 0;
                for (int j = 0; j < sil.Width; j++)
                {
                    if (silMatrix[(i * sil.Width) + j] != 0)
                    {
                        if (!startedFound)
                        {
                            startedFound = true;
                            startFoundIndex = j;
                        }

                    }
                    else
                    {
                        if (startedFound)
                        {
                            startedFound = false;
                            int foundSize = j - startFoundIndex;
                            if (foundSize < minFeatureSize)
                            {
                                tooSmallFeatures.Add(new Feature(startFoundIndex, i, foundSize));
                            }
                        }
                    }
                }

                // Check for feature flush against right end of Sil
                if (startedFound)
                {
                    // A run touching the last column never meets a zero, so it is closed here with
                    // length Width - start.
                    int foundSize = sil.Width - startFoundIndex;
                    if (foundSize < minFeatureSize)
                    {
                        tooSmallFeatures.Add(new Feature(startFoundIndex, i, foundSize));
                    }
                }
            }

            //  Check columns for too small features
            List<Feature> tooSmallVerticalFeatures = new List<Feature>();
            // Same scan as above, down each column, recording the column as X and the run's first
            // row as Y.
            for (int i = 0; i < sil.Width; i++)
            {
                bool startedFound = false;
                int startFoundIndex = 0;
                for (int j = 0; j < sil.Height; j++)
                {
                    if (silMatrix[(j * sil.Width) + i] != 0)
                    {
                        if (!startedFound)
                        {
                            startedFound = true;
                            startFoundIndex = j;
                        }

                    }
                    else
                    {
                        if (startedFound)
                        {
                            startedFound = false;
                            int foundSize = j - startFoundIndex;
                            if (foundSize < minFeatureSize)
                            {
                                tooSmallVerticalFeatures.Add(new Feature(i, startFoundIndex, foundSize));
                            }
                        }
                    }
                }

                if (startedFound)
                {
                    // Check for feature flush against bottom end of sil
                    int featureSize = sil.Height - startFoundIndex;
                    if (featureSize < minFeatureSize)
                    {
                        tooSmallVerticalFeatures.Add(new Feature(i, startFoundIndex, featureSize));
                    }
                }
            }

            // With no short runs, the silhouette is left untouched and its run codes are not
            // rebuilt.
            if ((tooSmallFeatures.Count == 0) && (tooSmallVerticalFeatures.Count == 0))
            {
                return;
            }

            //  We have some too small features
            int silMatrixMinX = 0;
            int silMatrixMaxX = sil.Width - 1;
            // Each short run grows by round((min - size) / 2, away from zero) per side; with a
            // minimum of 5 and a run at X=1 of size 2 it grows 2 per side, spans -1..4, and so
            // needs one extra column on the left.
            if (tooSmallFeatures.Count > 0)
            {
                // Will expansion of small residual features affect min and max x of SIL?
                silMatrixMinX = tooSmallFeatures.Min(f => f.X - (int)Math.Round(((double)(minFeatureSize - f.Size)) / 2, MidpointRounding.AwayFromZero));
                silMatrixMaxX = tooSmallFeatures.Max(f => f.X + f.Size - 1 + (int)Math.Round(((double)(minFeatureSize - f.Size)) / 2, MidpointRounding.AwayFromZero));
            }

            int silMatrixMinY = 0;
            int silMatrixMaxY = sil.Height - 1;
            if (tooSmallVerticalFeatures.Count > 0)
            {
                silMatrixMinY = tooSmallVerticalFeatures.Min(f => f.Y - (int)Math.Round(((double)(minFeatureSize - f.Size)) / 2, MidpointRounding.AwayFromZero));
                silMatrixMaxY = tooSmallVerticalFeatures.Max(f => f.Y + f.Size - 1 + (int)Math.Round(((double)(minFeatureSize - f.Size)) / 2, MidpointRounding.AwayFromZero));
            }

            // The matrix is rebuilt only when a grown run would fall outside it; the new bounds
            // are absolute (Ulc added) and never shrink below the current extent.
            if ((silMatrixMinX < 0) || (silMatrixMaxX > sil.Width - 1) || (silMatrixMinY < 0) || (silMatrixMaxY > sil.Height - 1))
            {
                // We have to expand the sil matrix in one or more directions
                int newMinX = Math.Min(0, silMatrixMinX) + sil.Ulc.X;
                int newMaxX = Math.Max(sil.Width - 1, silMatrixMaxX) + sil.Ulc.X;
                int newMinY = Math.Min(0, silMatrixMinY) + sil.Ulc.Y;
                int newMaxY = Math.Max(sil.Height - 1, silMatrixMaxY) + sil.Ulc.Y;
                int newWidth = newMaxX - newMinX + 1;
                int newHeight = newMaxY - newMinY + 1;

                int[] newMatrix = new int[newWidth * newHeight];

                // These offsets place the old matrix inside the new one; each old row is copied
                // in, and the added border stays zero.
                int offsetY = sil.Ulc.Y - newMinY;
                int offsetX = sil.Ulc.X - newMinX;

                for (int i = 0; i < sil.Height; i++)
                {
                    int startIndex = ((i + offsetY) * newWidth) + offsetX;
                    int sourceArrayStartIndex = i * sil.Width;
                    Array.Copy(silMatrix, sourceArrayStartIndex, newMatrix, startIndex, sil.Width);
                }

                silMatrix = newMatrix;
                // The size is updated before the growth loops because they compute indices from
                // sil.Width, and the rebuild at the end uses the new width and height.
                sil.Ulc = new XY { X = newMinX, Y = newMinY };
                sil.Width = newWidth;
                sil.Height = newHeight;

                // Only left and top growth moves the origin, so stored coordinates shift by that
                // amount (subtracting the negative minimum adds to them) and still point at the
                // same pixels; right or bottom growth needs no shift.
                if (silMatrixMinX < 0)
                {
                    for (int i = 0; i < tooSmallFeatures.Count; i++)
                    {
                        tooSmallFeatures[i].X -= silMatrixMinX; // this is negative
                    }
                    for (int i = 0; i < tooSmallVerticalFeatures.Count; i++)
                    {
                        tooSmallVerticalFeatures[i].X -= silMatrixMinX; // this is negative
                    }
                }

                if (silMatrixMinY < 0)
                {
                    for (int i = 0; i < tooSmallFeatures.Count; i++)
                    {
                        tooSmallFeatures[i].Y -= silMatrixMinY; // this is negative
                    }
                    for (int i = 0; i < tooSmallVerticalFeatures.Count; i++)
                    {
                        tooSmallVerticalFeatures[i].Y -= silMatrixMinY; // this is negative
                    }
                }
            }

            //  Expand too small horizontal features

            foreach (Feature tooSmallFeature in tooSmallFeatures)
            {
                // Example: a minimum of 6 and a size of 3 give round(1.5) = 2 pixels per side, so
                // 7 in all; mapIndex - i steps left in the row, and rightMostElementIndex + i
                // steps right.
                int growEachSide = (int)Math.Round(((double)(minFeatureSize - tooSmallFeature.Size)) / 2, MidpointRounding.AwayFromZero);
                int mapIndex = (tooSmallFeature.Y * sil.Width) + tooSmallFeature.X;

                int rightMostElementIndex = mapIndex + tooSmallFeature.Size - 1;
                for (int i = 1; i <= growEachSide; i++)
                {
                    silMatrix[mapIndex - i] = SilToMatrix.MATRIX_FILL_VALUE;
                    silMatrix[rightMostElementIndex + i] = SilToMatrix.MATRIX_FILL_VALUE;
                }
            }

            // Expand too small vertical features
            foreach (Feature tooSmallFeature in tooSmallVerticalFeatures)
            {
                // Stepping by sil.Width moves one row, so the fill extends each short vertical run
                // upward from its top and downward from its bottom.
                int growEachSide = (int)Math.Round(((double)(minFeatureSize - tooSmallFeature.Size)) / 2, MidpointRounding.AwayFromZero);
                int mapIndex = (tooSmallFeature.Y * sil.Width) + tooSmallFeature.X;

                int bottomMostElementIndex = mapIndex + ((tooSmallFeature.Size - 1) * sil.Width);
                for (int i = 1; i <= growEachSide; i++)
                {
                    silMatrix[mapIndex - (i * sil.Width)] = SilToMatrix.MATRIX_FILL_VALUE;
                    silMatrix[bottomMostElementIndex + (i * sil.Width)] = SilToMatrix.MATRIX_FILL_VALUE;
                }
            }

            // Run codes are rebuilt from the filled matrix with the possibly enlarged width and
            // height, matching the Ulc already set above.
            sil.RunCodes = SilToMatrix.MatrixToSilRunCodes(silMatrix, sil.Width, sil.Height);
        }
    }
}
