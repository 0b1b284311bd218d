/*
 * WPF user control whose constructor builds its layout from the XAML markup.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Tools.InProcess
{
    public partial class ToolStatusAssignToListView : UserControl
    {
        public ToolStatusAssignToListView()
        {
            InitializeComponent();
        }
    }
}
