/*
 * Builds a two-entry legend for middle dividers and decides which entries to show from the BinSize
 * values in a column's bins. The constructor keeps both items in fields so UpdateLegendForColumn
 * can toggle IsHidden on the same objects held in Legend.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using ToolControlGUI.Tools.Compartments;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.RotaryTambour.UserControls
{
    /// <summary>
    /// Manages the bin legend for the tambour middle dividers manager
    /// </summary>
    public class MiddleDividersLegendManager : AbstractLegendManager
    {
        private readonly LegendItem mInstallMiddleDividerLegendItem;
        private readonly LegendItem mRemoveMiddleDividerLegendItem;

        /// <summary>
        /// Constructor
        /// </summary>
        public MiddleDividersLegendManager()
        {
            mInstallMiddleDividerLegendItem = new LegendItem(InstalledMiddleDividerBrush, GUIStrings.InstallTambourMiddleDividerLegend);
            mRemoveMiddleDividerLegendItem = new LegendItem(RemovedMiddleDividerBrush, GUIStrings.RemoveTambourMiddleDividerLegend);

            Legend = new List<LegendItem>()
            {
                mInstallMiddleDividerLegendItem,
                mRemoveMiddleDividerLegendItem,
            };
        }

        /// <summary>
        /// Updates the displayed legend items based on which ones are currently needed.
        /// </summary>
        public override void UpdateLegendForColumn(List<BinDisplay> bins)
        {
            // A bin with any non-default size counts toward Install, and a bin with the default
            // size counts toward Remove. A mixed column shows both entries, and an empty list
            // hides both.
            mInstallMiddleDividerLegendItem.IsHidden = !bins.Any(b => b.BinSize != default(RotaryTambourBinSizes));

            mRemoveMiddleDividerLegendItem.IsHidden = !bins.Any(b => b.BinSize == default(RotaryTambourBinSizes));
        }
    }
}
