using System.Windows.Controls;

namespace ToolControlGUI.Dashboard
{
    /// <summary>
    /// View of the dashboard tab (WidgetManagerVM).
    /// </summary>
    public partial class WidgetManagerCustomView : UserControl
    {
        public WidgetManagerCustomView()
        {
            InitializeComponent();
        }
    }
}
