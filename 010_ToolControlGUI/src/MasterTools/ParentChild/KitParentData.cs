/*
 * Carries a kit's child template list and its two kit-level event flags together.
 */
using ToolControlSystem.Wcf;

namespace ToolControlGUI.MasterTools.ParentChild
{
    public class KitParentData
    {
        public WcfMasterToolParentChild[] ChildList;
        public bool RecordChildEvents;
        public bool StatusOnTemplateMismatch;
    }
}
