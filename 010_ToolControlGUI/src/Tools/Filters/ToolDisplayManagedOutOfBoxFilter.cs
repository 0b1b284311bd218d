/*
 * Filter matching tools that are both managed out of box and issued. It relies on the base toggle
 * commands, and the constructor flag can start it active.
 */
using GuiShared;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.Filters
{
    public class ToolDisplayManagedOutOfBoxFilter : AbstractFilterCandidate
    {
        public ToolDisplayManagedOutOfBoxFilter(IFilterManager boss, IDisplayManagerInfo info, bool activated)
            : base(boss, info, FilterKeys.ManagedOutOfBox, GUIStrings.ManagedToolsOutHeader, System.Windows.Media.Brushes.White,
            "MngdOut_Image", activated)
        {
        }

        protected override bool FilterDelegate(object item)
        {
            DisplayClasses.ToolDisplay toolDisplay = item as DisplayClasses.ToolDisplay;
            // The null-conditional compared with true makes a null or non-ToolDisplay item fail
            // before IsIssued is read.
            return toolDisplay?.IsManagedOutOfBox == true && toolDisplay.IsIssued;
        }
    }
}
