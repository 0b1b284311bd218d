using System;
using System.Collections.Generic;
using System.Linq;

namespace ToolControlGUI.OpticalToolBox.FoamFiles
{
    /*
     * Utility class to split silhouette data of the XY transport edge perspective into two halves
     */
    public static class SilSplitter
    {
        // Splits a sill item into two items at split point
        public static List<SilData> HorizontalSplit(SilData item, int xSplit)
        {
            List<SilData> returnList = new List<SilData>();

            // Split point must be horizontally contained in this item
            if ((item.Ulc.X > xSplit) || (item.Ulc.X + item.Width <= xSplit))
            {
                throw new ArgumentException($"xSplit {xSplit} not contained in item roi " +
                    $"(ulc <{item.Ulc.X}, {item.Ulc.Y}> width {item.Width}");
            }

            // ROIs are rectangles, shouldn't be a problem to just split width into two parts
            SilData leftPart = new SilData();
            leftPart.Ulc = new XY { X = item.Ulc.X, Y = item.Ulc.Y };
            // The left part includes the split column. For example, with Ulc.X 10 and xSplit 14,
            // its width is 5 and the right part starts at X 15.
            leftPart.Width = xSplit - item.Ulc.X + 1;
            leftPart.Height = item.Height;

            SilData rightPart = new SilData();
            rightPart.Ulc = new XY { X = xSplit + 1, Y = item.Ulc.Y };
            rightPart.Width = item.Width - leftPart.Width;
            rightPart.Height = item.Height;

            leftPart.RunCodes = new List<List<Strip>>();
            rightPart.RunCodes = new List<List<Strip>>();

            // This is the split column relative to the item. Strip offsets are compared against
            // it.
            int splitIndex = xSplit - item.Ulc.X;   // Where with respect to pixel positions that a run cut would occur
            foreach (List<Strip> strips in item.RunCodes)
            {
                List<Strip> leftRowStrips = new List<Strip>();
                List<Strip> rightRowStrips = new List<Strip>();
                foreach (Strip s in strips)
                {
                    // Strips wholly to the right are rebased so that column splitIndex + 1 becomes
                    // offset 0.
                    if (s.Offset > splitIndex)
                    {
                        rightRowStrips.Add(new Strip(s.Offset - splitIndex - 1, s.Length));
                    }
                    else if (s.Offset + s.Length - 1 <= splitIndex)
                    {
                        leftRowStrips.Add(new Strip(s.Offset, s.Length));
                    }
                    else
                    {
                        // this strip contains the split index
                        leftRowStrips.Add(new Strip(s.Offset, splitIndex - s.Offset + 1));
                        // A straddling strip is cut in two. The left piece ends at splitIndex, and
                        // the right piece holds the rest starting at offset 0.
                        rightRowStrips.Add(new Strip(0, s.Offset + s.Length - splitIndex - 1));
                    }
                }
                leftPart.RunCodes.Add(leftRowStrips);
                rightPart.RunCodes.Add(rightRowStrips);
            }

            // Trimming can drop a half's Height to 0 when all its rows are empty. The Height
            // checks below rely on that.
            TrimEmptyStripRowsFromSil(leftPart);
            TrimEmptyStripRowsFromSil(rightPart);

            // Not every silhouette will have a carving above and below, so either of the split silhouettes may be empty.
            // We have to remove any empty silhouettes, of any sizes.
            if (leftPart.Height > 0)
            {
                returnList.Add(leftPart);
            }

            if (rightPart.Height > 0)
            {
                returnList.Add(rightPart);
            }

            return returnList;
        }

        public static List<SilData> VerticalSplit(SilData item, int maxVerticalSize)
        {
            if (maxVerticalSize <= 0)
            {
                throw new ArgumentException("maxVerticalSize must be greater than zero");
            }

            List<SilData> returnList = new List<SilData>();

            // Sections are the fewest that keep each no taller than maxVerticalSize. A zero-height
            // item gives 0 and is returned unchanged.
            int numSections = (int)Math.Ceiling(((double)item.Height) / maxVerticalSize);
            if ((numSections == 0) || (numSections == 1))
            {
                return new List<SilData> { item };
            }

            // Derived from  Smallest (N+1)h <= MAX, (N+2)h > MAX
            double sectionHeight = (double)item.Height / numSections;

            int yCoordinate = 0;
            double notYetRoundedPosition = 0;
            while (numSections > 0)
            {
                notYetRoundedPosition += sectionHeight;
                // Heights are rounded from a running fractional position rather than per section,
                // so they sum exactly to item.Height. For example, height 10 in 3 sections gives
                // 3, 4, 3.
                int thisSectionHeight = (int)Math.Round(notYetRoundedPosition - yCoordinate, MidpointRounding.AwayFromZero);
                SilData sectionedItem = new SilData();
                sectionedItem.Ulc = new XY { X = item.Ulc.X, Y = item.Ulc.Y + yCoordinate };
                sectionedItem.Width = item.Width;
                sectionedItem.Height = thisSectionHeight;
                // GetRange returns a new list, but the row lists inside it are shared with the
                // source item.
                sectionedItem.RunCodes = item.RunCodes.GetRange(yCoordinate, thisSectionHeight);

                returnList.Add(sectionedItem);

                yCoordinate += thisSectionHeight;
                numSections--;
            }


            return returnList;
        }

        /// <summary>
        /// Drops empty rows at the top and bottom, shifting Ulc.Y down and reducing Height to
        /// match. An all-empty item ends with Height 0 and no rows.
        /// </summary>
        public static void TrimEmptyStripRowsFromSil(SilData item)
        {
            //  Find indexes of empty rows from top, if any
            int topEmptyRows = 0;
            while ((topEmptyRows < item.RunCodes.Count) && (item.RunCodes[topEmptyRows].Count == 0))
            {
                topEmptyRows++;
            }

            //  Find indexes of empty rows from bottom, if any
            int bottomEmptyRows = 0;
            // When every row is empty, the top count already covers them all, so the bottom scan
            // is skipped to avoid counting rows twice.
            if (topEmptyRows < item.RunCodes.Count)
            {
                int lastElementIndex = item.RunCodes.Count - 1;
                while ((item.RunCodes[lastElementIndex].Count == 0) && (lastElementIndex >= 0))
                {
                    lastElementIndex--;
                    bottomEmptyRows++;

                }
            }

            if ((topEmptyRows != 0) || (bottomEmptyRows != 0))
            {
                // Adjust SilInfo as necessary
                item.Ulc = new XY { X = item.Ulc.X, Y = item.Ulc.Y + topEmptyRows };
                item.Height = item.Height - topEmptyRows - bottomEmptyRows;

                int numElementsToGet = item.RunCodes.Count - topEmptyRows - bottomEmptyRows;
                item.RunCodes = item.RunCodes.GetRange(topEmptyRows, numElementsToGet);
            }
        }
    }
}
