/*
 * Builds a four-entry legend, each entry pairing a base-class brush with a localized label, and
 * shows or hides each entry according to which bin types occur in one column's bins. The
 * constructor creates the items once and keeps them in fields. Later calls to
 * UpdateLegendForColumn then toggle IsHidden on those same objects held in Legend.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlGUI.Tools.Compartments;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.RotaryTambour.UserControls
{
    /// <summary>
    /// Manages the bin legend for the tambour bin adds grid.
    /// </summary>
    public class BinAddLegendManager : AbstractLegendManager
    {
        /// <summary>
        /// Kept as fields so UpdateLegendForColumn can reach each entry directly, without searching
        /// the Legend list.
        /// </summary>
        private readonly LegendItem mFreeSpaceLegendItem;
        private readonly LegendItem mExistingBinsLegendItem;
        private readonly LegendItem mNewBinsLegendItem;
        private readonly LegendItem mReservedLegendItem;

        /// <summary>
        /// Constructor
        /// </summary>
        public BinAddLegendManager()
        {
            mFreeSpaceLegendItem = new LegendItem(FreeSpaceBrush, GUIStrings.FreeBinSpaceLegend);
            mExistingBinsLegendItem = new LegendItem(InventorySpaceBrush, GUIStrings.ExistingBinLegend);
            mNewBinsLegendItem = new LegendItem(NewOrSelectedBrush, GUIStrings.NewBinLegend);
            mReservedLegendItem = new LegendItem(ReservedSpaceBrush, GUIStrings.ReservedBinSpaceLegend);

            // Legend holds the same instances as the fields, so IsHidden changes made later show
            // up through this list.
            Legend = new List<LegendItem>()
            {
                mFreeSpaceLegendItem,
                mExistingBinsLegendItem,
                mNewBinsLegendItem,
                mReservedLegendItem,
            };
        }

        /// <summary>
        /// Updates the legend for the specified column.
        /// </summary>
        public override void UpdateLegendForColumn(List<BinDisplay> bins)
        {
            // Update which ones are shown.
            mReservedLegendItem.IsHidden = !bins.Any(b => b.BinType == RotaryTambourBinTypes.Reserved);

            // An empty bins list makes every Any call false, so all four entries end up hidden.
            mFreeSpaceLegendItem.IsHidden = !bins.Any(b => b.BinType == RotaryTambourBinTypes.FreeSpace);

            mNewBinsLegendItem.IsHidden = !bins.Any(b => b.BinType == RotaryTambourBinTypes.NewOrSelected);

            // Existing is the catch-all entry: it shows for any bin type other than the three
            // above, such as XlBackHalf. A column holding only FreeSpace and Reserved bins
            // therefore shows Free and Reserved and hides both Existing and New.
            mExistingBinsLegendItem.IsHidden = !bins.Any(b =>
                b.BinType != RotaryTambourBinTypes.Reserved && 
                b.BinType != RotaryTambourBinTypes.FreeSpace &&
                b.BinType != RotaryTambourBinTypes.NewOrSelected);
        }
    }
}
