/*
 * Bin kinds in a rotary tambour compartment, from empty, assigned and free bins to reserved,
 * drop-off and slider entries.
 */
namespace ToolControlGUI.Tools.Compartments
{
    public enum RotaryTambourBinTypes
    {
        EmptyBin, AssignedTool, FreeSpace, Reserved, XlBackHalf, DropOff, NewOrSelected,
        Lcp, SliderToolBoard, StandardSubCompartment, SliderStorage
    }
}
