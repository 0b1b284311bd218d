/*
 * Supplies the legend and the shared cell colours for the rotary tambour GUIs. Each static brush
 * property creates its SolidColorBrush on first read, freezes it and returns that same instance
 * afterwards, so every view that asks for a colour shares one brush. Subclasses fill the Legend
 * list and must implement UpdateLegendForColumn, which takes the bins of one column.
 */
using ToolControlDevice.Hardware.LockerHub.FxLocker;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using ToolControlGUI.Tools.Compartments;

namespace ToolControlDevice.Hardware.RotaryTambour.UserControls
{
    /// <summary>
    /// This is a class for managing legends for RT GUIs
    /// </summary>
    public abstract class AbstractLegendManager
    {
        /// <summary>
        /// Properties to return the legend for the RT GUI
        /// </summary>
        public List<LegendItem> Legend { get; protected set; }

        /// <summary>
        /// Shared brushes so that the caching will be optimized.
        /// </summary>
        private static Brush mFreeSpaceBrush;
        /// <summary>
        /// Backing fields stay null until the matching property is first read; nothing else assigns
        /// them.
        /// </summary>
        private static Brush mNewOrSelectedBrush;
        private static Brush mInventorySpaceBrush;
        private static Brush mReservedSpaceBrush;
        private static Brush mInstalledMiddleDividerBrush;
        private static Brush mRemovedMiddleDividerBrush;
        /// <summary>
        /// Freezing the brush makes it read-only, so WPF does not track changes on it and the one
        /// instance can be handed to elements on any thread.
        /// </summary>
        public static Brush FreeSpaceBrush
        {
            get
            {
                if (mFreeSpaceBrush == null)
                {
                    mFreeSpaceBrush = new SolidColorBrush(Colors.DarkGray);
                    mFreeSpaceBrush.Freeze();
                }

                return mFreeSpaceBrush;
            }
        }

        public static Brush NewOrSelectedBrush
        {
            get
            {
                if (mNewOrSelectedBrush == null)
                {
                    mNewOrSelectedBrush = new SolidColorBrush(Colors.Yellow);
                    mNewOrSelectedBrush.Freeze();
                }

                return mNewOrSelectedBrush;
            }
        }

        public static Brush InventorySpaceBrush
        {
            get
            {
                if (mInventorySpaceBrush == null)
                {
                    mInventorySpaceBrush = new SolidColorBrush(Colors.LightGreen);
                    mInventorySpaceBrush.Freeze();
                }

                return mInventorySpaceBrush;
            }
        }

        public static Brush ReservedSpaceBrush
        {
            get
            {
                if (mReservedSpaceBrush == null)
                {
                    mReservedSpaceBrush = new SolidColorBrush(Colors.Black);
                    mReservedSpaceBrush.Freeze();
                }

                return mReservedSpaceBrush;
            }
        }

        /// <summary>
        /// Uses a custom RGB colour instead of a named one, so it can be told apart from the
        /// brushes for free, inventory and reserved space.
        /// </summary>
        public static Brush InstalledMiddleDividerBrush
        {
            get
            {
                if (mInstalledMiddleDividerBrush == null)
                {
                    mInstalledMiddleDividerBrush = new SolidColorBrush(Color.FromRgb(221, 204, 119));
                    mInstalledMiddleDividerBrush.Freeze();
                }

                return mInstalledMiddleDividerBrush;
            }
        }

        /// <summary>
        /// Follows the same lazy create-and-freeze pattern as the other brushes, with a second
        /// custom RGB colour.
        /// </summary>
        public static Brush RemovedMiddleDividerBrush
        {
            get
            {
                if (mRemovedMiddleDividerBrush == null)
                {
                    mRemovedMiddleDividerBrush = new SolidColorBrush(Color.FromRgb(99, 202, 184));
                    mRemovedMiddleDividerBrush.Freeze();
                }

                return mRemovedMiddleDividerBrush;
            }
        }

        /// <summary>
        /// This will update the tool legend for a column
        /// </summary>
        /// <param name="bins"></param>
        public abstract void UpdateLegendForColumn(List<BinDisplay> bins);
    }
}
