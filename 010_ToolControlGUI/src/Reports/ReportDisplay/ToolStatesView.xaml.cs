using System.Windows.Controls;

namespace ToolControlGUI.Reports.ReportDisplay
{
    /// <summary>
    /// View of the tool states tab (ToolStatesVM).
    /// </summary>
    public partial class ToolStatesView : UserControl
    {
        public ToolStatesView()
        {
            InitializeComponent();
        }
    }
}
