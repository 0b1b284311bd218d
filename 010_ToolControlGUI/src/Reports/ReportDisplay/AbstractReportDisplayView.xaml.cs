using System.Windows.Controls;

namespace ToolControlGUI.Reports.ReportDisplay
{
    /// <summary>
    /// View of a report display (AbstractReportDisplayVM).
    /// </summary>
    public partial class AbstractReportDisplayView : UserControl
    {
        public AbstractReportDisplayView()
        {
            InitializeComponent();
        }
    }
}
