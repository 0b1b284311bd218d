/*
 * Picks the selector button grid from display size and orientation, for example 6 rows by 2
 * columns on a large portrait display.
 */
using GuiShared;

namespace ToolControlGUI.Shared.SelectorButtons
{
    public static class GenericButtonSelectorHelpers
    {
        public static (int NumRows, int NumColumns) GetGenericSelectorButtonsNumRowsAndColumns (this GuiTypes guiType)
        {
            return guiType.DisplayIsLarge() ?
                   (guiType.DisplayIsPortraitMode() ? (6, 2) : (4, 6)) :
                   (guiType.DisplayIsPortraitMode() ? (4, 2) : (2, 4));
        }
    }
}
