using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Reports
{
    /// <summary>
    /// Interaction logic for ReportsView.xaml
    /// </summary>
    public partial class ReportsView : UserControl
    {
        public ReportsView()
        {
            // Loads the XAML-defined content; the view has no code-behind logic of its own.
            InitializeComponent();
        }
    }
}
