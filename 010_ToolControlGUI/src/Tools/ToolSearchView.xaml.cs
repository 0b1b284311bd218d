using System.Windows.Controls;

namespace ToolControlGUI.Tools
{
    /// <summary>
    /// ToolSearchView.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class ToolSearchView : UserControl
    {
        public ToolSearchView()
        {
            // Loads the XAML layout; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
