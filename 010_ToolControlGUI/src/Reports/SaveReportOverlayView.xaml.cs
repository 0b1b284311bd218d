using System.Windows.Controls;

namespace ToolControlGUI.Reports
{
    /// <summary>
    /// View of the overlay that names a report before it is saved (SaveReportOverlayVM).
    /// </summary>
    public partial class SaveReportOverlayView : UserControl
    {
        public SaveReportOverlayView()
        {
            InitializeComponent();
        }
    }
}
