using System;

namespace ToolControlGUI.OpticalToolBox.FoamFiles
{
    /**
     * This class converts a sil to a 90 degree clockwise rotated version.
     * Note that after the operation the image may need shifting to get the silhouette to be in
     * the center of the image.
     */
    public static class SilRotater
    {

        /// <summary>
        /// The new upper-left corner takes X from the old Y plus Height and Y from the old X. Width
        /// and Height swap.
        /// </summary>
        public static SilData RotateSil90DegCW(SilData sil)
        {
            SilData newSil = new SilData();

            newSil.Ulc = new XY { X = sil.Ulc.Y + sil.Height, Y = sil.Ulc.X };
            newSil.Height = sil.Width;
            newSil.Width = sil.Height;

            int[] originalMatrix = SilToMatrix.SilRunCodesToMatrix(sil);
            int[] newMatrix = RotateMatrix90DegreesClockwise(originalMatrix, sil.Width, sil.Height);

            newSil.RunCodes = SilToMatrix.MatrixToSilRunCodes(newMatrix, newSil.Width, newSil.Height);

            return newSil;
        }

        /// <summary>
        /// Builds a height-wide, width-tall result. Source pixel (x, y) moves to row x, column
        /// height - 1 - y. For example, with height 3, the pixel at (0, 0) lands at row 0, column
        /// 2.
        /// </summary>
        static int[] RotateMatrix90DegreesClockwise(int[] matrix, int width, int height)
        {
            // A length mismatch would misplace pixels or index out of range, so it is rejected up
            // front.
            if (matrix.Length != (width * height))
            {
                throw new ArgumentException("Matrix length does not match width X height");
            }

            int[] newMatrix = new int[width * height];

            for (int y = height - 1; y >= 0; y--)
            {
                for (int x = 0; x < width; x++)
                {
                    newMatrix[(x* height) + (height - 1 - y)] = matrix[(y * width) + x];
                }

            }

            return newMatrix;

        }


    }

}
