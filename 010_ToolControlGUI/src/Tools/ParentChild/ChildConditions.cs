/*
 * Condition of a child item in a parent-child tool relation.
 */
namespace ToolControlGUI.Tools.ParentChild
{
    public enum ChildConditions
    {
        OK, Orphan, BelowMinQuantity, NeedsInstance
    }
}
