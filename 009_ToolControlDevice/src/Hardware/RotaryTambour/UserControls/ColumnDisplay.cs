using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Linq;
using System.Windows.Media;
using Common;
using Database;
using Database.Getters;
using Database.Validators;
using GuiShared;
using ToolControlGUI.Tools.Compartments;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.RotaryTambour.UserControls
{
    /// <summary>
    /// Represents a column in the rotary tambour to display.
    /// </summary>
    public class ColumnDisplay : NotifyPropertyChangedBase, IComparable
    {
        /// <summary>
        /// The big deal list that tells us how to sort our column display objects.
        /// 
        /// The items in this list take the format of (row number, column number)
        /// We start with the item at index 0, and we search for tools at that
        /// compartment.  Then index 1, then index 2, etc etc.
        /// </summary>
        private static readonly List<(int, int)> ColumnOrderList = new List<(int, int)>()
        {
            (0, 3),
            (0, 15),
            (1, 1),
            (1, 2),
            (1, 3),
            (1, 4),
            (1, 5),
            (1, 6),
            (1, 7),
            (1, 8),
            (0, 10),
            (0, 1),
            (0, 11),
            (2, 1),
            (2, 2),
            (2, 3),
            (2, 4),
            (2, 5),
            (2, 6),
            (2, 7),
            (2, 8),
            (0, 12),
            (0, 2),
            (0, 13),
            (3, 1),
            (3, 2),
            (3, 3),
            (3, 4),
            (3, 5),
            (3, 6),
            (3, 7),
            (3, 8),
            (0, 14),
        };
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="stackAddress"></param>
        /// <param name="columnAddress"></param>
        /// <param name="deviceIndex"></param>
        /// <param name="bins"></param>
        public ColumnDisplay(int stackAddress, int columnAddress, int deviceIndex, IEnumerable<BinDisplay> bins)
        {
            // The view model for one tambour column, identified by stack and column address,
            // holding its bins in display order; instances sort by their position in
            // ColumnOrderList.
            StackAddress = stackAddress;
            ColumnAddress = columnAddress;
            DeviceIndex = deviceIndex;
            Bins = new ObservableCollection<BinDisplay>(bins);
            DisplayName = GUIStrings.RotaryTambourColumn + " " +
                          WcfCompartment.FormatTambourColumnLikeSticker(stackAddress, columnAddress);
        }

        /// <summary>
        /// The bins in this column
        /// </summary>
        public ObservableCollection<BinDisplay> Bins { get; set; }

        /// <summary>
        /// What to display for this column
        /// </summary>
        public string DisplayName { get; }
        /// <summary>
        /// The stack address of this column
        /// </summary>
        public int StackAddress { get; }

        /// <summary>
        /// The column address of this column
        /// </summary>
        public int ColumnAddress { get; }

        /// <summary>
        /// The device index of this column
        /// </summary>
        public int DeviceIndex { get; }

        /// <summary>
        /// Returns a list of the addresses for the touch buttons we should be lighting up for the shelf boundaries
        /// </summary>
        /// <returns></returns>
        public List<int> GetLedAddressesForInstalledShelves()
        {
            var bins = Bins.Where(b => b.ShelfShouldBeInstalledForBin()).ToList();
            var turnOnAddresses = new List<int>();
            foreach (var b in bins)
            {
                // Each shelf height step maps to two LED addresses, so a bin whose shelf is at
                // height 5 lights address 9 (5 * 2 - 1) for its lower boundary.
                var lowerShelfAddress = b.ShelfHeight * 2;
                // A bin resting on height 0 sits on the floor of the column, which has no shelf
                // light, so no lower address is added.
                if (lowerShelfAddress != 0)
                {
                    lowerShelfAddress--;
                    turnOnAddresses.Add(lowerShelfAddress);
                }

                // The upper boundary is the top of the bin; for example, shelf 5 and height 3 give
                // 16, which lights address 15.
                var upperShelfAddress = (b.ShelfHeight + b.BinHeight) * 2;
                // 120 is twice the 60-unit column height, so a bin reaching the top of the column
                // adds no upper light. Addresses shared by stacked bins can appear twice in the
                // list.
                if (upperShelfAddress < 120)
                {
                    turnOnAddresses.Add(upperShelfAddress - 1);
                }
            }

            return turnOnAddresses;
        }

        /// <summary>
        /// Returns the fully processed list of column displays, starting from the list of wcf compartments
        /// assigned to this tambour.
        /// </summary>
        /// <param name="info">The database connection info.</param>
        /// <param name="deviceIndex">The device index under consideration.</param>
        /// <param name="assignedTools"></param>
        /// <returns></returns>
        public static List<ColumnDisplay> RotaryTambourDisplayBuilder(IDisplayManagerBase info, int deviceIndex, List<ToolDisplay> assignedTools)
        {
            // Get all of the assigned compartments from the database
            List<WcfCompartment> wcfBinsAssignedToTambour;
            // The connection is closed before the list is processed, so everything after this
            // block works only on data already in memory.
            using (DbConnection dbConn = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                dbConn.Open();
                // Flex hub compartments and compartments belonging to other tambours are left out,
                // leaving only this device's bins.
                wcfBinsAssignedToTambour = new WcfCompartmentGetter(dbConn).GetAll()
                    .Where(c => !WcfCompartment.IsCompartmentNumberFlexHub(c.CompartmentNumber)
                                && WcfCompartment.GetTambourDeviceNumber(c.CompartmentNumber) == deviceIndex).ToList();
            }

            return RotaryTambourDisplayBuilder(wcfBinsAssignedToTambour, deviceIndex, assignedTools);
        }

        /// <summary>
        /// Returns the fully processed list of column displays, starting from the list of wcf compartments
        /// assigned to this tambour.
        /// </summary>
        /// <param name="assignedWcfCompartments">Compartments assigned to this tambour.</param>
        /// <param name="deviceIndex">The device index under consideration.</param>
        /// <param name="assignedTools">The list of tools that currently live in this tambour.</param>
        /// <returns></returns>
        public static List<ColumnDisplay> RotaryTambourDisplayBuilder(List<WcfCompartment> assignedWcfCompartments, int deviceIndex, List<ToolDisplay> assignedTools)
        {
            List<ColumnDisplay> ret = new List<ColumnDisplay>();

            // Display each assigned compartment bin, along with the tool in it if there is one
            var toolBinsToDisplay = assignedWcfCompartments.Select(awc =>
            {
                int binNumber = awc.CompartmentNumber;
                // Bins with no matching tool, or a null assignedTools list, get a null tool and
                // display as bare bins.
                var tool = assignedTools?.FirstOrDefault(at => at.CompartmentInfo?.CompartmentNumber == awc.CompartmentNumber);
                return new BinDisplay(binNumber, tool);
            }).ToList();

            // These don't show up in the database since they don't directly
            // represent a compartment.  We need to fill these in as a bin to display
            // so the rows appear correctly (they're width 6, otherwise they'd be width 5).
            BinDisplay.AddReservedAndXlBackHalfBinsToList(toolBinsToDisplay, deviceIndex);

            // The bins are grouped per (stack, column) pair, so each group becomes exactly one
            // ColumnDisplay.
            foreach (var bdByColumn in
                from bd in toolBinsToDisplay
                group bd by (bd.StackAddress, bd.ColumnAddress))
            {
                // Gaps in each column are filled with Free bins using the column's own bin size,
                // so every column covers the full height.
                var bins = FillInBinGaps(bdByColumn, bdByColumn.Key.StackAddress, bdByColumn.Key.ColumnAddress,
                    deviceIndex,
                    RotaryTambourBinTypes.FreeSpace,
                    BinDisplay.GetBinSize(bdByColumn.Key.StackAddress, bdByColumn.Key.ColumnAddress, false));
                var columnDisplay = new ColumnDisplay(bdByColumn.Key.StackAddress, bdByColumn.Key.ColumnAddress,
                    deviceIndex, bins);
                ret.Add(columnDisplay);
            }

            // Figure out what columns are missing and add those to the list
            // Find the missing columns that are possible.
            foreach (var sa in WcfCompartmentValidator.GetValidStackAddressesForRotaryTambour())
            {
                // Columns with no assigned compartment still appear, each as a single free bin
                // covering the whole height, so the grid always shows every valid column.
                foreach (var ca in WcfCompartmentValidator.GetValidColumnsForRotaryTambourStackAddress(sa))
                {
                    // If the tambour columun is not already filled in, add one FREE_SPACE bin spanning the whole height.
                    if (!ret.Any(cd => cd.StackAddress == sa && cd.ColumnAddress == ca))
                    {
                        ret.Add(new ColumnDisplay(sa, ca, deviceIndex, new List<BinDisplay>()
                        {
                            new BinDisplay(sa, ca, deviceIndex)
                        }));
                    }
                }
            }

            // The sort uses CompareTo, which places columns by their index in ColumnOrderList.
            return ret.OrderBy(cd => cd).ToList();
        }

        /// <summary>
        /// Given a list of bins in a column display, returns bins filled in the column.
        /// </summary>
        /// <returns></returns>
        private static IEnumerable<BinDisplay> FillInBinGaps(IEnumerable<BinDisplay> bins, int stackAddress, int columnAddress, int deviceIndex, 
                                                            RotaryTambourBinTypes fillType, 
                                                            RotaryTambourBinSizes binSize,
                                                            Brush backgroundBrush = null)
        {
            // Sorting by shelf height from the bottom up is required for the gap walk below,
            // because lastEnd assumes each bin starts at or above the end of the previous one.
            var alreadyExistsBins = bins.OrderBy(bdg => bdg.ShelfHeight).ToList();
            var lastEnd = 0;
            var allBins = new List<BinDisplay>();
            for (int index = 0; index < alreadyExistsBins.Count; index++)
            {
                var binItem = alreadyExistsBins[index];
                // See if we need to make a free bin to display.
                //
                // For this, we take the height of the current shelf, and we subtract the height of the
                // end of the bin above where we are.  This way, we get exactly the height of the free space
                // between where the last bin ended and where this one starts.
                if (lastEnd < binItem.ShelfHeight)
                {
                    allBins.Add(new BinDisplay(stackAddress, columnAddress, lastEnd, binItem.ShelfHeight - lastEnd,
                        fillType, binSize, deviceIndex, backgroundBrush));
                }

                // This is the row that the *top* of the bin will be on.
                // So if we have a bin that that spans rows 5-7 (top coming from 7),
                // this will be 8.
                lastEnd = binItem.BinHeight + binItem.ShelfHeight;
            }

            // Fill in remaining height if there's still open space
            var totalHeight = lastEnd;
            // 60 is the full column height; for example, if the last bin ends at 52, one filler
            // bin of height 8 starts at 52.
            if (totalHeight < 60)
            {
                allBins.Add(new BinDisplay(stackAddress, columnAddress, lastEnd, 60 - lastEnd, 
                    fillType, binSize, deviceIndex, backgroundBrush));
            }

            // Add the other ones and return in the proper display order
            alreadyExistsBins.AddRange(allBins);
            // The result runs from the highest shelf to the lowest, so the top of the column is
            // listed first.
            return alreadyExistsBins.OrderByDescending(ob => ob.ShelfHeight);
        }

        /// <summary>
        /// Builds the middle divider column display
        /// </summary>
        /// <param name="stackAddress"></param>
        /// <param name="columnAddress"></param>
        /// <param name="deviceIndex"></param>
        /// <returns></returns>
        public static ColumnDisplay ConstructMiddleDividerColumnDisplay(int stackAddress, int columnAddress, int deviceIndex)
        {
            // Start with free bins all over the place.
            var bins = new List<BinDisplay>();
            // Ten bins of height 6 cover the 60-unit column with no gaps (0, 6, ..., 54).
            var binsHeight = 6;
            for (int i = 0; i < 60; i += binsHeight)
            {
                bins.Add(new BinDisplay(stackAddress, columnAddress, i, binsHeight, false, deviceIndex));
            }

            // Make and return the fake column display
            return new ColumnDisplay(stackAddress, columnAddress, deviceIndex, bins);
        }

        /// <summary>
        /// Constructs a column display that displays which compartments are available for XL inventory.
        /// </summary>
        /// <param name="frontColumn">Front column of assigned compartments</param>
        /// <param name="backColumn">Back column of assigned compartments</param>
        /// <returns></returns>
        public static ColumnDisplay ConstructAvailableXlSpaceColumnDisplay(ColumnDisplay frontColumn, ColumnDisplay backColumn)
        {
            var frontColumnBins = frontColumn.Bins.ToList();
            var backColumnBins = backColumn.Bins.ToList();

            var bins = new List<BinDisplay>();

            // A space for an XL bin needs free room at the same height in both the front and the
            // back column, so each free front bin is checked against every overlapping free back
            // bin.
            for (int index = 0; index < frontColumnBins.Count; index++)
            {
                var fb = frontColumnBins[index];
                if (fb.BinType != RotaryTambourBinTypes.FreeSpace)
                {
                    continue;
                }

                var frontBinTop = fb.ShelfHeight + fb.BinHeight;
                foreach (var bb in backColumnBins.Where(bb => bb.BinType == RotaryTambourBinTypes.FreeSpace && bb.ShelfHeight < frontBinTop && bb.ShelfHeight + bb.BinHeight > fb.ShelfHeight))
                {
                    // The usable space is where the two ranges overlap; for example, a front bin
                    // spanning 10 to 20 and a back bin spanning 15 to 30 give 15 to 20, a height
                    // of 5.
                    var newBinBottom = Math.Max(fb.ShelfHeight, bb.ShelfHeight);
                    var newBinTop = Math.Min(frontBinTop, bb.ShelfHeight + bb.BinHeight);
                    var newBinHeight = newBinTop - newBinBottom;
                    // Overlaps of less than 2 units are dropped, so they are shown as inventory
                    // space rather than as space for an XL bin.
                    if (newBinHeight >= 2)
                    {
                        bins.Add(new BinDisplay(frontColumn.StackAddress, frontColumn.ColumnAddress, newBinBottom,
                            newBinTop - newBinBottom, RotaryTambourBinTypes.FreeSpace, default(RotaryTambourBinSizes), frontColumn.DeviceIndex,
                            AbstractLegendManager.FreeSpaceBrush));
                    }
                }
            }

            // Everything outside the valid XL spaces is filled with the inventory brush, so only
            // the qualifying spaces stand out as free.
            var filledIn = FillInBinGaps(bins, frontColumn.StackAddress, frontColumn.ColumnAddress,
                frontColumn.DeviceIndex,
                default(RotaryTambourBinTypes),
                RotaryTambourBinSizes.Small,
                AbstractLegendManager.InventorySpaceBrush);

            return new ColumnDisplay(frontColumn.StackAddress, frontColumn.ColumnAddress, frontColumn.DeviceIndex, filledIn);
        }

        /// <summary>
        /// Inserts back side bins for the existing list of XL bins, using the specified brush.
        /// </summary>
        /// <param name="newXlBins">List of bins for XL bins on the front</param>
        /// <param name="backColumn">Back column this belongs in</param>
        /// <param name="backgroundBrush">The brush to use for the back column bins</param>
        /// <param name="binType">The type of bin this should be.</param>
        /// <returns></returns>
        public static ColumnDisplay InsertBackSideShelvesForXlBins(List<BinDisplay> newXlBins, ColumnDisplay backColumn,
            Brush backgroundBrush,
            RotaryTambourBinTypes binType = RotaryTambourBinTypes.XlBackHalf)
        {
            // Existing free bins are removed so that only real bins and the new XL back halves
            // decide where the gaps are.
            var bins = backColumn.Bins.Where(b => b.BinType != RotaryTambourBinTypes.FreeSpace).ToList();
            foreach (var xlBin in newXlBins)
            {
                // Take the info from the old bin, but set it to the given bin type and brush
                var xlHighlightDisplay = new BinDisplay(xlBin)
                {
                    BinType = binType,
                    BackgroundBrush = backgroundBrush,
                };

                bins.Add(xlHighlightDisplay);
            }

            var filledIn = FillInBinGaps(bins, backColumn.StackAddress, backColumn.ColumnAddress, backColumn.DeviceIndex,
                RotaryTambourBinTypes.FreeSpace, RotaryTambourBinSizes.Small, AbstractLegendManager.FreeSpaceBrush);

            return new ColumnDisplay(backColumn.StackAddress, backColumn.ColumnAddress, backColumn.DeviceIndex, filledIn);
        }

        /// <summary>
        /// Creates a new column display with the gaps in between the bins filled in with free space.
        /// </summary>
        /// <param name="column"></param>
        /// <returns></returns>
        public static ColumnDisplay CreateFilledInColumnDisplay(ColumnDisplay column)
        {
            var filledInBins = FillInBinGaps(column.Bins, column.StackAddress, column.ColumnAddress, column.DeviceIndex,
                                             RotaryTambourBinTypes.FreeSpace,
                                             BinDisplay.GetBinSize(column.StackAddress, column.ColumnAddress, false),
                                             AbstractLegendManager.FreeSpaceBrush);
            return new ColumnDisplay(column.StackAddress, column.ColumnAddress, column.DeviceIndex, filledInBins);
        }

        /// <summary>
        /// Compares this object to another object for sorting.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public int CompareTo(object obj)
        {
            if (obj is ColumnDisplay cd)
            {
                // A column that is not in ColumnOrderList gets -1 from IndexOf and sorts ahead of
                // every listed column.
                var thisIndex = ColumnOrderList.IndexOf((StackAddress, ColumnAddress));
                var otherIndex = ColumnOrderList.IndexOf((cd.StackAddress, cd.ColumnAddress));

                return thisIndex.CompareTo(otherIndex);
            }

            // Any object that is not a ColumnDisplay compares as smaller, so ColumnDisplays sort
            // after it.
            return 1;
        }
    }
}
