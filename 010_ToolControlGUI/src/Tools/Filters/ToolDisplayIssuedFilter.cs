/*
 * Filter matching ToolDisplay items whose IsIssued is true; other objects never match. It relies
 * on the base toggle for Modify and Clear, and the constructor flag can start it active.
 */
using GuiShared;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.Filters
{
    public class ToolDisplayIssuedFilter : AbstractFilterCandidate
    {
        public ToolDisplayIssuedFilter(IFilterManager boss, IDisplayManagerInfo info, bool activated)
            : base(boss, info, FilterKeys.Issued, GUIStrings.Issued, System.Windows.Media.Brushes.White,
            "Tool_Image", activated)
        {
        }

        protected override bool FilterDelegate(object item)
        {
            DisplayClasses.ToolDisplay toolDisplay = item as DisplayClasses.ToolDisplay;
            return toolDisplay != null && toolDisplay.IsIssued;
        }
    }
}
