/*
 * WPF user control whose content is defined entirely in its XAML.
 */
using System.Windows.Controls;

namespace ToolControlGUI.Tools.Selectors {
    public partial class ToolDisplayWithOptionsView : UserControl {
        public ToolDisplayWithOptionsView() {
            // Without this call the control would render empty.
            InitializeComponent();
        }
    }
}
