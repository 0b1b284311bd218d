/*
 * Draws thick horizontal and vertical lines, and rectangles built from them, into a row-major
 * pixel array whose ints are ARGB colors. The pixel index is x + y * width.
 */
using System;
using System.Drawing;
using System.Linq;

namespace ToolControlGUI.Shared.Images
{
    public static class ImageDataExtensionMethods
    {
        /// <summary>
        /// Edges lie at ulc and ulc + size - 1. For example, ulc (10,20) with size (100,50) gives
        /// columns 10 and 109 over rows 20..69, and rows 20 and 69 over columns 10..109. Each line
        /// is 2*lineWidth+1 pixels thick.
        /// </summary>
        public static void AddRectangle(this int[] imageData, Size resolution, Point ulc, Size size, Color color, int lineWidth = 4)
        {
            imageData.AddColumnIndicator(resolution, ulc.X, color, ulc.Y, ulc.Y + size.Height - 1, lineWidth);
            imageData.AddColumnIndicator(resolution, ulc.X + size.Width - 1, color, ulc.Y, ulc.Y + size.Height - 1, lineWidth);
            imageData.AddRowIndicator(resolution, ulc.Y, color, ulc.X, ulc.X + size.Width - 1, lineWidth);
            imageData.AddRowIndicator(resolution, ulc.Y + size.Height - 1, color, ulc.X, ulc.X + size.Width - 1, lineWidth);
        }

        public static void AddRowIndicator(this int[] imageData, System.Drawing.Size imageResolution, int row, System.Drawing.Color color, int colIdxMin = default(int), int colIdxMax = Int32.MaxValue - 1, int lineWidth = 4)
        {
            // The band is clamped to the image. For example, row 2 with lineWidth 4 covers rows
            // 0..6.
            var rowIndexMin = Math.Max(0, row - lineWidth);
            var rowIndexMax = Math.Min(imageResolution.Height - 1, row + lineWidth);
            var colorArgb = color.ToArgb();
            // The default colIdxMax runs the line to the right edge, because the bound is capped
            // at Width-1.
            for (int i = colIdxMin; i <= Math.Min(colIdxMax, imageResolution.Width - 1); i++)
            {
                for (int j = rowIndexMin; j <= rowIndexMax; j++)
                {
                    var pixelIndex = i + (j * imageResolution.Width);
                    imageData[pixelIndex] = colorArgb;
                }
            }
        }

        public static void AddColumnIndicator(this int[] imageData, System.Drawing.Size imageResolution, int col, System.Drawing.Color color, int rowIdxMin = default(int), int rowIdxMax = Int32.MaxValue - 1, int lineWidth = 4)
        {
            // Clamped at 0, so a range with min greater than max draws nothing.
            var rowCount = Math.Max(0, Math.Min(rowIdxMax, imageResolution.Height - 1) - rowIdxMin + 1);
            var indicesInBox = Enumerable.Range(rowIdxMin, rowCount).Select(r => r * imageResolution.Width + col).ToList();
            var colorArgb = color.ToArgb();
            foreach (var index in indicesInBox)
            {
                // Thickness is applied as offsets from -lineWidth to +lineWidth on the flat index,
                // which moves along the row.
                for (int i = -lineWidth; i <= lineWidth; i++)
                {
                    if (index + i > 0 && index + i < imageData.Length)
                    {
                        imageData[index + i] = colorArgb;
                    }
                }
            }
        }
    }
}
