/*
 * Filter matching ToolDisplay items whose IsStatusAlerted is true; other objects never match. It
 * uses the base toggle commands, and the constructor flag can start it active.
 */
using GuiShared;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.Filters
{
    public class ToolDisplayAlertsFilter : AbstractFilterCandidate
    {
        public ToolDisplayAlertsFilter(IFilterManager boss, IDisplayManagerInfo info, bool activated)
            : base(boss, info, FilterKeys.Alert, GUIStrings.Alerts, System.Windows.Media.Brushes.White,
            "Alert_Image", activated)
        {
        }

        protected override bool FilterDelegate(object item)
        {
            DisplayClasses.ToolDisplay toolDisplay = item as DisplayClasses.ToolDisplay;
            return toolDisplay != null && toolDisplay.IsStatusAlerted;
        }
    }
}
