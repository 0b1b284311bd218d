/*
 * WPF user control whose constructor only loads its XAML-declared layout.
 */
using System.Windows.Controls;

namespace ToolControlGUI.MasterTools
{
    public partial class MasterToolInstancesView : UserControl
    {
        public MasterToolInstancesView()
        {
            InitializeComponent();
        }
    }
}
