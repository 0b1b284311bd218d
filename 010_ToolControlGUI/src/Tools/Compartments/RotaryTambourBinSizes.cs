/*
 * Bin sizes for a rotary tambour compartment.
 */
namespace ToolControlGUI.Tools.Compartments
{
    public enum RotaryTambourBinSizes
    {
        ExtraLarge, Large, Medium, Small, TriangleFiller
    }
}
