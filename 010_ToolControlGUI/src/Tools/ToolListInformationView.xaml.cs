/*
 * Code-behind for a WPF user control that only loads its XAML layout.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Tools
{
    public partial class ToolListInformationView : UserControl
    {
        public ToolListInformationView()
        {
            InitializeComponent();
        }
    }
}
