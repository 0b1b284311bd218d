using System;
using System.Collections.Generic;

namespace ToolControlGUI.OpticalToolBox.FoamFiles
{
    /*
     * This class converts library code SIL data structures in strip form to matrix form for easier
     * morphological operations. It also has a function to convert from matrix to strip.
     * 
     * Matrix pixel values will be either 0 for blank or 255 for silhouette part type feature. Possibly
     * future features may be added with different matrix pixel values, but for this class we don't
     *	care.
     */
    public static class SilToMatrix
    {
        /// <summary>
        /// Value written for silhouette pixels. Readers treat any non-zero value as filled.
        /// </summary>
        public const int MATRIX_FILL_VALUE = 255;

        /// <summary>
        /// Row-major, Height * Width, with zeros for blank. Strips are assumed to lie within Width.
        /// One that overruns would spill into the next row.
        /// </summary>
        public static int[] SilRunCodesToMatrix(SilData sil)
        {
            int[] matrix = new int[sil.Height * sil.Width];

            for (int i = 0; i < sil.Height; i++)
            {
                foreach (var s in sil.RunCodes[i])
                {
                    int di = s.Offset + i * sil.Width;
                    int len = s.Length;
                    while (len-- > 0)
                    {
                        matrix[di++] = MATRIX_FILL_VALUE;
                    }
                }
            }

            return matrix;
        }

        /// <summary>
        /// Fills pixels strictly inside radius of the centre (width / 2, height / 2). Pixels
        /// outside keep their values.
        /// </summary>
        public static void FillCircleInMatrix(int[] matrix, int width, int height, int radius, int fillColor)
        {
            int center = height / 2;
            int vertCenterDist = width / 2;
            int rSq = radius * radius;
            int n = 0;

            for (int row = 0; row < height; row++)
            {
                for (int col = 0; col < width; col++)
                {
                    int centerDist = ((center - row) * (center - row)) + ((vertCenterDist - col) * (vertCenterDist - col));
                    if (centerDist < rSq)
                    {
                        //  circle perimeter is within matrix image
                        matrix[n] = fillColor;
                    }

                    n++;
                }

            }
        }

        /// <summary>
        /// Rebuilds one strip list per row, even when the row is empty, so the row count always
        /// equals height.
        /// </summary>
        public static List<List<Strip>> MatrixToSilRunCodes(int[] matrix, int width, int height)
        {
            if ((matrix.Length) != (width * height))
            {
                throw new ArgumentException("width and height dimensions do not match matrix length");
            }

            List<List<Strip>> ret = new List<List<Strip>>(height);

            for (int row = 0; row < height; row++)
            {
                var curList = new List<Strip>();

                Strip curRun = default(Strip);
                bool curRunOpen = false;

                for (int i = 0; i < width; i++)
                {
                    if (matrix[row * width + i] != 0)
                    {
                        if (!curRunOpen)
                        {
                            curRun = new Strip(i, 0);
                            curRunOpen = true;
                        }
                        curRun.Length += 1;
                    }

                    else if (curRunOpen)
                    {
                        curRunOpen = false;
                        curList.Add(curRun);
                    }
                }

                // Closes a run that reaches the last column.
                if (curRunOpen)
                {
                    curList.Add(curRun);
                }

                ret.Add(curList);
            }
            return ret;
        }

    }
}
