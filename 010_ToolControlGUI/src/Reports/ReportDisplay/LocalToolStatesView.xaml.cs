using System.Windows.Controls;

namespace ToolControlGUI.Reports.ReportDisplay
{
    /// <summary>
    /// View of a location's inventory (LocalToolStatesVM).
    /// </summary>
    public partial class LocalToolStatesView : UserControl
    {
        public LocalToolStatesView()
        {
            InitializeComponent();
        }
    }
}
