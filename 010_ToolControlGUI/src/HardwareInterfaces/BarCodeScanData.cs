/*
 * Pairs the scan value and scan source kept by the UserScanData base with an item of any type that
 * is fixed at construction.
 */
using GuiShared;
using ToolControlSystem.Enums;

namespace ToolControlGUI.HardwareInterfaces
{
    public class BarCodeScanData<T> : UserScanData
    {
        public BarCodeScanData(T item, string scanValue, UserScanSources scanSource) : base(scanValue, scanSource)
        {
            Item = item;
        }

        public T Item { get; }
    }
}
