using System.Collections.Generic;
using ToolControlGUI.Tools.Compartments;

namespace ToolControlDevice.Hardware.RotaryTambour.UserControls
{
    /// <summary>
    /// Orders columns for shelf installation by the size of their bins, then by stack and column
    /// address, so columns taking the same shelves come one after another.
    /// </summary>
    public class ColumnDisplayInstallOrderComparer : IComparer<ColumnDisplay>
    {
        public int Compare(ColumnDisplay x, ColumnDisplay y)
        {
            if (ReferenceEquals(x, y)) return 0;
            if (x == null) return -1;
            if (y == null) return 1;

            int result = BinDisplay.GetBinSize(x.StackAddress, x.ColumnAddress, false)
                .CompareTo(BinDisplay.GetBinSize(y.StackAddress, y.ColumnAddress, false));
            if (result == 0) result = x.StackAddress.CompareTo(y.StackAddress);
            if (result == 0) result = x.ColumnAddress.CompareTo(y.ColumnAddress);
            return result;
        }
    }
}
